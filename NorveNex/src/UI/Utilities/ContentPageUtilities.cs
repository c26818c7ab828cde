using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorveNex.UI.Utilities
{
    public class ContentPageUtilities
    {
        #region Current Navigation

        public static INavigation CurrentNavigation { get { return Application.Current.MainPage.Navigation; } }
        #endregion

        #region Get Current Content Page
        public static Page GetCurrentContentPage() {
            try {
                for(int i = App.Current.MainPage.Navigation.NavigationStack.Count - 1; i >= 0; i--) {
                    var temp = App.Current.MainPage.Navigation.NavigationStack[i];
                    if(temp != null)
                        return temp;
                }
                return null;
            } catch {
                return null;
            }
        }
        #endregion

        #region Get First Page of Type
        /// <summary>
        /// The lowest page of type T in the navigation stack, or null when there is none.
        /// </summary>
        public static Page GetFirstPageOfType<T>() where T : Page {
            return App.Current.MainPage.Navigation.NavigationStack.FirstOrDefault(p => p is T);
        }
        #endregion

        #region Remove All Pages of Type
        /// <summary>
        /// 
        /// This method removes all pages of a certain type given by typeOfPageToRemove parameter. If the page is on 
        /// top of the navigation stack, it is popped.
        /// 
        /// WARNING - If the top page is removed, this will pop back to the previous screen.
        /// 
        /// </summary>
        public static async Task RemoveAllPagesOfType(Type typeOfPageToRemove) {


            int PageCount = App.Current.MainPage.Navigation.NavigationStack.Count - 1;
            int i;

            for(i = PageCount; i >= 0; i--) {
                if(App.Current.MainPage.Navigation.NavigationStack[i].GetType() == typeOfPageToRemove) {
                    if(i == PageCount) {
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }
                    else {
                        App.Current.MainPage.Navigation.RemovePage(App.Current.MainPage.Navigation.NavigationStack[i]);
                    }
                }
            }

        }
        #endregion

        #region Wipe stack and pop to page
        /// <summary>
        /// 
        /// This method is used to insert the given pages at the bottom of the stack, wipe the pages above them,
        /// and show the last of them.
        /// 
        /// </summary>
        public static async Task WipeStackAndPopToPage(Page page) {
            await ContentPageUtilities.WipeStackAndPopToPages(new List<Page>() { page });
        }

        public static async Task WipeStackAndPopToPages(List<Page> pages) {
            Page firstPage = App.Current.MainPage.Navigation.NavigationStack[0];

            foreach(Page page in pages) {
                App.Current.MainPage.Navigation.InsertPageBefore(page, firstPage);
            }

            await PopToPage(pages[pages.Count() - 1]);
        }

        #endregion

        #region Wipe stack under current page removing underneath stack
        /// <summary>
        /// This method goes to the current page, then removes the rest of the navigation stack underneath the current page while
        /// being carefull not to delete the current page.
        /// </summary>
        public static void WipeStackUnderneathCurrentPage() {
            var page = GetCurrentContentPage();
            if (page != null)
            {

                foreach (Page p in App.Current.MainPage.Navigation.NavigationStack?.ToList())
                {
                    if (p != page)
                    {
                        App.Current.MainPage.Navigation.RemovePage(p);
                    }
                }
            }
        }
        #endregion

        #region Pop To Page Utilities

        /// <summary>
        /// This method takes a look through the navigation stack, goes through it until the current page is the next page, or When the page
        /// you desire is directly underneath current. This method also makes sure not to pop the page off the stack if the page does not exist in the navigation stack.
        /// </summary>
        public static async Task PopToPage(Page page) {
            if (page != GetCurrentContentPage() && App.Current.MainPage.Navigation.NavigationStack.Any(p => p == page)) {
                while(GetPageUnderneathCurrent() != page) {
                    PopPageUnderneathCurrent();
                }
                await App.Current.MainPage.Navigation.PopAsync();
            }
        }

        /// <summary>
        /// This method is used to get the page underneath the current page, if the current page has a page underneath it.
        /// </summary>
        public static Page GetPageUnderneathCurrent() {
            int pageIndexUnderneathCurrent = App.Current.MainPage.Navigation.NavigationStack.Count - 2;
            if(pageIndexUnderneathCurrent >= 0) {
                return App.Current.MainPage.Navigation.NavigationStack[pageIndexUnderneathCurrent];
            }
            return null;
        }

        /// <summary>
        /// This method is used to remove the page underneath current off of the page stack.
        /// </summary>
        private static void PopPageUnderneathCurrent() {
            Page pageToPop = GetPageUnderneathCurrent();
            if(pageToPop != null) {
                Application.Current.MainPage.Navigation.RemovePage(pageToPop);
            }
        }

        #endregion
    }
}
