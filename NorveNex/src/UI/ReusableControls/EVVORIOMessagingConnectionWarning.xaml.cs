/*
 * Shows a warning bar while the device lacks full internet access. The bar's height is captured
 * once after InitializeComponent. The constructor subscribes to Xamarin.Essentials connectivity
 * changes and sets the starting state from the current access. Each change either collapses the
 * bar to zero height and hides it, or shows it again at the captured height.
 */
using System;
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
            
            // This is read once, straight after InitializeComponent. Later hide/show cycles
            // restore this value rather than re-measuring.
            _layoutHeight = MessagingLayout.Height;
            
            // The static event holds this view only weakly, so a closed page can be collected.
            var view = new WeakReference<EVVORIOMessagingConnectionWarning>(this);
            EventHandler<ConnectivityChangedEventArgs> handler = null;
            // The lambda captures its own variable so it can detach itself. Detaching happens at
            // the first connectivity change after the view has been collected.
            handler = (sender, e) =>
            {
                if (view.TryGetTarget(out var warning))
                    warning.Connectivity_ConnectivityChanged(sender, e);
                else
                    Connectivity.ConnectivityChanged -= handler;
            };
            Connectivity.ConnectivityChanged += handler;

            // Without this call the bar would keep its XAML state until the first connectivity
            // change.
            SetMessageVisibility(Connectivity.NetworkAccess);
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            SetMessageVisibility(e.NetworkAccess);
        }

        private void SetMessageVisibility(NetworkAccess networkAccess)
        {
            // Only NetworkAccess.Internet hides the bar; Local, ConstrainedInternet, None and
            // Unknown all show it.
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
