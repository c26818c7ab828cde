/*
 * Builds the page for the parameterless constructor: it calls the overridable Setup, whose only
 * step is InitializeComponent, so the resources, title bar and chat view exist once construction
 * ends.
 */
using Forms9Patch;
using NorveNex.Framework;
using NorveNex.UI.Helpers;
using NorveNex.UI.ReusableControls;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.ConversationalUI;
using Realms;
using static NorveNex.UI.App;

namespace NorveNex.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagingScreen : EVVORIOThemedContentPage
    {
        public MessagingScreen()
        {
            Setup();
        }

        protected override void Setup()
        {
            InitializeComponent();
        }
    }
}
