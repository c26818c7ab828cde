/*
 * Shows a list of in-progress refills. The constructor binds a command from the binding context's
 * PopulateRefills and runs it once with the refills passed in. The tap and click handlers open
 * location explanations or medication details, or show and hide a graphic.
 */
using NorveNex.UI.ReusableControls;
using System.Windows.Input;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorveNex.ServiceRequests.Refill.GetRefills;
using NorveNex.UI.Medication;
using NorveNex.Models.Medication;

namespace NorveNex.UI.Refill
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefillInProgressListPage : EVVORIOThemedContentPage
    {
        private static readonly BindableProperty PopulateRefillsCommandProperty =
                                   BindableProperty.Create(nameof(PopulateRefillsCommand), typeof(ICommand), typeof(EVVORIOThemedContentPage), null, BindingMode.OneWay);

        public ICommand PopulateRefillsCommand
        {
            get
            {
                return (ICommand)GetValue(PopulateRefillsCommandProperty);
            }

            set
            {
                SetValue(PopulateRefillsCommandProperty, value);
            }
        }

        public RefillInProgressListPage(IList<RefillPrescriptionInfo> refills)
        {
            InitializeComponent();
            // The command is non-null only if the binding context already exposes PopulateRefills
            // at this point. Otherwise the null-conditional call below skips execution and the
            // refills are never loaded.
            this.SetBinding(PopulateRefillsCommandProperty, nameof(RefillInProgressListViewModel.PopulateRefills));
            PopulateRefillsCommand?.Execute(refills);
        }

        private void PharmacyNameInfoIcon_OnTapped(object sender, System.EventArgs e)
        {
            // The tap parameter is read as the location name. If it is missing or not a string,
            // null is formatted into both texts, which string.Format renders as empty.
            Navigation.PushModalAsync(new MedicationActivityStatus(string.Format(AppResources.RefillMedicationSelectionPage_RefillsAtLocation, (e as TappedEventArgs)?.Parameter as string), 
                                                                   string.Format(AppResources.RefillMedicationSelectionPage_InProgressRefillsExplanationForLocation, (e as TappedEventArgs)?.Parameter as string)));
        }

        void LearnMoreButton_OnClicked(System.Object sender, System.EventArgs e)
        {
            // The button's CommandParameter is expected to hold a MedicationInformation. Any other
            // value reaches the details page as null.
            var medInformation = ((EVVORIORoundedButton)sender).CommandParameter;
            Navigation.PushAsync(new MedicationDetailsPage(medInformation as MedicationInformation, false, true));
        }

        void StatusLabel_Tapped(System.Object sender, System.EventArgs e)
        {
            RefillGraphic.IsVisible = true;
        }

        void CloseGraphic_Tapped(System.Object sender, System.EventArgs e)
        {
            RefillGraphic.IsVisible = false;
        }
    }
}
