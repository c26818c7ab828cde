using System;
using Realms;

namespace NorveNex
{
    /// <summary>
    /// Used to prompt the user if needed to update the app and provide information on how/where
    /// to do the update.
    /// </summary>
    [Realms.Preserve(AllMembers = true)]
    public class LatestVersionInfo : RealmObject
    {
        [Preserve]
        public string HtmlBody { get; set; }

        [Preserve]
        public bool IgnoreAllowed { get; set; }

        [Preserve]
        public bool IsVersionAvailable { get; set; }

        [Preserve]
        public bool HasPromptedOnce { get; set; }

        [Preserve]
        public string AvailableVersionNumber { get; set; }

        // ID used to track the version. Used in tracking the user's response to prompt and linking the review to this prompt.
        [Preserve]
        public string LatestVersionID { get; set; }

        public Guid? LatestVersionIDGuid
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(LatestVersionID) && Guid.TryParse(LatestVersionID, out var value))
                    return value;
                else
                    return null;
            }
        }
        // URL to the app store to see more data/update.
        [Preserve]
        public string AppStoreUrl { get; set; }

        [Preserve]
        public int EstimatedHeight { get; set; }
        
        [Preserve]
        public DateTimeOffset Date { get; set; }

        // this records the time the migration happend for the user just in case
        [Realms.Preserve]
        public DateTimeOffset MigratedOn { get; set; }

        [Realms.Preserve]
        public string MigratedPrimaryPersonID { get; set; }

        public LatestVersionInfo() { }
    }
}
