using Xamarin.Forms;

namespace NorveNex
{
    /// <summary>
    /// Used to provide max lines for titles/subtitles
    /// </summary>
    public class EVVORIOLabel : Label
    {
        public int? maxLines { get; set; }

        public EVVORIOLabel()
        {
	

        }

    }
}
