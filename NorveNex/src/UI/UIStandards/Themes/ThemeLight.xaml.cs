/*
 * Loads the light theme's three bar colours and its true AndroidUseLightStatusBar flag; unlike the
 * blue theme, it defines no control styles.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.UIStandards.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThemeLight : ResourceDictionary
    {

        public ThemeLight()
        {
            InitializeComponent();
        }



    }
}
