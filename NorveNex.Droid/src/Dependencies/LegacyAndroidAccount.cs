using System.IO;
using Newtonsoft.Json;
using static NorveNex.DependencyServices.LegacyAccountInfoMigration;

namespace NorveNex.Droid.Dependencies
{
    /// <summary>
    /// The sign-in an earlier version of the app left on the phone: its security token, kept in the app's private files.
    /// Sign-in moves it over once (LegacyAccountInfoMigration) and then removes it.
    /// </summary>
    public class LegacyAndroidAccount : ILegacyAdroidAccountInfoMigration, ILegacyAdroidAccountCleanUp
    {
        static string TokenFile => Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "LegacySecurityToken.json");

        public object GetAndroidLegacySecurityToken()
        {
            return File.Exists(TokenFile) ? JsonConvert.DeserializeObject(File.ReadAllText(TokenFile)) : null;
        }

        public bool CleanUpAndroidLegacyData()
        {
            try
            {
                if (File.Exists(TokenFile))
                    File.Delete(TokenFile);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
