/*
 * Version check input: device metadata, plus when the update prompt last showed and for which
 * version.
 */
using System;

namespace NorveNex.Framework.Model.Mobile
{
    public class VersionCheckBindingModelV2
    {
        public DeviceMetadata MetaData { get; set; }

        public DateTime? LastShowedVersionPromptOn { get; set; }
        public Guid? LastShowedVersionPromptForVersionID { get; set; }
    }
}
