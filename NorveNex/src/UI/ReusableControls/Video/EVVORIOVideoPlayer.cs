using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls.Video
{
    /// <summary>
    /// A video view: its source (a web address or a file shipped with the app), whether it starts by itself and
    /// whether it shows the play controls. The platform renderer plays it.
    /// </summary>
    public class EVVORIOVideoPlayer : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(EVVORIOVideoPlayer));

        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(EVVORIOVideoPlayer), true);

        public static readonly BindableProperty ShowTransportControlsProperty = BindableProperty.Create(nameof(ShowTransportControls), typeof(bool), typeof(EVVORIOVideoPlayer), true);

        public VideoSource Source
        {
            get => (VideoSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public bool ShowTransportControls
        {
            get => (bool)GetValue(ShowTransportControlsProperty);
            set => SetValue(ShowTransportControlsProperty, value);
        }
    }

    public abstract class VideoSource
    {
        public static VideoSource FromUri(string uri) => new UriVideoSource { Uri = uri };

        public static VideoSource FromResource(string path) => new ResourceVideoSource { Path = path };
    }

    public class UriVideoSource : VideoSource
    {
        public string Uri { get; set; }
    }

    public class ResourceVideoSource : VideoSource
    {
        public string Path { get; set; }
    }
}
