/*
 * Shows one pin from EVVORIOInfoMap on a Google map with its info window already open. OnMapReady
 * registers this renderer as the info window adapter. It then adds the marker at once if InfoPin
 * is set, or waits for the PinAdded event if it is not. When the window opens, GetInfoContents
 * builds its two text lines from the marker's snippet.
 */
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;
using NorveNex.Droid.Renderers;
using NorveNex.UI.Messaging.PharmaInfo;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Maps.Android;

[assembly: ExportRenderer(typeof(EVVORIOInfoMap), typeof(EVVORIOInfoMapRenderer))]
namespace NorveNex.Droid.Renderers
{
    public class EVVORIOInfoMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        public EVVORIOInfoMapRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);
            NativeMap.SetInfoWindowAdapter(this);
            var pin = ((EVVORIOInfoMap)Element).InfoPin;

            if(pin != null)
            {
                // CreateMarker from the base MapRenderer turns the pin into marker options, and
                // ShowInfoWindow opens the window without a tap.
                Marker marker = NativeMap.AddMarker(CreateMarker(pin));
                marker.ShowInfoWindow();
            }
            else
            {
                ((EVVORIOInfoMap)Element).PinAdded += (infomap, t) =>
                {
                    // The handler reads InfoPin again from the event sender, because the pin
                    // captured above was null.
                    pin = ((EVVORIOInfoMap)infomap).InfoPin;

                    Marker marker = NativeMap.AddMarker(CreateMarker(pin));
                    marker.ShowInfoWindow();
                };
            }
        }

        public Android.Views.View GetInfoContents(Marker marker)
        {
            LayoutInflater inflater = Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;

            if (inflater != null)
            {
                LinearLayout layout = new LinearLayout(MainActivity.Instance);
                layout.Orientation = Orientation.Vertical;

                TextView title = new TextView(MainActivity.Instance);
                // The snippet must hold at least two lines separated by a newline. Line one
                // becomes the title and line two the hours; a one-line snippet makes index 1
                // throw.
                title.Text = marker.Snippet.Split("\n")[0];
                TextView hours = new TextView(MainActivity.Instance);
                hours.Text = marker.Snippet.Split("\n")[1];

                layout.AddView(title);
                layout.AddView(hours);

                return layout;
            }

            return null;
        }

        /// <summary>
        /// Returning null tells Google Maps to keep its default window frame and ask
        /// GetInfoContents for the inner view.
        /// </summary>
        public Android.Views.View GetInfoWindow(Marker marker)
        {
            return null;
        }
    }
}
