/*
 * Fixed dashboard that the controller builds for the Default type and for any type without its own
 * case.
 */
using System.Threading.Tasks;
using NorveNex.Models.NotificationHub;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefaultDashboard : StackLayout, IDashboard
    {
        public DashboardType DashboardType { get; } = DashboardType.Default;

        public DefaultDashboard() => InitializeComponent();

        public Task<bool> CanDisplay() => Task.FromResult(true);
        public Task Refresh() => Task.FromResult(Task.CompletedTask);
        /// <summary>
        /// Called when a new message still maps to Default, and there is nothing to change.
        /// </summary>
        public void Update(MostRelevantMessageResponse response) {}
    }
}
