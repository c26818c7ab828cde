/*
 * Holds log-file settings for a NorveNex folder under the user's documents: daily rolling or
 * rolling at 5 MiB, with three files kept. It also has helpers that bundle the log files as crash
 * attachments and build property dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Serilog;

namespace NorveNex.Models.Logging.Serilog
{
    public static class LogConfig
    {
        private const string FileName = "NorveNex.log";
        private static string Path { get; } = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "NorveNex");

        public static readonly string File = System.IO.Path.Combine(Path, FileName);
        /// <summary>
        /// 1024*1024*5 = 5,242,880 bytes.
        /// </summary>
        public static readonly long? FileSizeLimitBytes = (1024*1024)*5;
        public static readonly RollingInterval RollingInterval = RollingInterval.Day;
        public static readonly bool RollOnFileSizeLimit = true;
        public static readonly int? RetainedFileCountList = 3;

        /// <summary>
        /// Reads every file in the log folder, newest write first, and attaches each as text/plain
        /// named by its full path. Any exception, such as a missing folder, is printed to the
        /// console, and whatever was read so far is returned in an already completed task.
        /// </summary>
        public static Task<ErrorAttachmentLog[]> GetErrorAttachments()
        {
            var directoryInfo = new DirectoryInfo(Path);
            var attachments = new List<ErrorAttachmentLog>();
            try
            {
                foreach (var logFile in directoryInfo.GetFiles().OrderByDescending(info => info.LastWriteTimeUtc))
                {
                    var bytes = System.IO.File.ReadAllBytes(logFile.FullName);
                    attachments.Add(ErrorAttachmentLog.AttachmentWithBinary(bytes, logFile.FullName, "text/plain"));
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }

            return Task.FromResult(attachments.ToArray());
        }

        /// <summary>
        /// A null argument yields an empty dictionary; a repeated key makes Add throw.
        /// </summary>
        public static IDictionary<string, string> GetLogProperties(params (string Key, string Value)[] properties)
        {
            var dict = new Dictionary<string, string>();

            if (properties == null)
            {
                return dict;
            }

            foreach (var (key, value) in properties)
            {
                dict.Add(key, value);
            }

            return dict;
        }
    }
}
