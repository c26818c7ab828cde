// Stand-in for the Android platform (Mono.Android): Android.Print and .Print.Pdf; a print job runs its adapter into a file that the device program can show.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.OS;

namespace Android.Print
{
    public enum PrintContentType
    {
        Document = 0,
    }

    public sealed class PageRange : Java.Lang.Object
    {
        public static readonly PageRange AllPages = new PageRange(0, int.MaxValue);

        /// <summary>
        /// Takes any pair, while Android rejects a negative start or end, or a start past the end,
        /// with an IllegalArgumentException.
        /// </summary>
        public PageRange(int start, int end)
        {
            Start = start;
            End = end;
        }

        public int Start { get; }
        public int End { get; }
    }

    public sealed class PrintAttributes : Java.Lang.Object
    {
        readonly MediaSize mediaSize;

        internal PrintAttributes(MediaSize mediaSize) => this.mediaSize = mediaSize;

        public MediaSize GetMediaSize() => mediaSize;

        public sealed class MediaSize : Java.Lang.Object
        {
            public static readonly MediaSize NaLetter = new MediaSize(8500, 11000);

            MediaSize(int widthMils, int heightMils)
            {
                WidthMils = widthMils;
                HeightMils = heightMils;
            }

            public int WidthMils { get; }
            public int HeightMils { get; }
        }
    }

    public sealed class PrintDocumentInfo : Java.Lang.Object
    {
        PrintDocumentInfo() { }

        public string Name { get; private set; }
        public PrintContentType ContentType { get; private set; }
        public int PageCount { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly PrintDocumentInfo info = new PrintDocumentInfo();

            public Builder(string name) => info.Name = name;

            public Builder SetContentType(PrintContentType type)
            {
                info.ContentType = type;
                return this;
            }

            /// <summary>
            /// Any count is kept, while Android throws for a negative count other than
            /// PAGE_COUNT_UNKNOWN.
            /// </summary>
            public Builder SetPageCount(int pageCount)
            {
                info.PageCount = pageCount;
                return this;
            }

            public PrintDocumentInfo Build() => info;
        }
    }

    public abstract class PrintDocumentAdapter : Java.Lang.Object
    {
        public abstract void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras);

        public abstract void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback);

        public class LayoutResultCallback : Java.Lang.Object
        {
            internal PrintDocumentInfo Info { get; private set; }

            public virtual void OnLayoutFinished(PrintDocumentInfo info, bool changed) => Info = info;

            public virtual void OnLayoutCancelled() { }
        }

        public class WriteResultCallback : Java.Lang.Object
        {
            internal bool Written { get; private set; }

            public virtual void OnWriteFinished(PageRange[] pages) => Written = true;

            public virtual void OnWriteFailed(string error) { }
        }
    }

    /// <summary>What a web view prints: its text.</summary>
    sealed class TextPrintAdapter : PrintDocumentAdapter
    {
        readonly string name;
        readonly string text;

        public TextPrintAdapter(string name, string text)
        {
            this.name = name;
            this.text = text;
        }

        public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras) =>
            callback.OnLayoutFinished(new PrintDocumentInfo.Builder(name).SetContentType(PrintContentType.Document).Build(), true);

        public override void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback)
        {
            // Writes the plain text rather than the PDF Android's print system expects; the pages
            // and the cancellation signal are ignored.
            File.WriteAllText(destination.FileDescriptor.Path, text);
            callback.OnWriteFinished(new[] { PageRange.AllPages });
        }
    }

    /// <summary>A print job: its name and, once its adapter has written, the file it printed to.</summary>
    public sealed class PrintJob : Java.Lang.Object
    {
        internal PrintJob(string name) => Name = name;

        public string Name { get; }
        public string OutputPath { get; internal set; }
        /// <summary>
        /// Set once the adapter has written its file, while on Android a job completes only when it
        /// has printed.
        /// </summary>
        public bool IsCompleted => OutputPath != null;
    }

    /// <summary>Runs each job's adapter on the UI thread, as the print system would, on US Letter paper; the device program reads Jobs.</summary>
    public class PrintManager : Java.Lang.Object
    {
        readonly List<PrintJob> jobs = new List<PrintJob>();

        internal PrintManager() { }

        public IReadOnlyList<PrintJob> Jobs { get { lock (jobs) return jobs.ToArray(); } }

        public PrintJob Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            var job = new PrintJob(printJobName);
            lock (jobs)
                jobs.Add(job);
            // No print dialog is shown: layout and write run straight away on the UI thread, and a
            // layout or write that never reports finished leaves OutputPath null.
            Looper.MainLooper.Post(() =>
            {
                var attrs = attributes ?? new PrintAttributes(PrintAttributes.MediaSize.NaLetter);
                var signal = new CancellationSignal();
                var layout = new PrintDocumentAdapter.LayoutResultCallback();
                documentAdapter.OnLayout(null, attrs, signal, layout, null);
                if (layout.Info == null)
                    return;
                var path = Path.Combine(Directory.CreateDirectory(Path.Combine(Context.DataDirectory, "print")).FullName, Guid.NewGuid().ToString("N"));
                var write = new PrintDocumentAdapter.WriteResultCallback();
                documentAdapter.OnWrite(new[] { PageRange.AllPages }, new ParcelFileDescriptor(new Java.IO.FileDescriptor(path)), signal, write);
                if (write.Written)
                    job.OutputPath = path;
            });
            return job;
        }
    }
}

namespace Android.Print.Pdf
{
    public class PrintedPdfDocument : Java.Lang.Object
    {
        public PrintedPdfDocument(Context context, PrintAttributes attributes) => Attributes = attributes;

        public PrintAttributes Attributes { get; }

        public void Close() { }
    }
}
