/*
 * Shows a service status message on a glass pane with no buttons. The controller builds it from
 * the status text, and Update only replaces the title with the text of a later message.
 */
using System.Collections.Generic;
using NorveNex.Models.NotificationHub;
using NorveNex.UI.ReusableControls.EVVORIOGlassmorphicPane;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceStatusDashboard : Grid, IDashboard
    {
        EVVORIOGlassmorphicPane GlassMorphic;

        public DashboardType DashboardType => DashboardType.ServiceStatus;

        public ServiceStatusDashboard(string message)
        {
            InitializeComponent();

            // An empty button list leaves the pane as text only.
            GlassMorphic = new EVVORIOGlassmorphicPane(message, new List<EVVORIOGlassmorphicButton>(), TextAlignment.Center);
            ServiceStatusGrid.Children.Add(GlassMorphic, 0, 0);
        }

        public void Update(MostRelevantMessageResponse response)
        {
            GlassMorphic.TitleText = response.Message;
        }
    }
}
