/*
 * Sanitizer that does nothing, leaving every event property exactly as it arrived.
 */
using Serilog.Core;
using Serilog.Events;

namespace NorveNex.Models.Logging.Serilog
{
    public class DefaultLogSanitizer : ILogPropertySanitizer
    {
        public void SanitizeProperties(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
        }
    }
}
