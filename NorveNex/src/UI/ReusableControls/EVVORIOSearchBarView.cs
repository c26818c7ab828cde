/*
 * A search bar subclass that adds nothing to SearchBar.
 */
using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls
{
    public class EVVORIOSearchBarView : SearchBar
    {
        public EVVORIOSearchBarView()
        {
        }
    }
}
