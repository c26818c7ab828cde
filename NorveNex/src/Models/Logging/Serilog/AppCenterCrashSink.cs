/*
 * Serilog sink that turns each log event into a Crashes.TrackError report. Emit flattens the
 * level, the rendered message and every event property into a string dictionary. It then hands
 * that dictionary, the event's exception and the optional attachment callback to a thread-pool
 * task, so logging does not wait on reporting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Serilog.Core;
using Serilog.Events;

namespace NorveNex.Models.Logging.Serilog
{
    public class AppCenterCrashSink : ILogEventSink
    {
        public AppCenterCrashSink(Func<Task<ErrorAttachmentLog[]>> attachmentsCallback = null)
        {
            AttachmentsCallback = attachmentsCallback;
        }

        private Func<Task<ErrorAttachmentLog[]>> AttachmentsCallback { get; }

        public void Emit(LogEvent logEvent)
        {
            var properties = new Dictionary<string, string>
            {
                { "level", logEvent.Level.ToString() },
                { "message", logEvent.RenderMessage() }
            };

            // Each property value is rendered to text; Add throws if an event property is named
            // level or message, since those keys are already taken.
            foreach (var property in logEvent.Properties)
            {
                using (var writer = new StringWriter())
                {
                    property.Value.Render(writer);
                    var propertyString = writer.ToString();
                    properties.Add(property.Key, propertyString);
                }
            }

            // Fire-and-forget: Emit returns before the report is sent, and failures inside the
            // task do not reach the caller.
            _ = Task.Run(() => TrackError(logEvent.Exception, properties, AttachmentsCallback));
        }

        private static async Task TrackError(Exception exception, IDictionary<string, string> properties, Func<Task<ErrorAttachmentLog[]>> attachmentsCallback)
        {
            var attachments = attachmentsCallback == null ? null : await Task.Run(attachmentsCallback);

            Crashes.TrackError(exception, properties, attachments);
        }
    }
}
