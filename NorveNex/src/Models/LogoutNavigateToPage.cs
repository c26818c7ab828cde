/*
 * Lists the pages the app can navigate to after logging out.
 */
namespace NorveNex.Models
{
    public enum LogoutNavigateToPage
    {
        MainMenu,
        Login,
        Root
    }
}
