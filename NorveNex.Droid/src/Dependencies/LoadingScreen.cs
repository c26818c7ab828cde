/*
 * Shows a modal Android progress dialog on the main activity, with a tinted spinner beside a
 * message, and dismisses it. Both show methods first call HideLoadingScreen and then store the new
 * dialog in one shared field, so only the latest dialog is tracked. PerformCancellableTask adds a
 * cancel button tied to the CancellationTokenSource property and races the caller's work against
 * cancellation. Hiding the dialog also drops that source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using NorveNex.DependencyServices;
using NorveNex.UI.UIStandards;
using Xamarin.Forms.Platform.Android;

namespace NorveNex.Droid.Dependencies
{
    public class LoadingScreen : ILoadingScreen
    {
        private Android.App.AlertDialog dialog;

        public async Task ShowLoadingScreen(string message, string cancelText = null, Action cancelAction = null)
        {
            // Dismisses the old dialog before the field is overwritten; otherwise it would stay on
            // screen with nothing left to dismiss it.
            await HideLoadingScreen();
            
            cancelText = cancelText == null ? "CANCEL" : cancelText;
            LinearLayout layout = new LinearLayout(MainActivity.Instance);
            layout.Orientation = Orientation.Horizontal;
            layout.SetPadding(30, 30, 30, 30);
            layout.SetGravity(GravityFlags.Left);
            LinearLayout.LayoutParams loadingBarLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            loadingBarLayoutParams.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
            // This one LayoutParams instance is shared by the layout, the spinner and the text, so
            // the later Gravity change for the text also lands on it.
            layout.LayoutParameters = loadingBarLayoutParams;
            ProgressBar spinner = new ProgressBar(MainActivity.Instance);
            spinner.Indeterminate = true;
            spinner.SetPadding(0, 0, 30, 0);
            spinner.LayoutParameters = loadingBarLayoutParams;
            // The ?. skips the tint when the progress bar has no indeterminate drawable.
            if (PorterDuff.Mode.SrcIn != null) spinner.IndeterminateDrawable?.SetColorFilter(new PorterDuffColorFilter(ColorConstants.NavigationBarPrimaryColor.ToAndroid(), PorterDuff.Mode.SrcIn));
            TextView text = new TextView(MainActivity.Instance);
            text.Text = message;
            text.TextSize = 16;
            loadingBarLayoutParams.Gravity = GravityFlags.Center;
            text.LayoutParameters = loadingBarLayoutParams;

            layout.AddView(spinner);
            layout.AddView(text);

            AlertDialog.Builder builder = new AlertDialog.Builder(MainActivity.Instance).SetView(layout);

            if (cancelAction != null) builder?.SetNegativeButton(cancelText, (s, e) => cancelAction());

            dialog = builder?.Create();
            
            // SetCancelable is not called here, so the back key keeps the platform default for
            // this dialog.
            dialog?.SetCanceledOnTouchOutside(false);
            dialog?.RequestWindowFeature(1);
            dialog?.Show();

            // Dialog buttons exist only after Show. Without a cancelAction no button was added,
            // and ?. skips the color.
            dialog?.GetButton((int)DialogButtonType.Negative)
                   ?.SetTextColor(ColorConstants.NavigationBarPrimaryColor.ToAndroid());
        }

        public Task HideLoadingScreen()
        {
            // Dismisses only while the dialog view is still attached and its activity is neither
            // destroyed nor finishing.
            if (dialog?.Window?.DecorView?.IsAttachedToWindow == true && dialog?.Context?.GetActivity()?.IsDestroyed == false && 
                dialog?.Context?.GetActivity()?.IsFinishing == false)
                dialog?.Dismiss();

            // The source is dropped without calling Cancel, so running work keeps going and the
            // cancel button's handler then finds null.
            CancellationTokenSource = null;
            
            return Task.CompletedTask;
        }

        public CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>
        /// Returns whichever task finishes first: the work task, or a cancelled task when the token
        /// fires. Tapping Cancel before the work ends yields a result with IsCanceled true, and an
        /// exception from the work stays inside the returned task instead of being thrown here.
        /// </summary>
        public async Task<Task> PerformCancellableTask(string message, Func<CancellationToken, Task> work, Action cancelled = null)
        {
            await HideLoadingScreen();
            
            CancellationTokenSource = new CancellationTokenSource();
            
            var token = CancellationTokenSource.Token;
            var completionSource = new TaskCompletionSource<bool>();
            // Runs when Cancel is called: it notifies the caller, cancels completionSource so that
            // WhenAny returns, and clears the property.
            token.Register(() =>
            {
                cancelled?.Invoke();
                completionSource.TrySetCanceled();
                CancellationTokenSource = null;
            });
            LinearLayout layout = new LinearLayout(MainActivity.Instance);
            layout.Orientation = Orientation.Horizontal;
            layout.SetPadding(30, 30, 30, 30);
            layout.SetGravity(GravityFlags.Left);
            LinearLayout.LayoutParams loadingBarLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            loadingBarLayoutParams.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
            layout.LayoutParameters = loadingBarLayoutParams;
            ProgressBar spinner = new ProgressBar(MainActivity.Instance);
            spinner.Indeterminate = true;
            spinner.SetPadding(0, 0, 30, 0);
            spinner.LayoutParameters = loadingBarLayoutParams;
            if (PorterDuff.Mode.SrcIn != null) spinner.IndeterminateDrawable?.SetColorFilter(new PorterDuffColorFilter(ColorConstants.NavigationBarPrimaryColor.ToAndroid(), PorterDuff.Mode.SrcIn));
            TextView text = new TextView(MainActivity.Instance);
            text.Text = message;
            text.TextSize = 16;
            loadingBarLayoutParams.Gravity = GravityFlags.Center;
            text.LayoutParameters = loadingBarLayoutParams;

            layout.AddView(spinner);
            layout.AddView(text);

            AlertDialog.Builder builder = new AlertDialog.Builder(MainActivity.Instance).SetView(layout);
            
            // Reads the property rather than a captured source, so once HideLoadingScreen has
            // cleared it the button does nothing.
            builder?.SetNegativeButton(AppResources.CancelFullCapital, (s, e) => {CancellationTokenSource?.Cancel();});
            
            dialog = builder?.Create();

            dialog?.SetCanceledOnTouchOutside(false);
            // The back key and outside touches cannot close this dialog, so the button is the only
            // way to cancel from the UI.
            dialog?.SetCancelable(false);
            dialog?.RequestWindowFeature(1);
            dialog?.Show();

            dialog?.GetButton((int)DialogButtonType.Negative)
                   ?.SetTextColor(ColorConstants.NavigationBarPrimaryColor.ToAndroid());
            
            // The work gets the same token, so it can stop itself when Cancel is pressed.
            var result = await Task.WhenAny(work(token), completionSource.Task);
            
            return result;
        }
    }
}
