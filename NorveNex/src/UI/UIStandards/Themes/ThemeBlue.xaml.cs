/*
 * Loads the blue theme's bar colours, status-bar flag, and its wizard, button and phone-entry
 * styles from the paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.UIStandards.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThemeBlue : ResourceDictionary
    {

        public ThemeBlue()
        {
            InitializeComponent();
        }



    }
}
