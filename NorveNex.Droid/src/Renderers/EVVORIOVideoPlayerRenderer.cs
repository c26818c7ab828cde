/*
 * Plays video for EVVORIOVideoPlayer inside a native VideoView wrapped in a RelativeLayout.
 * OnElementChanged builds the layout only the first time, then applies the transport controls and
 * source for the new element. OnElementPropertyChanged reapplies just the one that changed.
 * SetSource turns either a URI or a bundled raw resource into an Android Uri and starts playback
 * when AutoPlay is set. The Prepared handler attached at creation is removed in Dispose.
 */
using System;
using System.ComponentModel;
using System.IO;
using Android.Content;
using Android.Views;
using Android.Net;
using Android.Widget;
using NorveNex.Droid.Renderers;
using NorveNex.UI.ReusableControls.Video;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using RelativeLayout = Android.Widget.RelativeLayout;
using Uri = Android.Net.Uri;

[assembly: ExportRenderer(typeof(EVVORIOVideoPlayer), typeof(EVVORIOVideoPlayerRenderer))]
namespace NorveNex.Droid.Renderers
{
    public class EVVORIOVideoPlayerRenderer : ViewRenderer<EVVORIOVideoPlayer, RelativeLayout>
    {
        /// <summary>
        /// Created once with the native layout and reused for every element this renderer shows.
        /// </summary>
        VideoView videoView;
        MediaController mediaController;
        bool isPrepared;

        public EVVORIOVideoPlayerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<EVVORIOVideoPlayer> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Reusing the existing layout when Control is already set keeps a single VideoView
                // and a single Prepared subscription.
                if (Control == null)
                {
                    videoView = new VideoView(Context);

                    // holds the video view
                    var layout = new RelativeLayout(Context);
                    layout.AddView(videoView);
                    layout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                        ViewGroup.LayoutParams.MatchParent);

                    // form's videoview layout
                    var vvlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                        ViewGroup.LayoutParams.MatchParent);
                    vvlp.AddRule(LayoutRules.AlignTop);
                    vvlp.AddRule(LayoutRules.AlignBottom);
                    vvlp.AddRule(LayoutRules.AlignLeft);
                    vvlp.AddRule(LayoutRules.AlignRight);
                    videoView.LayoutParameters = vvlp;

                    videoView.Prepared += OnVideoViewPrepared;

                    SetNativeControl(layout);
                }

                // Both calls run for every new element, so its settings replace those of any
                // earlier element.
                SetTransportControls();

                SetSource();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == EVVORIOVideoPlayer.ShowTransportControlsProperty.PropertyName)
            {
                SetTransportControls();
            }
            else if (e.PropertyName == EVVORIOVideoPlayer.SourceProperty.PropertyName)
            {
                SetSource();
            }
        }

        /// <summary>
        /// Removes the Prepared handler added when the layout was built, so the VideoView no longer
        /// holds this renderer's handler.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (Control != null && videoView != null)
            {
                videoView.Prepared -= OnVideoViewPrepared;
            }
            base.Dispose(disposing);
        }

        private void OnVideoViewPrepared(object sender, EventArgs e)
        {
            isPrepared = true;
        }

        private void SetTransportControls()
        {
            if (Element.ShowTransportControls)
            {
                // A new MediaController is made each time controls are switched on, and the player
                // and controller are linked in both directions.
                mediaController = new MediaController(Context);
                mediaController.SetMediaPlayer(videoView);
                videoView.SetMediaController(mediaController);
            }
            else
            {
                // Switching controls off unlinks both sides and drops the controller.
                videoView.SetMediaController(null);
                if (mediaController != null)
                {
                    mediaController.SetMediaPlayer(null);
                    mediaController = null;
                }
            }
        }

        private void SetSource()
        {
            isPrepared = false;
            bool hasSetSource = false;

            if (Element.Source is UriVideoSource uriVideoSource)
            {
                string uri = uriVideoSource.Uri;

                // A blank URI or path leaves the previously set video in place and prevents
                // autoplay.
                if (!string.IsNullOrWhiteSpace(uri))
                {
                    videoView.SetVideoURI(Uri.Parse(uri));
                    hasSetSource = true;
                }
            }
            else if (Element.Source is ResourceVideoSource resourceVideoSource)
            {
                string package = Context.PackageName;
                string path = resourceVideoSource.Path;

                if (!string.IsNullOrWhiteSpace(path))
                {
                    string filename = Path.GetFileNameWithoutExtension(path).ToLowerInvariant();
                    string uriPath = "android.resource://" + package + "/raw/" + filename;

                    videoView.SetVideoURI(Uri.Parse(uriPath));
                    hasSetSource = true;
                }
            }

            // Playback starts only when this call set a source and AutoPlay is on.
            if (hasSetSource && Element.AutoPlay)
            {
                videoView.Start();
            }
        }
    }
}
