/*
 * Multi-line editor that straightens curly quotes on every edit, optionally drops non-ASCII
 * characters, and, when given a non-zero limit, truncates longer text and warns once. Each
 * TextChanged handler writes the cleaned text back into Text, which raises TextChanged again; the
 * second pass finds nothing left to change.
 */
using NorveNex.UI.Utilities;
using Xamarin.Forms;
namespace NorveNex.UI.ReusableControls
{
    public class EVVORIOEditor : Editor
    {
        public int? MaxCharCount { get; set; }
        /// <summary>
        /// Guards the limit alert: cleared when the alert is shown and set again only once the text
        /// drops below the limit.
        /// </summary>
        bool charsAvaliable = true;

        public EVVORIOEditor(int? maxCharCount = null, bool restrictToASCII = false)
        {
            // A limit of zero is treated like no limit.
            if (maxCharCount != null && maxCharCount != 0)
            {
                MaxCharCount = maxCharCount;
                TextChanged += (sender, args) =>
                {
                    var editor = (EVVORIOEditor)sender;
                    var s = EVVORIOEntry.StripIncompatableQuotes(editor.Text);
                    if (s == null) { charsAvaliable = true; return; }
                    if (restrictToASCII)
                        s = EVVORIOEntry.ToASCII(s);
                    // Example with limit 5: pasting "abcdefg" trims to "abcde" and alerts; the
                    // re-entered pass sees exactly 5 characters and takes the final branch.
                    if (s.Length > maxCharCount)
                    {
                        editor.Text = s.Substring(0, (int)maxCharCount);
                        if (charsAvaliable == true)
                        {
                            charsAvaliable = false;
                            ContentPageUtilities.GetCurrentContentPage().DisplayAlert(AppResources.Error, AppResources.RefillCommentPageErrorMessage.Replace("#COUNT#", maxCharCount.ToString()), AppResources.StandardButtons_Ok);
                        }
                    }
                    else if (s.Length < maxCharCount)
                    {
                        charsAvaliable = true;
                        editor.Text = s;
                    }
                    else
                    {
                        editor.Text = s;
                    }
                };
            }
            else
            {
                TextChanged += (sender, args) =>
                {
                    var editor = (EVVORIOEditor)sender;
                    var s = EVVORIOEntry.StripIncompatableQuotes(editor.Text);
                    if (restrictToASCII)
                        s = EVVORIOEntry.ToASCII(s);
                    editor.Text = s;
                };
            }
        }
    }
}
