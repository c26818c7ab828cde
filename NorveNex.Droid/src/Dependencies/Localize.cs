using System.Globalization;
using NorveNex.UI.Extensions;

namespace NorveNex.Droid.Dependencies
{
    /// <summary>The language and region the phone is set to, which the runtime takes from the system at start.</summary>
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            return CultureInfo.CurrentUICulture;
        }
    }
}
