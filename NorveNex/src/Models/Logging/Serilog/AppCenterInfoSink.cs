/*
 * Serilog sink that sends each log event to App Center Analytics as a custom event, using the
 * level, message and rendered-property dictionary but ignoring any exception.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Serilog.Core;
using Serilog.Events;

namespace NorveNex.Models.Logging.Serilog
{
    public class AppCenterInfoSink : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            var properties = new Dictionary<string, string>
            {
                { "level", logEvent.Level.ToString() },
                { "message", logEvent.RenderMessage() }
            };

            foreach (var property in logEvent.Properties)
            {
                using (var writer = new StringWriter())
                {
                    property.Value.Render(writer);
                    var propertyString = writer.ToString();
                    properties.Add(property.Key, propertyString);
                }
            }

            // The unrendered template text is the event name, so events from one template group
            // together however their values differ; sending runs on the thread pool without being
            // awaited.
            _ = Task.Run(() => TrackEvent(logEvent.MessageTemplate.Text, properties));
        }

        private static void TrackEvent(string messageTemplate, Dictionary<string, string> properties)
        {
            Analytics.TrackEvent(messageTemplate, properties);
        }
    }
}
