/*
 * Applies ThemeManager's current colors to the Android window. This covers the status bar color,
 * light or dark status bar icons, the tint of the toolbar's navigation icon and the text color of
 * toolbar menu titles. Values are read at call time, so each call reflects the theme as it is
 * then.
 */
using Android.App;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using NorveNex.Droid;
using NorveNex.DependencyServices;
using NorveNex.UI.UIStandards;
using Xamarin.Forms.Platform.Android;

namespace NorveNex.Droid.Dependencies
{
    public class ThemeChanger : IThemeChanger
    {
        public void OnThemeChanged()
        {
            (MainActivity.Instance as Activity)?.Window?.SetStatusBarColor(ThemeManager.StatusBarColor.ToAndroid());
			
            // Starts from the current visibility flags, so only the LightStatusBar bit changes and
            // the other bits are kept.
            int flags = (int)(MainActivity.Instance as Activity)?.Window?.DecorView?.SystemUiVisibility;

            if (ThemeManager.AndroidUseLightStatusBar)
                flags |= (int)SystemUiFlags.LightStatusBar;
            else
                flags &= ~(int)SystemUiFlags.LightStatusBar;
			
            (MainActivity.Instance as Activity).Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;

            // Null when the window has no such toolbar; both blocks below then do nothing.
            var toolBar = (MainActivity.Instance as Activity).Window.DecorView.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(NorveNex.Droid.Resource.Id.toolbar);

            if (toolBar?.NavigationIcon != null)
            {
                if (global::Android.Graphics.PorterDuff.Mode.SrcAtop != null)
                {
                    toolBar.NavigationIcon.SetColorFilter(ThemeManager.BackButtonColor.ToAndroid(), global::Android.Graphics.PorterDuff.Mode.SrcAtop);
                }
            }
            
            if(toolBar?.Menu != null)
            {
                int menuSize = toolBar.Menu.Size();
                
                for (int i = 0; i < menuSize; i++)
                {
                    var item  = toolBar.Menu.GetItem(i);
                    if (item != null)
                    {
                        var title = item.TitleFormatted?.ToString();
                        if (!string.IsNullOrWhiteSpace(title))
                        {
                            // The title is flattened to plain text, so any earlier spans are
                            // replaced by one color span over its full length.
                            var s = new SpannableString(title);
                            
                            // A gray status bar gets the primary text color, and any other color
                            // gets the light text color.
                            var color = ThemeManager.StatusBarColor == ColorConstants.StatusBarGrayColor ?
                                ColorConstants.TextPrimaryColor.ToAndroid()
                                : ColorConstants.TextLightColor.ToAndroid();
                            
                            s.SetSpan(new ForegroundColorSpan(color), 0, title.Length, 0);
                            
                            item.SetTitle(s);
                        }
                    }
                }
            }
        }
    }
}
