/*
 * Passes an existing file on disk to Android's print framework unchanged. The print system calls
 * OnLayout when the print attributes are chosen or changed; it makes a fresh PrintedPdfDocument
 * for them and reports a document of unknown page count. The system then calls OnWrite, which
 * copies the file at the stored path byte for byte into the destination it provides. The passed
 * view is used only for its context. Errors in the copy are reported to the framework and shown to
 * the user as an alert.
 */
namespace NorveNex.Droid
{
    using System;
    using System.IO;

    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Print;
    using Android.Print.Pdf;
    using Android.Views;
    using Android.Webkit;

    using Serilog;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Java.IO;

    /// <summary>
    /// Print adapter.
    /// </summary>
    public class PrintAdapter : PrintDocumentAdapter
	{
        /// <summary>
        /// The view.
        /// </summary>
        Android.Views.View view;

        /// <summary>
        /// The context.
        /// </summary>
        Context context;

        /// <summary>
        /// The document.
        /// </summary>
        PrintedPdfDocument document;

        /// <summary>
        /// The str.
        /// </summary>
        string str;

        /// <summary>
        /// The height of the page.
        /// </summary>
        int pageHeight;

        /// <summary>
        /// The width of the page.
        /// </summary>
        int pageWidth;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:NorveNex.Droid.PrintAdapter"/> class.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="PassedView">Passed view.</param>
        public PrintAdapter(string path, Android.Views.View PassedView)
        {
            view = PassedView;
            context = view.Context;
            str = path;
        }

        /// <summary>
        /// Raises the layout event.
        /// </summary>
        /// <param name="oldAttributes">Old attributes.</param>
        /// <param name="newAttributes">New attributes.</param>
        /// <param name="cancellationSignal">Cancellation signal.</param>
        /// <param name="callback">Callback.</param>
        /// <param name="extras">Extras.</param>
        public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, PrintDocumentAdapter.LayoutResultCallback callback, Bundle extras)
        {
            // Each layout pass closes the previous pass's document before making one for the new
            // attributes.
            document?.Close();
            document = new PrintedPdfDocument(context, newAttributes);
            // Media sizes are in thousandths of an inch and PDF pages in points, 72 to the inch: a
            // height of 11000 mils gives 11 * 72 = 792.
            pageHeight = newAttributes.GetMediaSize().HeightMils / 1000 * 72;
            pageWidth = newAttributes.GetMediaSize().WidthMils / 1000 * 72;

            if (cancellationSignal.IsCanceled)
            {
                // A cancelled pass reports only the cancellation, though the new document has
                // already been made.
                callback.OnLayoutCancelled();
            }
            else
            {
                var build = new PrintDocumentInfo.Builder(AppResources.PrinterPDFDefaultName)
                              .SetContentType(PrintContentType.Document)
                              .SetPageCount(-1);
                var info = build.Build();
                callback.OnLayoutFinished(info, true);
            }
        }

        /// <summary>
        /// Raises the write event.
        /// </summary>
        /// <param name="pages">Pages.</param>
        /// <param name="destination">Destination.</param>
        /// <param name="cancellationSignal">Cancellation signal.</param>
        /// <param name="callback">Callback.</param>
        public override void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, PrintDocumentAdapter.WriteResultCallback callback)
        {
            InputStream input = null;
            OutputStream output = null;
            try
            {
                input = new FileInputStream(str);
                output = new FileOutputStream(destination.FileDescriptor);

                // Copies in 1024-byte blocks until Read returns 0 or less at end of file; the
                // requested page ranges are not looked at, and all pages are reported written.
                byte[] buf = new byte[1024];
                int bytesRead;

                while ((bytesRead = input.Read(buf)) > 0)
                {
                    output.Write(buf, 0, bytesRead);
                }

                callback.OnWriteFinished(new[] { PageRange.AllPages });
            }
            catch (Java.IO.FileNotFoundException f)
            {
                // A missing file at the stored path ends up here; the framework is told the write
                // failed before the alert is shown.
                Log.Debug(f, "PrintAdapter.cs file not found.");
                callback.OnWriteFailed(f.Message);
                App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.FileNotFound, AppResources.StandardButtons_Ok);
            }
            catch (System.Exception e)
            {
                Log.Debug(e, "PrintAdapter.cs unexpected error.");
                callback.OnWriteFailed(e.Message);
                App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.UnexpectedError, AppResources.StandardButtons_Ok);
            }
            finally
            {
                // Closing runs after success and failure alike; either stream is still null if
                // opening failed, and a failure while closing gets its own alert.
                try
                {
                    input?.Close();
                    output?.Close();
                }
                catch (System.Exception ex)
                {
                    Log.Debug(ex, "PrintAdapter.cs failed to load file.");
                    App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.CouldNotLoadFile, AppResources.StandardButtons_Ok);
                }
            }
        }
	}
}
