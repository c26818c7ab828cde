/*
 * Holds the latest version check result and the beacon settings that mobile settings share.
 */
namespace NorveNex.Framework.Model.Mobile
{
    public class MobileSettingsBase
    {
        public VersionCheckResult LatestVersionInfo { get; set; }
        public BeaconSetting BeaconSettings { get; set; }
    }
}
