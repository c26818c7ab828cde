using NorveNex.DependencyServices;
using NorveNex.Models;
using NorveNex.Models.GlobalID;
using NorveNex.Models.ServiceRequests;
using NorveNex.UI.ReusableControls;
using Serilog;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.LegalDocumentUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LegalDocumentModal : EVVORIOThemedContentPage
    {
        /// <summary>
        /// Selects the document fetched in OnAppearing and decides whether button presses send
        /// onboarding audit events.
        /// </summary>
        public LegalDocumentType Type { get; private set; }
        public LegalDocument LegalDocument { get; private set; }

        /// <summary>
        /// When true, the HTML comes from LocationTermsHTML and no fetch happens, so LegalDocument
        /// is never set.
        /// </summary>
        bool LocationProvided;
        string LocationTermsHTML;
        EventHandler AcceptButtonHandler;
        EventHandler RejectButtonHandler;

        public static LegalDocumentModal Create(LegalDocumentType type, bool locationProvided = false, string locationTermsHTML = null, Action action = null, bool termsViewOnly = false)
        {
            // Default title, kept for terms of use and for any type not matched below.
            var title = "Terms of Use";
            Func<int?, Task<LegalDocument.LegalAcceptResponseData>> acceptTerms = null;

            switch (type)
            {
                case LegalDocumentType.Copyright:
                    title = "Copyright";
                    break;
                case LegalDocumentType.PrivacyPolicy:
                    title = "Privacy Policy";
                    break;
                case LegalDocumentType.TermsOfUse:
                    if (!termsViewOnly)
                    {
                        // The argument is a document ID and must be non-null, since its Value is
                        // read.
                        acceptTerms = async (legalDocument) =>
                        {
                            LegalDocument.LegalAcceptResponseData result = null;
                            // result is assigned only inside the task delegate; if that delegate
                            // does not finish, the callback returns null.
                            await DependencyService.Get<ILoadingScreen>().PerformCancellableTask("Loading ...",
                                async (token) =>
                                {
                                    result = await Models.GlobalID.LegalDocument.AcceptLegalDocument(type, legalDocument.Value, true, token);
                                    await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                                });
                            return result;
                        };
                    }
                    else { acceptTerms = null; }
                    break;
            }

            // Create never passes rejectTerms, so pages built here always hide the decline button.
            return new LegalDocumentModal(title, type, acceptTerms: acceptTerms, locationProvided: locationProvided, locationTermsHTML: locationTermsHTML, addPharmacyAction: action);
        }

        public LegalDocumentModal(string title, LegalDocumentType type, Func<int?, Task<LegalDocument.LegalAcceptResponseData>> acceptTerms = null, Func<int?, Task<LegalDocument.LegalAcceptResponseData>> rejectTerms = null, bool locationProvided = false, string locationTermsHTML = null, Action addPharmacyAction = null)
        {
            Type = type;
            InitializeComponent();
            Title = title;
            this.LocationProvided = locationProvided;
            // Null becomes an empty string, so the web view never receives null HTML.
            this.LocationTermsHTML = String.IsNullOrEmpty(locationTermsHTML) ? "" : locationTermsHTML;

            NavigationPage.SetBackButtonTitle(this, "Back");

            // Both views depend only on whether acceptance is possible.
            buttonStack.IsVisible = acceptTerms != null;
            instructionView.IsVisible = acceptTerms != null;

            if (acceptTerms != null)
            {
                // The terms audit is sent first, without being awaited, and then either acceptance
                // or the add-pharmacy action runs.
                AcceptButtonHandler += (sender, args) =>
                 {
                     if (Type == LegalDocumentType.TermsOfUse)
                     {
                         // audit Terms "accepted"
                         AuditOnboardingEventRequest.AuditOnboardingEvent(Models.OnboardingEvent.TermsAccepted);
                     }

                     // Without provided HTML, the ID comes from the fetched document, so this
                     // needs OnAppearing to have stored LegalDocument. With provided HTML,
                     // addPharmacyAction replaces acceptance when given; otherwise acceptance gets
                     // the ID, which is null in that case. The acceptance task is not awaited.
                     if (!LocationProvided)
                     {
                         acceptTerms.Invoke(this.LegalDocument.ID.Value);
                     }
                     else
                     {
                         if (addPharmacyAction != null)
                         {
                             addPharmacyAction.Invoke();
                         }
                         else
                         {
                             acceptTerms.Invoke(this.LegalDocument?.ID);
                         }
                     }


                 };
            }

            // Subscribing a null handler is allowed, so this runs even when no accept handler was
            // built.
            acceptButton.Clicked += AcceptButtonHandler;

            dontAgreeButton.IsVisible = rejectTerms != null;
            if (rejectTerms != null)
            {
                RejectButtonHandler += (sender, args) =>
                {
                    if (Type == LegalDocumentType.TermsOfUse)
                    {
                        // audit Terms "declined"
                        AuditOnboardingEventRequest.AuditOnboardingEvent(Models.OnboardingEvent.TermsDeclined);
                    }

                    rejectTerms.Invoke(LegalDocument?.ID);
                };
            }
            // As with the accept button, this may subscribe a null handler.
            dontAgreeButton.Clicked += RejectButtonHandler;

            //this means that we are getting the terms in html from another view
            if (LocationProvided)
            {
                // Loaded here because OnAppearing skips fetching when HTML is provided.
                webview.Source = new HtmlWebViewSource
                {
                    Html = LocationTermsHTML
                };
            }
        }

        private EVVORIOScrollWebView Browser { get; set; }

        bool _isLoaded = false;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Width comes from the main page, not this page's allocated size. Example: 360 gives
            // ratio 1, button width 200 and margins of 80 on each side; 720 gives ratio 2, width
            // 400 and margins of 160.
            var fullWidth = Xamarin.Forms.Application.Current.MainPage.Width;
            var widthRatio = fullWidth / 360.0;
            var buttonWidth = (200 * widthRatio);
            var margin = (fullWidth - buttonWidth) / 2;
            acceptButton.Margin = new Thickness(margin, 5, margin, 0);
            dontAgreeButton.Margin = new Thickness(margin, 5, margin, 10);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            //This means we are getting the terms directly from the link.

            if (!LocationProvided)
            {
                _isLoaded = true;
                // Browser is pointed at the XAML web view before the fetch so the task delegate
                // can set its source.
                Browser = webview;
                await DependencyService.Get<ILoadingScreen>().PerformCancellableTask("Loading ...",
                                          async (token) =>
                                          {
                                              // Cancellation is checked before and after the
                                              // fetch, so a cancelled load neither fetches nor
                                              // changes the page.
                                              if (token.IsCancellationRequested)
                                              {
                                                  return;
                                              }

                                              try
                                              {
                                                  var legalDocument = await Models.GlobalID.LegalDocument.GetLegalDocument(Type, token);

                                                  if (token.IsCancellationRequested)
                                                  {
                                                      return;
                                                  }

                                                  // An error result is turned into an exception so it
                                                  // shares the catch path: log, hide the loading
                                                  // screen, alert, then pop the page. A null message
                                                  // falls back to "Error Connecting".
                                                  if (legalDocument.IsError)
                                                  {
                                                      throw new Exception(legalDocument.ErrorMessage ?? "Error Connecting");
                                                  }

                                                  LegalDocument = legalDocument;
                                                  Browser.Source = new HtmlWebViewSource { Html = legalDocument.Content };

                                                  await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                                              }
                                              catch (Exception ex)
                                              {
                                                  Log.Error(ex, "Unexpected exception occurred with LegalDocumentModal.xaml.cs");
                                                  await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                                                  await DisplayAlert("Connection Error", "Error Connecting to Service to get Legal Document", "OK");
                                                  await this.Navigation.PopAsync();
                                              }
                                          },
                                      cancelled: async () =>
                                      {
                                          // Cancelling the load closes the page, since it has no
                                          // document to display.
                                          await this.Navigation.PopAsync();
                                      });
            }

        }
    }
}
