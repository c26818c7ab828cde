/*
 * Paints an EVVORIOGradientFrame with a vertical gradient behind its content, using the start and
 * end colors copied from the element when it is first attached.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using NorveNex.Droid.Renderers;
using NorveNex.UI.ReusableControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(EVVORIOGradientFrame), typeof(EVVORIOGradientFrameRenderer))]
namespace NorveNex.Droid.Renderers
{
    public class EVVORIOGradientFrameRenderer : FrameRenderer
    {
        Xamarin.Forms.Color startColor;
        Xamarin.Forms.Color endColor;

        public EVVORIOGradientFrameRenderer(Context context) : base(context)
        {
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            // The gradient runs from startColor at the top (y 0) to endColor at the bottom (y
            // Height). It is painted before base.DispatchDraw so the frame's children draw over
            // it, and the clip keeps it inside the view.
            LinearGradient gradient = new LinearGradient(0, 0, 0,
                                                         Height,
                                                         startColor.ToAndroid(),
                                                         endColor.ToAndroid(),
                                                         Shader.TileMode.Mirror);
            Paint paint = new Paint
            {
                Dither = true,
            };
            paint.SetShader(gradient);
            canvas.ClipRect(0f, 0f, Width, Height);
            canvas.DrawPaint(paint);
            base.DispatchDraw(canvas);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            // Colors are read only on a first attach; when an old element exists the method
            // returns and keeps the colors already stored.
            if (e.OldElement != null || this.Element == null)
                return;

            try
            {
                var stack = e.NewElement as EVVORIOGradientFrame;

                startColor = stack.StartColor;
                endColor = stack.EndColor;
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
