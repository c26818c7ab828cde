using System.Resources;
using System.Threading.Tasks;
using Xunit;

namespace NorveNex.Tests
{
    /// <summary>
    /// The program's start as Android starts it, through the phone's stand-in: the launcher activity, the app and its
    /// first page.
    /// </summary>
    public class StartTests
    {
        public static string Text(string key) => new ResourceManager("NorveNex.AppResources", typeof(NorveNex.App).Assembly).GetString(key);

        [Fact]
        public async Task SignedOutStartShowsTheMainMenuWhoseFirstButtonOpensLogin()
        {
            await using var backend = await Backend.Start();
            using var phone = new Phone(backend);

            Assert.Contains("page: MainMenu", phone.Screen);
            foreach (var key in new[] { "MainMenu_ButtonText", "MainMenu_Button2Text", "MainMenu_Button3Text" })
                Assert.Contains("tap: " + Text(key), phone.Screen);

            phone.Tap("tap: " + Text("MainMenu_ButtonText"));
            Assert.Contains("page: Login", phone.Screen);
            phone.Tap("tap: Login");
            Assert.Contains("[alert] " + Text("Login_UsernameRequired"), phone.Screen);
        }
    
        [Fact]
        public async Task SignInWithTheRightPasswordReachesHome()
        {
            await using var backend = await Backend.Start();
            using var phone = await Accounts.SignInJane(backend);
            Assert.Contains("button: " + Text("HomePage_Refills_MenuButton"), phone.Screen);
        }
    }
}
