/*
 * Routes a print request by file name, using the main activity's PrintManager. Names containing
 * ".pdf" are decrypted to a temporary copy, which is printed through a PrintAdapter together with
 * a native view rendered from the given Forms view. Names containing ".txt" are decrypted, decoded
 * as UTF-8 and printed through an off-screen WebView. Any other name shows an error alert.
 * Failures in either print path show an alert that includes the exception message.
 */
namespace NorveNex.Droid
{
    using System;
    using System.Threading.Tasks;
    using NorveNex.Models.Security;
    using Android.App;
    using Android.OS;
    using Android.Print;
    using Android.Print.Pdf;
    using Android.Webkit;
    using Serilog;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using UI.Utilities;

    /// <summary>
    /// Print service for Android.
    /// </summary>
    public class PrintService : DependencyServices.IPrintService
    {
        /// <summary>
        /// Begins to print a file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        public async void Print(string fileName, View view)
        {
            var printManager = (PrintManager)MainActivity.Instance.GetSystemService(Android.Content.Context.PrintService);
            // Contains is used on the lowercased name, so ".pdf" anywhere in the name selects this
            // path, and it is checked before ".txt".
            if (fileName.ToLower().Contains(".pdf"))
            {
                printPDF(fileName, printManager, view);
            }
            else if (fileName.ToLower().Contains(".txt"))
            {
                printTxtFile(fileName, printManager);
            }
            else
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.PrintPreviewUnsupportedError, AppResources.Dismiss);
            }
        }

        public async void printTxtFile(string fileName, PrintManager printManager)
        {
            try
            {
                var bytes = FileHandler.LoadAbsolutePathAndDecrypt(fileName);
                var decodedString = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                Android.Webkit.WebView webView = new Android.Webkit.WebView(MainActivity.Instance);

                // The text is shown as plain text, and the WebView's adapter then supplies the
                // pages for a job named by the default resource string.
                webView.LoadData(decodedString, "text/plain", "UTF-8");
                var pda = webView.CreatePrintDocumentAdapter(AppResources.PrinterTextFileDefaultName);
                printManager.Print(AppResources.PrinterTextFileDefaultName, pda, null);

            }
            catch (Exception e)
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.PrintPreviewTextFile_Error + "\n " + e.Message, AppResources.Dismiss);
            }
        }

        public async void printPDF(string fileName, PrintManager printManager, View view)
        {

            try
            {
                AttachmentUtilities.DecryptAndStore(fileName, "_decryptedPrint", out var decryptedFilePath);
                var context = Android.App.Application.Context.ApplicationContext;
                // Only the size is set, so the rectangle's origin stays at (0,0);
                // ConvertFormsToNative casts these sizes to int for the native layout.
                var viewSize = new Rectangle()
                {
                    Height = view.Height,
                    Width = view.Width,
                };

                var viewer = EVVORIOFormsViewToNativeDroid.ConvertFormsToNative(view, viewSize, context);
                var pda = new PrintAdapter(decryptedFilePath, viewer);
                printManager?.Print(fileName, pda, null);
                // The task runs in the background and is not awaited, so printPDF returns right
                // after the print job is started.
                _ = Task.Run(async () =>
                {
                    // 60000 ms is one minute; the delay does not depend on the print job's
                    // progress.
                    await Task.Delay(60000);
                    FileHandler.DeleteAbsolutePath(decryptedFilePath);
                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.PrintPreviewPDF_Error + "\n " + e.Message, AppResources.Dismiss);
            }
        }
    }
}
