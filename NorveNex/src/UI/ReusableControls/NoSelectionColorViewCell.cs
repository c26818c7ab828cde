/*
 * A ViewCell subclass whose empty constructor adds no behavior of its own.
 */
using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls
{
    public class NoSelectionColorViewCell : Xamarin.Forms.ViewCell
    {
        public NoSelectionColorViewCell()
        {
        }
    }
}
