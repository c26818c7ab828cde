/*
 * Describes the mobile device and app making a call: the model, the OS type and version, and the
 * app version as text, as an optional ID and as optional major, minor, build and revision numbers,
 * plus the site, the signed-in patient and the screen size.
 */
using System;

namespace NorveNex.Framework.Model.Mobile
{
    public class DeviceMetadata
    {
        public string DeviceModel { get; set; }
        public DeviceOSType DeviceOSTypeID { get; set; }
        public string DeviceOSVersion { get; set; }
        public string AppVersionNumber { get; set; }
        public Guid? AppVersionID { get; set; }
        public int? Major { get; set; }
        public int? Minor { get; set; }
        public int? Build { get; set; }
        public int? Revision { get; set; }
        public int? SiteID { get; set; }
        public Guid? LoggedInNorveNexPatientID { get; set; }
        public int ScreenWidth { get; set; }
        public int ScreenHeight { get; set; }
        public string ScreenScaleSize { get; set; }
    }
}
