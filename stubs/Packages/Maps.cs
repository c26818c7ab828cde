// Stand-in for Xamarin.Forms.Maps: a map view that keeps its pins and the region it was moved to.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Android.App;
using Android.OS;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMiles(double miles)
        {
            return new Distance(miles * 1609.344);
        }
    }

    public class MapSpan
    {
        const double MetersPerDegreeOfLatitude = 111320;

        MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        /// <summary>The span reaching radius from center each way; a degree of longitude shrinks with the cosine of the latitude.</summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Meters / MetersPerDegreeOfLatitude;
            return new MapSpan(center, latitudeDegrees, latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180));
        }
    }

    public enum PinType
    {
        Place
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
    }

    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public bool IsShowingUser { get => (bool)GetValue(IsShowingUserProperty); set => SetValue(IsShowingUserProperty, value); }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        /// <summary>The region shown; no renderer animates here, so a move takes effect at once.</summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>Android start-up of the map renderers; no renderer draws on this device, so there is nothing to set up.</summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}

// Stand-in for Xamarin.Forms.Maps' Android renderer: the map's native view, its GoogleMap once ready, and markers for pins.
namespace Xamarin.Forms.Maps.Android
{
    using global::Android.Content;
    using global::Android.Gms.Maps;
    using global::Android.Gms.Maps.Model;
    using Xamarin.Forms.Platform.Android;

    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        public MapRenderer(Context context) : base(context) { }

        protected GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            if (e.NewElement != null && Control == null)
                SetNativeControl(new MapView(Context));
            base.OnElementChanged(e);
            if (e.NewElement != null)
                Control.GetMapAsync(this);
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap googleMap) => OnMapReady(googleMap);

        protected virtual void OnMapReady(GoogleMap map) => NativeMap = map;

        protected virtual MarkerOptions CreateMarker(Pin pin) =>
            new MarkerOptions().SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label).SetSnippet(pin.Address);
    }
}
