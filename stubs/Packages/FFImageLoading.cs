// Stand-in for FFImageLoading (Xamarin.FFImageLoading.Forms and .Transformations): the members this app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace FFImageLoading
{
    /// <summary>What a loaded image turned out to be.</summary>
    public class ImageInformation
    {
        internal ImageInformation(int originalWidth, int originalHeight)
        {
            OriginalWidth = originalWidth;
            OriginalHeight = originalHeight;
        }

        public int OriginalWidth { get; }
        public int OriginalHeight { get; }
    }

    /// <summary>A change made to an image before it is shown.</summary>
    public interface ITransformation
    {
    }
}

namespace FFImageLoading.Transformations
{
    /// <summary>Crops the image to a circle, optionally with a border of the given width and colour.</summary>
    public class CircleTransformation : ITransformation
    {
        public CircleTransformation()
        {
        }

        /// <summary>
        /// Only holds these settings: nothing here crops the image or draws the border, which
        /// FFImageLoading's transformation does.
        /// </summary>
        public CircleTransformation(double borderSize, string borderHexColor)
        {
            BorderSize = borderSize;
            BorderHexColor = borderHexColor;
        }

        public double BorderSize { get; }
        public string BorderHexColor { get; }
        public double CropWidthRatio { get; set; } = 1;
        public double CropHeightRatio { get; set; } = 1;
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImageSuccessEventArgs : EventArgs
    {
        internal CachedImageSuccessEventArgs(ImageInformation imageInformation)
        {
            ImageInformation = imageInformation;
        }

        public ImageInformation ImageInformation { get; }
    }

    /// <summary>
    /// An Image that loads its Source itself: each new Source is read and decoded (retried RetryCount
    /// times, RetryDelay ms apart), then Success reports its size or Error reports that it could not be loaded.
    /// </summary>
    public class CachedImage : Image
    {
        static readonly HttpClient Http = new HttpClient();

        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }
        public ImageSource LoadingPlaceholder { get => (ImageSource)GetValue(LoadingPlaceholderProperty); set => SetValue(LoadingPlaceholderProperty, value); }
        public ImageSource ErrorPlaceholder { get; set; }
        public bool BitmapOptimizations { get; set; }
        public bool TransformPlaceholders { get; set; }
        public bool DisposeOnBackground { get; set; }
        public TimeSpan? CacheDuration { get; set; }
        public int RetryCount { get; set; }
        public int RetryDelay { get; set; }
        public List<ITransformation> Transformations { get; } = new List<ITransformation>();

        public event EventHandler<CachedImageSuccessEventArgs> Success;
        public event EventHandler Error;

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // A source is read only when Success or Error has a handler, and then only for its
            // size; unlike FFImageLoading, nothing is cached, downsampled, transformed or replaced
            // by a placeholder.
            if (propertyName == SourceProperty.PropertyName && Source != null && (Success != null || Error != null))
                _ = LoadAsync(Source);
        }

        async Task LoadAsync(ImageSource source)
        {
            ImageInformation information = null;
            for (int attempt = 0; information == null; attempt++)
            {
                try
                {
                    using (var stream = await OpenAsync(source))
                    using (var codec = SKCodec.Create(stream))
                    {
                        if (codec == null)
                            throw new InvalidDataException("The source is not an image.");
                        information = new ImageInformation(codec.Info.Width, codec.Info.Height);
                    }
                }
                catch (Exception) when (attempt < RetryCount)
                {
                    await Task.Delay(RetryDelay);
                }
                catch (Exception)
                {
                    break;
                }
            }

            if (source != Source)
                return;
            if (information != null)
                Success?.Invoke(this, new CachedImageSuccessEventArgs(information));
            else
                Error?.Invoke(this, EventArgs.Empty);
        }

        static async Task<Stream> OpenAsync(ImageSource source)
        {
            switch (source)
            {
                case StreamImageSource streamSource:
                    return await streamSource.Stream(CancellationToken.None);
                case FileImageSource fileSource:
                    return File.OpenRead(fileSource.File);
                case UriImageSource uriSource:
                    return new MemoryStream(await Http.GetByteArrayAsync(uriSource.Uri));
                default:
                    throw new NotSupportedException(source.GetType().Name);
            }
        }
    }

    /// <summary>Reads an image source from text: an absolute web address, else a file name.</summary>
    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value == null)
                return null;
            return Uri.TryCreate(value, UriKind.Absolute, out var uri) && !uri.IsFile ? ImageSource.FromUri(uri) : ImageSource.FromFile(value);
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    /// <summary>The platform renderer's start-up; no renderer draws on this device, so there is nothing to register.</summary>
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer = null)
        {
        }
    }
}
