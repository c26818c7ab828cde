using NorveNex.UI.UIStandards;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.ReusableControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EVVORIOMessagingConnectionWarning : ContentView
    {
        private readonly double _layoutHeight;

        public EVVORIOMessagingConnectionWarning()
        {
            InitializeComponent();
            
            _layoutHeight = MessagingLayout.Height;
            
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            SetMessageVisibility(Connectivity.NetworkAccess);
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            SetMessageVisibility(e.NetworkAccess);
        }

        private void SetMessageVisibility(NetworkAccess networkAccess)
        {
            if (networkAccess.Equals(NetworkAccess.Internet))
            {
                MessagingLayout.IsVisible = false;
                MessagingLayout.HeightRequest = 0;
            }
            else
            {
                MessagingLayout.IsVisible = true;
                MessagingLayout.HeightRequest = _layoutHeight;
            }
        }
    }
}
