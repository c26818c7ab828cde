/*
 * Abstract page base that builds a form from labeled entry controls supplied by a subclass, stacks
 * them, and chains their Completed events so Return moves focus to the next entry and the last
 * entry calls Complete. A toolbar built from the same entries gets Complete as its callback and
 * the subclass's button text; an optional pager is added to the bottom bar before it. On Android,
 * "UpdatePos" messages move focus past date pickers, and the app's soft input mode is set to
 * Resize while the page is shown and to Pan when it leaves.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using NorveNex.UI.UIStandards;

namespace NorveNex.UI.ReusableControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public abstract partial class EVVORIOLabeledEntryListPage : EVVORIOThemedContentPage
    {
        EVVORIOLabeledEntryBase[] _labeledEntries;
        
        public string CriteriaText
        {
            get { return CriteriaLabel.Text; }
            set { CriteriaLabel.Text = value; }
        }

        public string NavTitle
        {
            get { return TitleText.Text; }
            set { TitleText.Text = value; }
        }

        public ThemeManager.Theme NavBarColor
        {
            get { return NavBar.Theme; }
            set { NavBar.Theme = value; }
        }

        /// <summary>
        /// Fetched once and cached, so the toolbar, the stack and the focus chain all use one
        /// array. The first call comes from this constructor, so a subclass override runs before
        /// the subclass's own constructor body.
        /// </summary>
        public EVVORIOLabeledEntryBase[] LabeledEntries
        {
            get
            {
                if (_labeledEntries == null)
                    _labeledEntries = GetEVVORIOLabeledEntryControls();
                return _labeledEntries;
            }
        }

        public EVVORIOLabeledEntryListPage(EVVORIOPager pager = null)
        {
            InitializeComponent();

            if(pager != null)
                bottomBar.Children.Add(pager);

            if (Device.RuntimePlatform == "Android")
            {
                SubscribeToDoAction<EVVORIOLabeledDatepickerEntryControl>();
                SubscribeToDoAction<EVVORIOLabeledEntryControl>();
            }
                

            // The list is built as a copy of the array for the toolbar.
            var Toolbar = new EVVORIOToolbar(new System.Collections.Generic.List<EVVORIOLabeledEntryBase>(LabeledEntries));
            Toolbar.Callback = new EVVORIOToolbar.HandleCompletionButton(Complete);
            Toolbar.CompletionButtonText = CompleteButtonName();
            bottomBar.Children.Add(Toolbar);

            foreach (var Control in LabeledEntries)
                Stack.Children.Add(Control);


            // ControlCount is the index of the last entry. With 3 entries it is 2, so entry 0
            // focuses entry 1, entry 1 focuses entry 2, and entry 2 calls Complete. An empty array
            // gives -1 and the indexing below throws.
            var ControlCount = LabeledEntries.Length - 1;
            for (int Index = 0; Index < ControlCount; Index++)
            {
                // Copied per iteration because the lambda would otherwise capture the shared loop
                // variable and read its final value.
                int NextIndex = Index + 1;
                LabeledEntries[Index].Entry.Completed += (sender, e) =>
                {
                    LabeledEntries[NextIndex].Entry.Focus();
                };
            }

            LabeledEntries[ControlCount].Entry.Completed += (sender, e) =>
            {
                Complete();
            };

        }

        public void SubscribeToDoAction<T>() where T : class
        {
            MessagingCenter.Subscribe<T, int>(this, "UpdatePos", (sender, pos) => {
                // MessagingCenter delivers to every subscriber, so messages from controls that are
                // not on this page are ignored.
                if (Array.IndexOf((Array)LabeledEntries, sender) < 0)
                    return;
                var DatePicker = new EVVORIOLabeledDatepickerEntryControl();
                // pos is taken as the sender's index here. Only a date picker that is not the last
                // entry moves focus on; at pos 1 of 3, entry 2 gets focus.
                if (sender.GetType() == DatePicker.GetType() && pos != LabeledEntries.Length - 1)
                {
                    if(LabeledEntries[pos + 1].GetType() == DatePicker.GetType())
                    {
                        LabeledEntries[pos + 1].Entry.Focus();
                    }
                    else
                    {
                        base.OnAppearing();
                        LabeledEntries[pos + 1].Entry.Focus();

                        // On Android, focus is applied again in a later main-thread pass by
                        // unfocusing and refocusing the next entry.
                        if(Device.RuntimePlatform == "Android"){
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                LabeledEntries[pos + 1].Entry.Unfocus();
                                LabeledEntries[pos + 1].Entry.Focus();
                            });
                        }
                    }
                }
            });
        }

        public abstract EVVORIOLabeledEntryBase[] GetEVVORIOLabeledEntryControls();

        public abstract void Complete();

        public abstract string CompleteButtonName();

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // An empty criteria label is collapsed to zero height so it takes no space.
            if (CriteriaLabel.Text == "")
            {
                CriteriaLabel.HeightRequest = 0.0;
            }
            LabeledEntries[0].Entry.Focus();
            if (Device.RuntimePlatform == "Android")
            {
                // The setting applies to the whole application, so OnDisappearing switches it back
                // to Pan.
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>()
                    .UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Device.RuntimePlatform == "Android")
            {
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>()
                    .UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);
            }
        }
    }
}
