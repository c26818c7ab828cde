using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls
{
    /// <summary>
    /// An EVVORIOEditor that grows with its text.
    /// </summary>
    public class EVVORIOExpandableEditor : EVVORIOEditor
    {
        public EVVORIOExpandableEditor(int? maxCharCount = null, bool restrictToASCII = false) : base(maxCharCount, restrictToASCII)
        {
            AutoSize = EditorAutoSizeOption.TextChanges;
        }
    }
}
