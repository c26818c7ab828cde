/*
 * Collects device, display and app facts behind read-only properties on one shared instance, built
 * in the static constructor. Most values are read on each access from Xamarin.Essentials or from
 * dependency services. DeviceID comes from DeviceID.GetDeviceID, which may create and store an
 * identifier on first use. GetSecurityMethod combines the app's stored authentication setting with
 * the device's biometric type. DeviceUtilities forwards to a platform IDeviceUtilities resolved
 * once.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using NorveNex.DependencyServices;
using Mobile.XamarinLib.LocalAuthentication;
using System.Threading.Tasks;


namespace NorveNex.Models.Device
{
    public class DeviceInformation
    {
    	public static DeviceInformation Instance;
    	static DeviceInformation()
    	{
    		Instance = new DeviceInformation();
    	}
        
        public string IpAddress => DependencyService.Get<IIPAddressManager>().GetIPAddress();
        public string ApplicationVersion => AppInfo.VersionString;
    	public double ClientWidth => DeviceDisplay.MainDisplayInfo.Width;
        public string DeviceID => Models.Device.DeviceID.GetDeviceID();
    	public int DeviceType
    	{ 
    		get
    		{
    			// Android maps to 1 and every other platform to 3. MobileDeviceTypeID uses the
    			// same mapping.
    			if(Xamarin.Forms.Device.RuntimePlatform == "Android")
    			{
    				return 1;
    				
    			}
    			return 3;
    		}
    		
    	}
        public string DeviceName => DeviceInfo.Name;
        public string DeviceSystemName => DeviceInfo.Platform.ToString();
        public string DeviceSystemVersion => DeviceInfo.VersionString;
    	public double ClientHeight => DeviceDisplay.MainDisplayInfo.Height;
    	/// <summary>
    	/// ScreenHeight returns the same value as ClientHeight. Likewise ScreenWidth matches
    	/// ClientWidth.
    	/// </summary>
    	public double ScreenHeight => DeviceDisplay.MainDisplayInfo.Height;
        public string DeviceModel => DeviceInfo.Model;
    	public int MobileDeviceTypeID
    	{
    		get
    		{
    			if(Xamarin.Forms.Device.RuntimePlatform == "Android")
    			{
    				return 1;
    				
    			}
    			return 3;
    		}
    	}
        public double ScreenWidth => DeviceDisplay.MainDisplayInfo.Width;
        public string ApplicationName => AppInfo.Name;
        public string ApplicationID => "YOUR_APPLICATION_ID";
    	public string PortalID => "YOUR_PORTAL_ID";
        public string BundleID => AppInfo.PackageName;
        public string BuildNumber => AppInfo.BuildString;
        public string UserAgent
        { 
            get
            {
                // Reads through the shared Instance rather than this object. The non-iOS string
                // embeds the device ID, so reading it can create and save one.
                var instance = DeviceInformation.Instance;
                if(Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                    return $"{instance.ApplicationName}/{instance.ApplicationVersion} {instance.DeviceModel} iOS/{instance.DeviceSystemVersion} CFNetwork/???  Darwin/???";
                else
                    return $"{instance.ApplicationName}/{instance.ApplicationVersion} Dalvik/{instance.ApplicationVersion} (Linux; U; Android {instance.DeviceSystemVersion}; {Models.Device.DeviceID.GetDeviceID()} Build/{VersionTracking.CurrentBuild})";
            }
        }

        public async Task<DeviceSecurityMethod> GetSecurityMethod()
        {
            var securityType = await Security.AuthenticationSettings.GetAuthenticationType();
            switch (securityType)
            {
                // With no stored setting, the device's biometric type decides. Face gives Face,
                // and any other type, including none, gives Fingerprint.
                case(Security.AuthenticationType.None):
                    var authType = await Authentication.GetAuthenticationTypeAsync();
                    if (authType == Mobile.XamarinLib.LocalAuthentication.AuthenticationType.Face)
                        return DeviceSecurityMethod.Face;
                    else
                        return DeviceSecurityMethod.Fingerprint;
                // A stored PIN gives PasscodeOnly, and any other stored setting gives None.
                case (Security.AuthenticationType.Pin):
                    return DeviceSecurityMethod.PasscodeOnly;
                default:
                    return DeviceSecurityMethod.None;
            }
        }
    }

    public class DeviceUtilities
    {
    	/// <summary>
    	/// Resolved once, when DeviceUtilities is first used, and reused for every call.
    	/// </summary>
    	private static IDeviceUtilities instance = DependencyService.Get<IDeviceUtilities>();
        public static void GoToDeviceSettings()
        {
    		instance.GoToDeviceSettings();
        }
    }
}
