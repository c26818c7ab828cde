using System.Threading.Tasks;
using Mobile.XamarinLib.LocalAuthentication;
using NorveNex.Models.Security;

namespace NorveNex.Droid.Dependencies
{
    /// <summary>Signs in with the phone's biometric prompt (fingerprint or face), through the local authentication library.</summary>
    public class BioAuthManager : IBioAuthManager
    {
        public async Task<bool> Authenticate()
        {
            var result = await Authentication.AuthenticateAsync(new AuthenticationRequestConfiguration
            {
                Title = AppResources.BioAuthPage_Title,
                Reason = AppResources.SecurityOptions_UseFingerprint
            });
            return result.Authenticated;
        }
    }
}
