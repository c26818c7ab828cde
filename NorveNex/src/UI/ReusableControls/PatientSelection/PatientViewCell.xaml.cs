/*
 * Defines a Xamarin.Forms list cell whose layout is compiled from its XAML at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.ReusableControls.PatientSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientViewCell : ViewCell
    {
        public PatientViewCell()
        {
            // Builds the XAML-declared content; without this call the cell stays empty.
            InitializeComponent();
        }
    }
}
