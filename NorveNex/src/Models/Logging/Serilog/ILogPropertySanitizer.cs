/*
 * Contract for adjusting a Serilog LogEvent's properties, with the factory available to build new
 * property values.
 */
using Serilog.Core;
using Serilog.Events;

namespace NorveNex.Models.Logging.Serilog
{
    public interface ILogPropertySanitizer
    {
        void SanitizeProperties(LogEvent logEvent, ILogEventPropertyFactory propertyFactory);
    }
}
