/*
 * Lists a patient's healthcare team as tappable buttons that phone each member. The constructor
 * loads the layout and then starts PopulateUI, which sets the explanation text, awaits the team
 * list and either reveals the empty-state label or adds one button per member. Each button routes
 * its member to HealthCareTeamMemberClicked.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NorveNex.Models.Patients;
using NorveNex.Models.Utility;
using NorveNex.UI.UIStandards;
using NorveNex.UI.ReusableControls;

namespace NorveNex.UI.Profile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HealthcareTeamMemberPage : EVVORIOThemedContentPage
	{
		public HealthcareTeamMemberPage(Patient Patient)
        {
            InitializeComponent();
            // PopulateUI is async void, so the constructor returns before the team list arrives,
            // and the buttons appear only after the await completes.
            PopulateUI(Patient);
		}

        public async void PopulateUI(Patient Patient)
        {
            // The patient's first name is spliced between two resource strings.
            ExplanationBox.Text = AppResources.HealthcareTeam_Page_Explanation_Beginning + Patient.FirstName + AppResources.HealthcareTeam_Page_Explanation_End;

            var teamMembers = await Patient.GetHealthTeamMembersAsync(true, true, null);

            if (teamMembers.Count == 0)
            {
                NoMembersLabel.IsVisible = true;
            }
            else
            {
                var list = new List<EVVORIORoundedButton>();
                foreach (var member in teamMembers)
                {
                    // foreach gives each iteration its own member variable, so every delegate
                    // captures the member for its own button.
                    list.Add(new EVVORIORoundedButton(member.Title, delegate { HealthCareTeamMemberClicked(member); }, member.DisplayPhoneNumber, TextAlignment.Center, TextAlignment.Center, TextDecorations.None, TextDecorations.None, "ic_phone_white"));
                }
                ButtonList.AddButtons(list);
            }
        }

        async void HealthCareTeamMemberClicked(HealthcareTeamMember selectedMember)
        {
            // The tested value is PhoneNumber, not the DisplayPhoneNumber shown on the button; a
            // null, empty or whitespace number shows an alert instead of dialling.
            if (string.IsNullOrWhiteSpace(selectedMember.PhoneNumber))
            {
                DisplayAlert(AppResources.HealthcareTeam_Page_No_Phone_Number_Title, AppResources.HealthcareTeam_Page_No_Phone_Number_Description, AppResources.StandardButtons_Ok);
            }
            else
            {
                await PhoneNumberUtilities.CallPhoneNumber(selectedMember.PhoneNumber, selectedMember.Extension);
            }
        }
	}
}
