/*
 * Keeps one theme resource dictionary merged into the application resources and reads bar and
 * status bar settings from it. The static constructor applies ThemeBlue on first use. ChangeTheme
 * swaps the dictionary and notifies the platform code through IThemeChanger. The properties read
 * their keys from the first merged dictionary and fall back to ColorConstants values, or true,
 * when none is merged.
 */
using System.Linq;
using NorveNex.DependencyServices;
using NorveNex.UI.UIStandards;
using NorveNex.UI.UIStandards.Themes;
using Xamarin.Forms;

namespace NorveNex
{
    public class ThemeManager
    {
        public enum Theme
        {
            ThemeBlue,

            ThemeLight
        }

        public static Color BarBackgroundColor
        {
            get
            {
                // The key must exist in the merged dictionary and hold a Color, or the lookup or
                // cast throws; the fallback only applies when no dictionary is merged.
                return Application.Current.Resources.MergedDictionaries.Count > 0 ? (Color)(Application.Current.Resources.MergedDictionaries.ToList()[0]["BarBackgroundColor"]) : ColorConstants.NavigationBarPrimaryColor;
            }
        }

        public static Color StatusBarColor
        {
            get { return (Color)(Application.Current.Resources.MergedDictionaries?.Count > 0 ? (Color)(Application.Current.Resources.MergedDictionaries?.ToList()[0]["StatusBarColor"]) : ColorConstants.StatusBarPrimaryColor); }
        }

        public static Color BackButtonColor
        {
            get { return (Color)(Application.Current.Resources.MergedDictionaries.Count > 0 ? (Color)(Application.Current.Resources.MergedDictionaries.ToList()[0]["BarTextColor"]) : ColorConstants.TextLightColor); }
        }

        public static bool AndroidUseLightStatusBar
        {
            get { return (Application.Current.Resources.MergedDictionaries.Count > 0 ? (bool)Application.Current.Resources.MergedDictionaries.ToList()[0]["AndroidUseLightStatusBar"] : true); }
        }

        static ThemeManager()
        {
            ChangeTheme(ThemeManager.Theme.ThemeBlue);
        }

        public static void ChangeTheme(Theme theme)
        {
            var mergedDictionaries = Application.Current.Resources.MergedDictionaries;

            if (mergedDictionaries != null)
            {
                // Clearing first keeps exactly one theme dictionary, so index 0 in the getters is
                // the current theme.
                mergedDictionaries.Clear();
                switch (theme)
                {
                    case Theme.ThemeBlue:
                        mergedDictionaries.Add(new ThemeBlue());
                        break;
                    case Theme.ThemeLight:
                        mergedDictionaries.Add(new ThemeLight());
                        break;
                }

                DependencyService.Get<IThemeChanger>().OnThemeChanged();
            }
        }
    }
}
