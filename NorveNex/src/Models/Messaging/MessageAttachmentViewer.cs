/*
 * Shows one decrypted message attachment on a page and lets the user zoom, pan, share or print it.
 * OnAppearing drives the flow: FileSetup picks a view by file extension (PDF in a web view, text
 * in a scrolling label, images in a cached image with gestures). When the encrypted file is
 * missing or unreadable, it fetches the attachment, caches it and runs FileSetup and GetFile
 * again, and GetFile adds the toolbar items. AttachmentLoaded and ToolBarItemsSet make both calls
 * return early once they have succeeded, so repeated appearances neither rebuild content nor
 * duplicate buttons. Zoom changes the content's scale and translation on iOS, but the page's own
 * scale and anchor on Android.
 */
using NorveNex.DependencyServices;
using NorveNex.Models;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Utility;
using NorveNex.Models.Security;
using NorveNex.UI;
using NorveNex.UI.Messaging;
using NorveNex.UI.ReusableControls;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using FFImageLoading.Forms;
using Image = FFImageLoading.Forms.CachedImage;

namespace NorveNex.Models.Messaging
{
    public class MessageAttachmentViewer : EVVORIOThemedContentPage
    {
        /// <summary>
        /// StartScale is the content scale when a gesture begins, CurrentScale is the accumulated
        /// target scale, and LastScale is the previous raw pinch value on Android.
        /// </summary>
        double StartScale, CurrentScale, LastScale;
        double StartX, StartY;
        /// <summary>
        /// Translation committed by EndGesture after the last iOS gesture; the next pinch, tap or
        /// pan is computed relative to it.
        /// </summary>
        double XOffset, YOffset;
        string FilePath;
        string AttachmentID;

        /// <summary>
        /// Set only after content is shown, so a failed or still-fetching attempt is tried again on
        /// the next call.
        /// </summary>
        bool AttachmentLoaded = false;
        bool ToolBarItemsSet = false;

        public double MinScale { get; set; } = 1;
        public double MaxScale { get; set; } = 4;

        public MessageAttachmentViewer(string path, string attachmentID)
        {
            AttachmentID = attachmentID;
            FilePath = path;
            // The tracking record is sent only when the ID parses as a GUID; any other ID is still
            // displayed, just not tracked.
            if (Guid.TryParse(attachmentID, out Guid attID))
                UpdateAttachmentTrackingHistoryRequest.UpdateAttachmentTrackingHistory(new UpdateAttachmentTrackingItem { ActionCompletedOn = DateTime.UtcNow, ActionType = AttachmentActionType.Opened, AttachmentID = Guid.Parse(attachmentID), ActivityTypeText = "Opened Attachment"});
        }

        /// <summary>
        /// Recognizers attach to the current Content, so this must run after Content is assigned;
        /// FileSetup calls it once, and only for images.
        /// </summary>
        public void MakeGestures()
        {
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 2
            };
            tapGestureRecognizer.Tapped += OnTapped;
            Content.GestureRecognizers.Add(tapGestureRecognizer);

            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            Content.GestureRecognizers.Add(pinchGesture);

            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            Content.GestureRecognizers.Add(panGesture);
        }
        
