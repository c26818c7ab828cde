namespace NorveNex.UI.ReusableControls
{
    /// <summary>
    /// This class is just a marker class to indicate that the raw text of this label should be parsed for URLs to be turned into hyperlinks.
    /// </summary>
    public class EVVORIOLabelWithHyperLink : Xamarin.Forms.Label
    {
        public EVVORIOLabelWithHyperLink()
        {
        }
    }
}
