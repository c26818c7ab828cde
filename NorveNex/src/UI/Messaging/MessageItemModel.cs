/*
 * Holds one chat message for display and loads its image attachment lazily. The first read of
 * AttachmentImageSource decrypts the attachment file from disk. If that fails, it starts a
 * download for this message and returns null, while the view keeps showing AttachmentPlaceholder.
 * When the download finishes, the model raises change notifications and copies the reloaded image
 * into the placeholder so the bubble updates.
 */
using System;
using System.ComponentModel;
using System.IO;
using Telerik.XamarinForms.ConversationalUI;
using Xamarin.Forms;
using System.Collections.Generic;
using NorveNex.Models.Messaging;
using NorveNex.Models.Security;

namespace NorveNex.UI.Messaging
{
    public class MessageItemModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Guid? MessageID { get; set; }
        public Author Author { get; set; }
        public string Text { get; set; }

        private ImageSource _attachmentImageSource;
        private bool _downloadStarted;
        /// <summary>
        /// Shown until the decrypted image replaces it.
        /// </summary>
        private ImageSource _attachmentPlaceHolder = (ImageSource)"ImageLoading.png";

        public FormattedString FormattedString { get; set; }
        public string Attachment { get; set; }

        public ImageSource AttachmentImageSource
        {
            get
            {
                // The decrypted source is cached, and while the cache is null every read retries
                // the disk load.
                if (_attachmentImageSource == null)
                {
                    try
                    {
                        byte[] attachmentBytes = FileHandler.LoadAbsolutePathAndDecrypt(Attachment);
                        
                        // The lambda captures the byte array, so each stream request gets a fresh
                        // MemoryStream over the same bytes.
                        _attachmentImageSource = ImageSource.FromStream(() =>
            {
                return new MemoryStream(attachmentBytes);
            });
                    }
                    catch (Exception) // attachment doesnt exist
                    {
                        // The download is not awaited, so this read still returns null.
                        if (!_downloadStarted)
                        {
                            _downloadStarted = true;
                            DownloadAttachments();
                        }
                    }
                }

                return _attachmentImageSource;
            }
        }

        public ImageSource AttachmentPlaceholder
        {
            get => _attachmentPlaceHolder;
            set
            {
                _attachmentPlaceHolder = value;
                OnPropertyChanged(nameof(AttachmentPlaceholder));
            }
        }

        public string AttachmentID { get; set; }
        public string FileSize { get; set; }
        public bool IsPDF { get; set; }
        public bool ShowEmployeeImage { get; set; }
        public string DisplayInitials { get; set; }
        public MessageCategory Category { get; set; }
        public string Time { get; set; }
        public string SourceMessageID { get; set; }

        private async void DownloadAttachments()
        {
            await AttachmentsRequest.GetAttachmentsFor(new List<string> {MessageID?.ToString()});
            
            // refreshes the chat attachment
            OnPropertyChanged(nameof(AttachmentImageSource));
            // Reading the getter again retries the decrypt now that the file should exist, and
            // setting the placeholder raises its own change notification.
            var reloaded = AttachmentImageSource;
            if (reloaded != null)
                AttachmentPlaceholder = reloaded;
        }
    }
}