        /// <summary>
        /// Double tap toggles between MinScale and MaxScale. On iOS the zoom-in keeps the page
        /// centre fixed: with content filling a 400-wide page at scale 1, offset 0 and MaxScale 4,
        /// CurrentScale becomes 1 + 3 × 1 = 4 and offsetX is 0.5. The new X offset is then −0.5 ×
        /// 400 × 3 = −600, inside the clamp range [−1200, 0]; the point at 200 scales to 800 and is
        /// moved back to 200.
        /// </summary>
        async void OnTapped(object sender, EventArgs e)
        {
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.iOS:
                    if (Content.Scale > MinScale)
                    {
                        // Only the translation is awaited; both animations last 250 ms, and the
                        // fields are written afterwards.
                        Content.ScaleTo(MinScale, 250, Easing.CubicInOut);
                        await Content.TranslateTo(0, 0, 250, Easing.CubicInOut);
                        CurrentScale = MinScale;

                        Content.TranslationX = XOffset = 0;
                        Content.TranslationY = YOffset = 0;
                    }
                    else
                    {
                        // StartScaling moves the anchor to the top-left corner, which the offset
                        // maths below assumes.
                        StartScaling();
                        CurrentScale += (MaxScale - 1) * StartScale;
                        CurrentScale = Math.Max(MinScale, CurrentScale);
                        CurrentScale = Math.Min(MaxScale, CurrentScale);

                        double startX = (Content.X + XOffset) / Width;
                        double startScale = Width / (Content.Width * StartScale);
                        double offsetX = (0.5 - startX) * startScale;

                        double startY = (Content.Y + YOffset) / Height;
                        double startScaleHeight = Height / (Content.Height * StartScale);
                        double offsetScaleY = (0.5 - startY) * startScaleHeight;

                        double newOffsetX = XOffset - offsetX * Content.Width * (CurrentScale - StartScale);
                        double newOffsetY = YOffset - offsetScaleY * Content.Height * (CurrentScale - StartScale);
                        // Clamping keeps the left and top edges at or beyond the page edge and the
                        // right and bottom edges at or past the far edge, so no blank area shows
                        // around the zoomed content.
                        double calculatedX = ((newOffsetX).Clamp(-Content.Width * (CurrentScale - 1), 0));
                        double calculatedY = ((newOffsetY).Clamp(-Content.Height * (CurrentScale - 1), 0));

                        Content.ScaleTo(MaxScale, 250, Easing.CubicInOut);
                        await Content.TranslateTo(calculatedX, calculatedY, 250, Easing.CubicInOut);

                        Content.TranslationX = calculatedX;
                        Content.TranslationY = calculatedY;
                        Content.Scale = CurrentScale;
                      
                        // Commits the offsets so the next pan starts from this zoomed position.
                        EndGesture();
                    }
                    break;
                    
                case Xamarin.Forms.Device.Android:
                    // On Android the page itself is scaled around its centre rather than the
                    // content.
                    if (this.Scale > MinScale)
                    {
                        this.ScaleTo(MinScale, 250, Easing.CubicInOut);
                        await this.TranslateTo(0, 0, 250, Easing.CubicInOut);
                    }
                    else
                    {
                        this.AnchorY = this.AnchorX = 0.5;
                        await this.ScaleTo(MaxScale, 250, Easing.CubicInOut);
                    }
                    break;
            }
        }

        /// <summary>
        /// iOS pinches go through StartScaling, ExecuteScaling and EndGesture in that order; on
        /// Android the page is scaled around the pinch origin.
        /// </summary>
        async void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.iOS:
                    switch (e.Status)
                    {
                        case GestureStatus.Started:
                            StartScaling();
                            break;
                        case GestureStatus.Running:
                            ExecuteScaling(e.Scale, e.ScaleOrigin.X, e.ScaleOrigin.Y);
                            break;
                        case GestureStatus.Completed:
                            EndGesture();
                            break;
                    }
                    break;
                    
                case Xamarin.Forms.Device.Android:
                    switch (e.Status)
                    {
                        case GestureStatus.Started:
                             // Store the CurrentPinchScale
                             LastScale = e.Scale;
                             StartScale = Content.Scale;
                             // The page anchor moves to the pinch origin so the page grows around
                             // the fingers.
                             AnchorX = e.ScaleOrigin.X;
                             AnchorY = e.ScaleOrigin.Y;
                             break;
                        case GestureStatus.Running:
                            // Skips negative values and jumps of more than 30% of the previous
                            // value (LastScale × 1.3 − LastScale): with LastScale 1.0, an update
                            // of 1.4 differs by 0.4 and is dropped.
                            if (e.Scale < 0 || (Math.Abs(LastScale - e.Scale) > (LastScale * 1.3 - LastScale)))
                            {
                                return;
                            }

                            LastScale = e.Scale;
                            // Calculate the scale factor to be applied 
                            double currentScale = Scale + ((e.Scale - 1) * StartScale);
                            currentScale = Clamp(currentScale, MinScale, MaxScale);

                            Scale = currentScale;

                            break;
                        case GestureStatus.Completed:
                            // Snaps the scale back into range if the pinch ended outside it.
                            if (Scale > MaxScale)
                            {
                                await this.ScaleTo(MaxScale, 250, easing: Easing.SinInOut);
                            }
                            else if (Scale < MinScale)
                            {
                                await this.ScaleTo(MinScale, 250, easing: Easing.SinInOut);
                            }
                            break;
                    }
                    break;                 

            }          
        }

        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.iOS:
                    switch (e.StatusType)
                    {
                        case GestureStatus.Running:
                            // Translate and ensure we do not pan beyond the wrapped user interface element bounds.
                            double scaleX = (Content.Scale * Content.Width) - Content.Width;
                            double calculatedTranslationX = XOffset + (e.TotalX - StartX);
                            double maxTranslationX = Math.Max(- scaleX, calculatedTranslationX);

                            Content.TranslationX = Math.Min(0, maxTranslationX);

                            double scaleY = (Content.Scale * Content.Height) - Content.Height;
                            double calculatedTranslationY = YOffset + (e.TotalY - StartY);
                            double maxTranslationY = Math.Max(- scaleY, calculatedTranslationY);

                            Content.TranslationY = Math.Min(0, maxTranslationY);
                            break;
                        case GestureStatus.Completed:
                            // Store the translation applied during the pan
                            EndGesture();
                            break;
                    }
                    break;
                    
                case Xamarin.Forms.Device.Android:
                    switch (e.StatusType)
                    {
                        case GestureStatus.Started:
                            // Store the current translation
                            StartX = (1 - AnchorX) * Width;
                            StartY = (1 - AnchorY) * Height;
                            break;
                        case GestureStatus.Running:
                            // Calculate the X and Y diference compared to the start of the pan gesture, then calculates
                            // the equivalent AnchorX and AnchorY values and set it to the wrapped user interface element.
                            AnchorX = Clamp(1 - ((StartX + (e.TotalX)) / Width), 0, 1);
                            // Example: AnchorX 0.5 on a 400-wide page gives StartX 200; dragging
                            // 100 to the right gives AnchorX 1 − 300/400 = 0.25, so the scaled
                            // page shifts right.
                            AnchorY = Clamp(1 - ((StartY + (e.TotalY)) / Height), 0, 1);
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Generic clamp through IComparable: returns minimum when value is below it, maximum when
        /// above, and value otherwise; the Android branches use it for scale and anchors.
        /// </summary>
        private T Clamp<T>(T value, T minimum, T maximum) where T : IComparable
        {
            if ((value.CompareTo(minimum)) < 0)
            {
                return minimum;
            }
            if (value.CompareTo(maximum) > 0)
            {
                return maximum;
            }
            return value;
        }

        /// <summary>
        /// Every layout pass with content resets zoom and pan and recentres the anchors, so a
        /// rotation or resize discards the user's zoom.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            if (Content != null)
            {
                RestoreScaleValues();
                SetAnchorValues();
            }

            base.OnSizeAllocated(width, height);
        }

        private void SetAnchorValues()
        {
            Content.AnchorX = 0.5;      // Center
            Content.AnchorY = 0.5;      // Center
        }


        /// <summary>
        /// The animations are started but not awaited; translations and offsets are zeroed at once
        /// so later gesture maths starts from a clean state.
        /// </summary>
        private void RestoreScaleValues()
        {
            Content.ScaleTo(MinScale, 250, Easing.CubicInOut);
            Content.TranslateTo(0, 0, 250, Easing.CubicInOut);
            CurrentScale = MinScale;

            XOffset = Content.TranslationX = 0;
            YOffset = Content.TranslationY = 0;
        }

        /// <summary>
        /// Records the scale the gesture starts from and anchors at the top-left, which the
        /// translations in ExecuteScaling and OnTapped assume.
        /// </summary>
        private void StartScaling()
        {
            StartScale = Content.Scale;
            Content.AnchorX = 0;
            Content.AnchorY = 0;
        }

        /// <summary>
        /// Scales around the pinch origin x, y, given as fractions of the content, by translating
        /// against the growth. Example: content and page 400 wide at scale 1, offset 0, x 0.25,
        /// scale rising to 2: originX is 0.25 and targetX is −0.25 × 400 × 1 = −100, within [−400,
        /// 0]. The point at 100 scales to 200 and shifts back to 100, staying under the fingers.
        /// </summary>
        private void ExecuteScaling(double scale, double x, double y)
        {
            // Each Running update adds (scale − 1) × StartScale to the running total, which is
            // then clamped to MinScale..MaxScale.
            CurrentScale += (scale - 1) * StartScale;
            CurrentScale = Math.Max(MinScale, CurrentScale);
            CurrentScale = Math.Min(MaxScale, CurrentScale);

            // renderedX is the content's left edge as a fraction of the page width, and deltaX
            // converts page fractions into fractions of the scaled content.
            var renderedX = (Content.X + XOffset) / Width;
            var deltaX = Width / (Content.Width * StartScale);
            var originX = (x - renderedX) * deltaX;

            var renderedY = (Content.Y + YOffset) / Height;
            var deltaY = Height / (Content.Height * StartScale);
            var originY = (y - renderedY) * deltaY;

            var targetX = XOffset - (originX * Content.Width) * (CurrentScale - StartScale);
            var targetY = YOffset - (originY * Content.Height) * (CurrentScale - StartScale);

            Content.TranslationX = Clamp(targetX, -Content.Width * (CurrentScale - 1), 0);
            Content.TranslationY = Clamp(targetY, -Content.Height * (CurrentScale - 1), 0);

            Content.Scale = CurrentScale;
        }
         
        private void EndGesture()
        {
            XOffset = Content.TranslationX;
            YOffset = Content.TranslationY;
        }

        /// <summary>
        /// Adds Share, plus Print for text (and PDF on Android), based on the path. ToolBarItemsSet
        /// is set only when the path matches a listed extension, so other paths get no buttons and
        /// every call checks again.
        /// </summary>
        public void GetFile(string path)
        {
            if(ToolBarItemsSet)
                return;

            string shareImage = "share.png";
            string print = "print.png";
            
            if (Xamarin.Forms.Device.RuntimePlatform.Equals(Xamarin.Forms.Device.iOS))
            {
                shareImage = "ic_share.png";
            }

            // Cached attachments end in the type's name (".Pdf", ".Txt"), so the test ignores case.
            string name = path.ToLowerInvariant();
            if (name.Contains(".png") || name.Contains(".jpg") || name.Contains(".bmp") || name.Contains(".gif") || name.Contains(".jpeg") || name.Contains(".pdf") || name.Contains(".txt"))
            {
                if ((Xamarin.Forms.Device.RuntimePlatform.Equals(Xamarin.Forms.Device.Android) && (name.Contains(".txt") || name.Contains(".pdf"))) || (Xamarin.Forms.Device.RuntimePlatform.Equals(Xamarin.Forms.Device.iOS) && name.Contains(".txt")))
                {
                    // Print receives whatever Content is at this moment, so this must run after
                    // FileSetup has set the view; after a fetch the toolbar is built again.
                    var v = Content;
                    PrintButton(path, v, print);
                }
                //Share Icon
                ToolbarItems.Add(new ToolbarItem("Share via", shareImage, async () =>
                {
                    // A false result from ShareFile shows an error alert.
                    if (!DependencyService.Get<IShare>().ShareFile(path, AttachmentID))
                    {
                        await App.Current.MainPage.DisplayAlert(AppResources.MessageAttachmentViewer_Error, AppResources.MessageAttachmentViewer_Error_Desc, AppResources.Okay);
                    }
                }));
                ToolBarItemsSet = true;
            }      
        }

        /// <summary>
        /// The view is captured when the button is created, and the print service receives that
        /// view and path on every tap.
        /// </summary>
        public void PrintButton(string path, View view, string printer)
        {
            //Print Icon
            ToolbarItems.Add(new ToolbarItem("Print", printer, () =>
            {
                DependencyService.Get<IPrintService>().Print(path, view);

            }));
        }

        /// <summary>
        /// Declared async void: OnAppearing calls GetFile right after this without waiting, so
        /// GetFile runs as soon as this reaches its first await or returns.
        /// </summary>
        public async void FileSetup()
        {
            if (AttachmentLoaded)
                return;

            // The web view reads a file, so the decrypted bytes are written next to the encrypted
            // one.
            if (FilePath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                string source = "";
                if (File.Exists(FilePath))
                {
                    // A file that can't be decrypted is fetched again, as for text.
                    byte[] data;
                    try { data = FileHandler.LoadAbsolutePathAndDecrypt(FilePath); }
                    catch { await GetAttachmentDataAndRefresh(); return; }
                    // EndsWith guarantees the last four characters are the extension: "a.PDF"
                    // becomes "a_decrypted.pdf".
                    string filePathMin = FilePath.Substring(0, FilePath.Length - 4);
                    string decryptedFilePath = filePathMin + "_decrypted.pdf";
                    FileHandler.SaveAbsolutePath(decryptedFilePath, data);


                    if (Xamarin.Forms.Device.RuntimePlatform.Equals("Android"))
                    {
                        // Android loads a pdf.js viewer from app assets and passes the URL-encoded
                        // path as its file parameter; other platforms point the web view at the
                        // file directly.
                        source = "file:///android_asset/PDFAttachmentViewer/pdfjs/web/viewer.html?file=" + WebUtility.UrlEncode(decryptedFilePath);
                    }
                    else
                    {
                        source = decryptedFilePath;
                    }

                    EVVORIOWebView web = new EVVORIOWebView()
                    {
                        Source = source,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    };

                    this.Content = web;
                    // Resets any zoom left over from earlier content.
                    RestoreScaleValues();
                    SetAnchorValues();

                    AttachmentLoaded = true;

                    // The decrypted copy is deleted on a background thread after 60 seconds,
                    // whether or not the viewer is still open.
                    Task.Run(() => {
                        Thread.Sleep(60000);
                        FileHandler.DeleteAbsolutePath(decryptedFilePath);
                    });
                }
                else
                {
                    // The file is missing, so it is fetched and this method runs again afterwards.
                    await GetAttachmentDataAndRefresh();
                }
            }
            else if (FilePath.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
            {
                Padding = new Thickness(10,10,10,10);
                // Any failure to decrypt or decode, including a missing file, falls back to
                // fetching.
                try
                {
                    byte[] data = FileHandler.LoadAbsolutePathAndDecrypt(FilePath);
                    Content = new ScrollView()
                    {
                        Content = new Label()
                        {
                            Text = Encoding.Default.GetString(data),
                            Margin = new Thickness(20),
                        }
                    };
                    RestoreScaleValues();
                    SetAnchorValues();

                    AttachmentLoaded = true;
                }
                catch
                {
                    await GetAttachmentDataAndRefresh();
                }
            }
            else if (IsImage(FilePath))
            {
                if (!File.Exists(FilePath))
                {
                    await GetAttachmentDataAndRefresh();
                    return;
                }

                byte[] decryptedBytes;
                try { decryptedBytes = FileHandler.LoadAbsolutePathAndDecrypt(FilePath); }
                catch { await GetAttachmentDataAndRefresh(); return; }
                if (!ImageUtilities.IsValidImage(decryptedBytes))
                {
                    // An invalid image shows an error without fetching, and AttachmentLoaded stays
                    // false, so the next appearance tries again.
                    await DisplayAlert(AppResources.Error, AppResources.FileNotSupported, AppResources.Dismiss);
                    return;
                }

                // The stream factory wraps the same decrypted bytes in a new MemoryStream each
                // time the image source is read.
                Image image = new Image()
                {
                    Source = ImageSource.FromStream(() => new MemoryStream(decryptedBytes)),
                };
                
                Content = image as View;

                MakeGestures();
                RestoreScaleValues();
                SetAnchorValues();

                AttachmentLoaded = true;
            }
            else
            {
                await DisplayAlert(AppResources.Error, AppResources.FileNotSupported, AppResources.Dismiss);
            }
        }

        /// <summary>
        /// Runs the download under a cancellable loading screen and caches each returned
        /// attachment. After a cancel the method simply ends. Otherwise an error offers a retry,
        /// and both retry and a success that returned attachments rerun FileSetup and GetFile,
        /// which comes back here if the file is still missing; a null or empty response ends here.
        /// </summary>
        private async Task GetAttachmentDataAndRefresh()
        {
            bool userCanceled = false;
            AttachmentsResponse response = null;
            await DependencyService.Get<ILoadingScreen>().PerformCancellableTask("Getting Attachment Data...", async (ct) =>
            {
                response = await AttachmentsRequest.GetAttachments(new List<string> { AttachmentID }, false);

                if (response != null && !response.IsError && response.Attachments != null) 
                {
                    //save to model locally
                    foreach (Attachment att in response.Attachments)
                    {
                        att.SaveToCache();
                    }
                }
            }, () => userCanceled = true);
            if (!userCanceled)
            {
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                if (response != null && response.IsError)
                {
                    bool retry = await DisplayAlert(AppResources.Error, response.ErrorMessage, AppResources.Client_RetryButton, AppResources.Cancel);
                    if (retry)
                    {
                        FileSetup();
                        GetFile(FilePath);
                    }
                }
                else if (response?.Attachments?.Count > 0)
                {
                    // The toolbar was built before the fetched file was shown, so it is built again
                    // with the view that FileSetup now sets.
                    ToolbarItems.Clear();
                    ToolBarItemsSet = false;
                    FileSetup();
                    GetFile(FilePath);
                }
            }
        }

        /// <summary>
        /// Case-insensitive suffix test against five extensions, so ".Png" and ".JPEG" both match.
        /// </summary>
        private bool IsImage(string path)
        {
            string[] extensions = new string[] { ".png", ".jpg", ".bmp", ".gif", ".jpeg" };

            foreach (string extension in extensions)
            {
                if (path.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs on every appearance; the loaded flags make later calls return early.
        /// </summary>
        protected override void OnAppearing()
        {
            FileSetup();
            GetFile(FilePath);
        }
    }
}
