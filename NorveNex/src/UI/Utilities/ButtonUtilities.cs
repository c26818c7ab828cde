/*
 * Throttles taps and draws chevron arrows on a Skia canvas. ClickActionWithDelay disables either
 * the given element or the top themed page, sets a shared static flag and runs the action. It then
 * uses TimerWithAction to re-enable the target and clear the flag once the delay has passed, and
 * any call made while the flag is set does nothing. OnCanvasViewPaintSurfaceArrows is a paint
 * handler that clears the surface and strokes two offset chevrons scaled to its size.
 */
using System;
using Xamarin.Forms;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using System.Linq;
using NorveNex.UI.ReusableControls;

namespace NorveNex.UI.Utilities {
    public class ButtonUtilities {

        // Makes sure that multiple click events aren't being handled at the same time
        private static bool clickInProgress;

        /// <summary>
        /// Adds a delay to clicks, used for buttons to prevent multiple instances from being instantiated
        /// </summary>
        /// <param name="milliseconds">Time before the element is enabled again</param>
        /// <param name="action">Action that is invoked before the delay starts</param>
        public static void ClickActionWithDelay(VisualElement element = null, int milliseconds = 425, Action action = null, bool backButton = false)
        {
            // The flag is static, so one pending click anywhere in the app blocks every later
            // call, back-button calls included, until its timer fires.
            if (!clickInProgress)
            {
                // With backButton false, a null or already-disabled element leaves everything
                // unchanged and the flag clear.
                if (!backButton && element != null && element.IsEnabled)
                {
                    // Disabling and setting the flag before the action runs means a tap that
                    // arrives during the action is ignored.
                    element.IsEnabled = false;
                    clickInProgress = true;
                    action?.Invoke();
                    // The action runs synchronously, so the delay counts from its return: with the
                    // default 425 ms and a 100 ms action, the element comes back about 525 ms
                    // after the tap.
                    TimerWithAction(milliseconds, () =>
                    {
                        element.IsEnabled = true;
                        clickInProgress = false;
                    });
                }
                else if (backButton)
                {
                    // The top modal page is tried first; if it is missing or not an
                    // EVVORIOThemedContentPage, the `as` yields null and the top of the navigation
                    // stack is used instead.
                    var currentPage = Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() as EVVORIOThemedContentPage ?? Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() as EVVORIOThemedContentPage;
                    if (currentPage != null && currentPage.IsEnabled)
                    {
                        currentPage.IsEnabled = false;
                        clickInProgress = true;
                        // A null CustomBackButtonAction still leaves the page disabled for the
                        // full delay.
                        currentPage.CustomBackButtonAction?.Invoke();
                        TimerWithAction(milliseconds, () =>
                        {
                            currentPage.IsEnabled = true;
                            clickInProgress = false;
                        }); 
                        
                    }
                    
                }
            }
        }

        private static void TimerWithAction(int milliseconds, Action action)
        {
            // Returning false makes the timer fire only once.
            Device.StartTimer(TimeSpan.FromMilliseconds(milliseconds), () => {
                action?.Invoke();
                return false;
            });
        }
        
        /// <summary>
        /// Draws arrows inside of a SKCanvasView
        /// </summary>
        public static void OnCanvasViewPaintSurfaceArrows(SKPaintSurfaceEventArgs args, bool reverseArrows, bool showsArrows, SKColor color, SKCanvasView view)
        {
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;
            // This is the pixel gap between the two chevrons, not the stroke width.
            float thickness = 15f;
            canvas.Clear();

            if (showsArrows)
            {
                if (reverseArrows)
                {
                    // Alignment is only changed here and is not set back when reverseArrows is
                    // false.
                    view.HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false);
                }

                var pageWidth = Application.Current.MainPage.Width;
                // The stroke width follows the page width, so a 360-wide page gives 360 / 80 =
                // 4.5, rounded up to 5.
                var thicknessFormula = (int)Math.Ceiling(pageWidth / 80);
                SKPaint linePaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = color,
                    StrokeWidth = thicknessFormula,
                };
                
                SKPath path1 = new SKPath();
                SKPath path2 = new SKPath();
                
                if (reverseArrows)
                {
                    // The reversed chevron points left: on a 200 by 100 surface it runs (150,25)
                    // to (120,50) to (150,75).
                    path1.MoveTo(info.Width * 0.75f, info.Height * 0.25f);
                    path1.LineTo(info.Width * 0.6f, info.Height * 0.50f);
                    path1.LineTo(info.Width * 0.75f, info.Height * 0.75f);
                    
                    canvas.DrawPath(path1, linePaint);
                    
                    // The second chevron is the same shape moved 15 pixels further left.
                    path2.MoveTo(info.Width * 0.75f - thickness, info.Height * 0.25f);
                    path2.LineTo(info.Width * 0.6f - thickness, info.Height * 0.50f);
                    path2.LineTo(info.Width * 0.75f - thickness, info.Height * 0.75f);
                }
                else
                {
                    // The forward chevron mirrors it, with its tip at 0.4 of the width, pointing
                    // right.
                    path1.MoveTo(info.Width * 0.25f, info.Height * 0.25f);
                    path1.LineTo(info.Width * 0.4f, info.Height * 0.50f);
                    path1.LineTo(info.Width * 0.25f, info.Height * 0.75f);
                    
                    canvas.DrawPath(path1, linePaint);

                    path2.MoveTo(info.Width * 0.25f + thickness, info.Height * 0.25f);
                    path2.LineTo(info.Width * 0.4f + thickness, info.Height * 0.50f);
                    path2.LineTo(info.Width * 0.25f + thickness, info.Height * 0.75f);
                }

                canvas.DrawPath(path2, linePaint);

                path1.Dispose();
                path2.Dispose();
                linePaint.Dispose();
            }
        }
    }
}
