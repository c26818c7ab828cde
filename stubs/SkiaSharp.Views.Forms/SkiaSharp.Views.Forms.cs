// Stand-in for SkiaSharp.Views.Forms: a canvas view that paints through SkiaSharp when asked to, and the colour conversion.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    /// <summary>
    /// No renderer draws on this device, so InvalidateSurface paints at once: PaintSurface gets a surface of
    /// the view's size. Nothing is painted while the view has no size or when SkiaSharp's native library is missing.
    /// </summary>
    public class SKCanvasView : View
    {
        static readonly Lazy<bool> NativeLibraryLoads = new Lazy<bool>(() =>
        {
            try
            {
                using (var surface = SKSurface.Create(new SKImageInfo(1, 1)))
                    return surface != null;
            }
            catch (Exception)
            {
                return false;
            }
        });

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public void InvalidateSurface()
        {
            var info = new SKImageInfo((int)Math.Ceiling(Width), (int)Math.Ceiling(Height));
            if (PaintSurface == null || info.Width <= 0 || info.Height <= 0 || !NativeLibraryLoads.Value)
                return;
            using (var surface = SKSurface.Create(info))
            {
                if (surface != null)
                    PaintSurface(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            byte Channel(double value) => (byte)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
            return new SKColor(Channel(color.R), Channel(color.G), Channel(color.B), Channel(color.A));
        }
    }
}
