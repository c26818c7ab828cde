/*
 * Subclasses the Xamarin.Forms Picker and adds only an empty constructor.
 */
namespace NorveNex.UI.ReusableControls
{
    public class EVVORIOPicker : Xamarin.Forms.Picker
    {
        public EVVORIOPicker()
        {
        }
    }
}
