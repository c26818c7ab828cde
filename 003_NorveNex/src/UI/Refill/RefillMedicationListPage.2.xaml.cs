using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorveNex.UI.ReusableControls;
using NorveNex.Framework;
using NorveNex.UI.UIStandards;

namespace NorveNex.UI.Refill
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefillMedicationListPage : EVVORIOThemedContentPage
    {
    }
}
