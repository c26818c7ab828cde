/*
 * Contract with one call notifying that the theme has changed.
 */
namespace NorveNex.DependencyServices
{
    public interface IThemeChanger
    {
        void OnThemeChanged();
    }
}
