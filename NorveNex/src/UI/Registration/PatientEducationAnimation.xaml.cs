/*
 * Shows a page with a Done button whose clicks are forwarded to subscribers of ButtonClicked,
 * passing the original sender and arguments. GIFFinishedLoading recolors the two frames light
 * gray, gated by the ReactToSizeChange flag that the constructor and handler share.
 */
using NorveNex.Framework;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientEducationAnimation : EVVORIOThemedContentPage
    {
        #region Constructors
        public PatientEducationAnimation()
        {
            InitializeComponent();

            DoneButton.Clicked += Button_Clicked;

            // On iOS the flag starts true, so the first GIFFinishedLoading call already recolors
            // the frames.
            if(DeviceInfo.Platform == DevicePlatform.iOS)
            {
                ReactToSizeChange = true;
            }
        }
        #endregion
        #region Events
        public delegate void ButtonClickedDelegate(object sender, EventArgs args);

        public event ButtonClickedDelegate ButtonClicked;
        #endregion
        #region Private
        private bool ReactToSizeChange;

        void Button_Clicked(object sender, EventArgs e)
        {
            // With no subscribers, clicking Done does nothing.
            if (ButtonClicked != null)
            {
                ButtonClicked(sender, e);
            }
        }
        void GIFFinishedLoading(object s, EventArgs e)
        {
            // Frame property changes are queued onto the main thread, whichever thread raises the
            // event.
            Device.BeginInvokeOnMainThread(() => {
                //The first GIF always has the ProgressBar on the screen
                //Causing the border to be visible behind the edge of the GIF
                //After the first one; we're always good.
                if(ReactToSizeChange)
                {
                    OuterFrame.BorderColor = Color.LightGray;
                    OuterFrame.BackgroundColor = Color.LightGray;
                    InnerFrame.BorderColor = Color.LightGray;
                }
                // Set after the check, so on other platforms only the second and later calls
                // recolor.
                ReactToSizeChange = true;
            });
        }
        #endregion
    }
}
