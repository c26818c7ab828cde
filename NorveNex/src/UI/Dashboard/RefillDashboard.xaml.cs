/*
 * Shows a glass pane with one button, titled with the message, and the button opens the
 * in-progress refill list. The constructor builds the pane before it calls Update. Update retitles
 * the pane and parses the action payload as JSON into the refill list that a later button press
 * hands to the list page.
 */
using System;
using System.Collections.Generic;
using NorveNex.Models.NotificationHub;
using NorveNex.ServiceRequests.Refill.GetRefills;
using NorveNex.UI.ReusableControls.EVVORIOGlassmorphicPane;
using NorveNex.UI.Refill;
using Newtonsoft.Json;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefillDashboard : Grid, IDashboard
    {
        List<RefillPrescriptionInfo> _inProgressRefills;
        EVVORIOGlassmorphicPane GlassMorphic;

        public DashboardType DashboardType { get; } = DashboardType.Refill;

        public RefillDashboard(MostRelevantMessageResponse response)
        {
            InitializeComponent();

            var buttons = new List<EVVORIOGlassmorphicButton>
            {
                new EVVORIOGlassmorphicButton(response.ActionText, null, null, TextAlignment.Center, ClickAction)
            };

            GlassMorphic = new EVVORIOGlassmorphicPane(response.Message, buttons, TextAlignment.Center);
            RefillGrid.Children.Add(GlassMorphic, 0, 0);

            // Reuses Update so that the first message and later ones go through the same parsing,
            // which is why GlassMorphic must already exist at this point.
            Update(response);
        }

        public void Update(MostRelevantMessageResponse response)
        {
            GlassMorphic.TitleText = response.Message;
            try
            {
                _inProgressRefills = JsonConvert.DeserializeObject<List<RefillPrescriptionInfo>>(response.ActionPayload);
            }
            catch (Exception e)
            {
                // If the JSON is bad, the list keeps its previous value (null on the first call),
                // while the new title set above still stands.
                Log.Error(e, "Failed to deserialize the In Progress Refills: {@Details}", new { e.Message, e.StackTrace, Response = response.ActionPayload });
            }
        }

        async void ClickAction()
        {
            await App.Current.MainPage.Navigation.PushAsync(new RefillInProgressListPage(_inProgressRefills));
        }
    }
}
