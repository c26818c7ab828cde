/*
 * Rewrites event properties whose names appear in a local lookup, replacing each with the lookup's
 * string value.
 */
using System.Collections.Generic;
using Serilog.Core;
using Serilog.Events;

namespace NorveNex.Models.Logging.Serilog
{
    public class PiiLogSanitizer : ILogPropertySanitizer
    {
        public void SanitizeProperties(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            var dict = new Dictionary<string, string>();

            foreach (var logEventPropertyValue in logEvent.Properties)
            {
                // Properties not in the lookup are left untouched; a match is replaced in place
                // via AddOrUpdateProperty under the same name.
                if (dict.ContainsKey(logEventPropertyValue.Key))
                {
                    var logEventProperty = propertyFactory.CreateProperty(logEventPropertyValue.Key, dict[logEventPropertyValue.Key]);
                    logEvent.AddOrUpdateProperty(logEventProperty);
                }
            }
        }
    }
}
