/*
 * Fetches a legacy security token from an Android or iOS service registered with
 * DependencyService, treats a non-null token as proof that legacy data exists, exchanges it for an
 * AuthenticationResult through LegacySecurityTokenLoginRequest, and asks the same platform service
 * to clean up. Each public method resolves the platform service again on every call, so nothing is
 * cached between calls.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using NorveNex.Models.ServiceRequests.Security;

namespace NorveNex.DependencyServices
{
    public static class LegacyAccountInfoMigration
    {

        public static bool IsLegacyAccountDataPresent()
        {
            // Only a non-null token counts, and getting it performs the same platform lookup a
            // migration would.
            return GetLegacySecurityToken() != null ? true : false;
        }

        public static object GetLegacySecurityToken()
        {
            // The placeholder is replaced in both branches, so it is never returned.
            var legacySecurityToken = new object();

            // Any platform other than Android takes the iOS branch, not only iOS itself.
            if (Device.RuntimePlatform == Device.Android)
            {
                legacySecurityToken = DependencyService.Get<ILegacyAdroidAccountInfoMigration>().GetAndroidLegacySecurityToken();
            }
            else
            {
                legacySecurityToken = DependencyService.Get<ILegacyIosAccountInfoMigration>().GetIosLegacySecurityToken();
            }

            return legacySecurityToken;
        }

        public static async Task<AuthenticationResult> MigrateAccountAsync()
        {
            var legacySecurityToken = GetLegacySecurityToken();
            // Without a token no login is attempted and the caller gets null.
            if(legacySecurityToken == null)
            {
                return null;
            }

            return await LegacySecurityTokenLoginRequest.LegacySecurityTokenLogin(legacySecurityToken);
        }

        public static void ClearLegacyAccountData()
        {
            // The cleanup's success flag is discarded, so the caller never learns whether cleanup
            // worked.
            if (Device.RuntimePlatform == Device.Android)
            {
                DependencyService.Get<ILegacyAdroidAccountCleanUp>().CleanUpAndroidLegacyData();
                return;
            }
            DependencyService.Get<ILegacyIOSAccountCleanUp>().CleanUpIOSLegacyData();
        }

        public interface ILegacyAdroidAccountInfoMigration
        {
            object GetAndroidLegacySecurityToken();
        }
        
        public interface ILegacyIosAccountInfoMigration
        {
            object GetIosLegacySecurityToken();
        }

        public interface ILegacyAdroidAccountCleanUp
        {
            //  CleanUpAndroidLegacyData returns if it was successful or not.
            bool CleanUpAndroidLegacyData();
        }

        public interface ILegacyIOSAccountCleanUp
        {
            //  CleanUpIOSLegacyData returns if it was successful or not.
            bool CleanUpIOSLegacyData();
        }
    }
}
