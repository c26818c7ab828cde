/*
 * Shows a settings screen with an add button and a remove button for either pharmacies or family
 * members. The constructor looks up the explanation text, button captions and action for the
 * requested kind in a static table. It also stores the given location in a static field. Both
 * buttons call the same static action, passing true for add and false for remove. That action
 * reads the static field, so it always works on the location given to the most recently built
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.Models.Locations;
using NorveNex.UI.Home;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.ReusableControls.PatientSelection;
using NorveNex.UI.Utilities;
using Xamarin.Forms;
using static NorveNex.UI.Settings.ManageTypeEnum;

namespace NorveNex.UI.Settings
{
    public partial class ManagePharmaciesAndPatients : EVVORIOThemedContentPage
    {
        /// <summary>
        /// Static because the static button actions in the table read it. Each constructor call
        /// overwrites it, and it is null when no location was passed.
        /// </summary>
        private static Location CurrentLocation;

        /// <summary>
        /// Maps each kind to its explanation text, its add and remove captions and the action both
        /// buttons call. Both enum values have an entry, so the lookup in the constructor always
        /// finds a match.
        /// </summary>
        private static Dictionary<ManageType, (
            string explanationText,
            string addButtonText,
            string removeButtonText,
            Func<bool, Task> buttonAction)> ManageDictionary =
            new Dictionary<ManageType, (
                string explanationText,
                string addButtonText,
                string removeButtonText,
                Func<bool, Task> buttonAction)>
            {
                {
                    ManageType.Pharmacy,
                    (
                        explanationText: AppResources.ManagePharmaciesAndPatient_Pharmacy,
                        addButtonText: AppResources.ManagePharmaciesAndPatient_Pharmacy_Add,
                        removeButtonText: AppResources.ManagePharmaciesAndPatient_Pharmacy_Remove,
                        buttonAction: PharmacyButton
                    )
                },
                {
                    ManageType.FamilyMember,
                    (
                        explanationText: AppResources.ManagePharmaciesAndPatient_Member,
                        addButtonText: AppResources.ManagePharmaciesAndPatient_Member_Add,
                        removeButtonText: AppResources.ManagePharmaciesAndPatient_Member_Remove,
                        buttonAction: MemberButton
                    )
                }
            };

        public ManagePharmaciesAndPatients(ManageType manageType, Location location = null)
        {
            InitializeComponent();

            // First throws if no entry matches. Every ManageType value is in the table, so it
            // returns the entry for the requested kind.
            var ManageObject = ManageDictionary.Where(m => m.Key == manageType).First();

            // Must be set before either button can be pressed, since the static actions read it
            // instead of taking the location as an argument.
            CurrentLocation = location;

            explanationBox.Text = ManageObject.Value.explanationText;

            // The two buttons differ only in caption and in the flag they pass: true means add and
            // false means remove.
            var buttons = new List<EVVORIORoundedButton>
            {
                new EVVORIORoundedButton(
                    ManageObject.Value.addButtonText,
                    async () =>
                    {
                        await ManageObject.Value.buttonAction(true);
                    }),
                new EVVORIORoundedButton(
                    ManageObject.Value.removeButtonText,
                    async () =>
                    {
                        await ManageObject.Value.buttonAction(false);
                    })
            };
            buttonList.AddButtons(buttons);
        }

        /// <summary>
        /// Adding starts the pharmacy wizard with the page on top of the navigation stack and a
        /// callback that shows a success alert; the callback ignores the location it receives.
        /// Removing pushes the removal page in pharmacy mode with the stored location.
        /// </summary>
        public static async Task PharmacyButton(bool addPharmacy)
        {
            if (addPharmacy)
            {
                await AddLocationWizard.AddNewPharmacy(async location =>
                {
                    await App.Current.MainPage.DisplayAlert(
                        AppResources.Success,
                        AppResources.AddMemberOrPharmacy_Pharmacy_Added_Successfully,
                        AppResources.Okay);
                }, App.Current.MainPage.Navigation.NavigationStack.Last());
            }
            else
            {
                await App.Current.MainPage.Navigation.PushAsync(
                    new RemovePharmaciesOrPatients(ManageType.Pharmacy, CurrentLocation));
            }
        }

        /// <summary>
        /// Adding pushes the add page with the current top page and the stored location. Removing
        /// pushes the removal page in family member mode for that same location.
        /// </summary>
        public static async Task MemberButton(bool addFamilyMember)
        {
            if (addFamilyMember)
            {
                await App.Current.MainPage.Navigation.PushAsync(new AddPatientOrPharmacyPage(App.Current.MainPage
                    .Navigation.NavigationStack.Last(), CurrentLocation));
            }
            else
            {
                await App.Current.MainPage.Navigation.PushAsync(
                    new RemovePharmaciesOrPatients(ManageType.FamilyMember, CurrentLocation));
            }
        }
    }
}
