using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.ConversationalUI;
using NorveNex.UI.Messaging;
using NorveNex.UI.ReusableControls;
using NorveNex.Models.Messaging;
using FFImageLoading.Forms;
using NorveNex.Models.ServiceRequests.Locations;
using NorveNex.Models.Locations;

namespace NorveNex.UI
{
    public partial class MessagingScreen : EVVORIOThemedContentPage
    {
        static readonly List<string> suffixes = new List<string>
        {
            AppResources.MessagingScreen_BytesSuffix,
            AppResources.MessagingScreen_KiloBytesSuffix,
            AppResources.MessagingScreen_MegaBytesSuffix,
            AppResources.MessagingScreen_GigaBytesSuffix,
            AppResources.MessagingScreen_TeraBytesSuffix,
            AppResources.MessagingScreen_PetaBytesSuffix
        };

        private async Task SetPharmacyOpenStatus(string pharmacyId, bool hideIfNotOpen)
        {
            QuantitativeLocationHours hours = await HoursRequest.GetHoursForLocation(pharmacyId);
            if (hours != null)
            {
                hours.CheckIfOpen((open) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (open)
                        {
                            OpenStatus.Text = AppResources.MessagingScreen_OpenStatus;
                            StatusCircle.BackgroundColor = Xamarin.Forms.Color.Lime;
                            PharmacyStatus.IsVisible = true;
                        }
                        else
                        {
                            OpenStatus.Text = AppResources.MessagingScreen_ClosedStatus;
                            StatusCircle.BackgroundColor = Xamarin.Forms.Color.Red;
                            PharmacyStatus.IsVisible = true;
                        }
                    });
                }, () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PharmacyStatus.IsVisible = false;
                    });
                });
            }
            else
            {
                PharmacyStatus.IsVisible = false;
            }
        }

        private async void AttachmentView_Tap(object sender, EventArgs e)
        {
            if (forwardNavigationOccured)
            {
                return;
            }

            var image = ((StackLayout)sender)?.Children?.ElementAtOrDefault(2) as CachedImage;
            // Find index of the first '/' in source string
            var lastIndex = image?.Source?.ToString().IndexOf('/');
            if (lastIndex >= 0)
            {
                // Obtains the substring from the '/' to the end, which should be the file path
                var remainingString = image?.Source?.ToString().Substring((int)lastIndex);
                // Takes the part after the last '/', which is the file name
                var fileName = remainingString?.Split('/').Last();
                // Strips the '.jpg' or '.png' off the ending
                var attachmentId = fileName?.Split('.').First();
                forwardNavigationOccured = true;
                await Navigation.PushAsync(new Models.Messaging.MessageAttachmentViewer(remainingString, attachmentId));
            }
            else
            {
                await DisplayAlert(AppResources.MessageAttachmentViewer_Error, AppResources.MessageAttachmentViewer_Error_Desc, AppResources.Dismiss);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Minor Code Smell", "S2221:\"Exception\" should not be caught when not required by called methods", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S3504:Carefully review this usage of \"var\"; \"Attachment\" type was expected", Justification = "<Pending>")]
        async Task SendMessage(int? retryIndex = null, bool containsAttachment = false, string messageContents = null)
        {

            Attachment attachmentInNewMessage = null;
            String sourceMessageID = null;
            CheckIfFirstMessageOfDay();
            //1. Add message to view model 
            if (!retryIndex.HasValue)
            {
                var author = GetLocation(DataExchangeIdentifier);
                var senderObject = CreateSenderObject(author);
                sourceMessageID = Guid.NewGuid().ToString();

                chatViewModel.MessageAuthor = string.IsNullOrEmpty(senderObject.DisplayName) ? new Author { Name = "" } : new Author { Name = senderObject.DisplayName };
                DateTimeOffset date = DateTimeOffset.Now;
                if (!containsAttachment)
                {
                    var formattedString = new FormattedString();
                    var URL = GetURLFromText(chat.Message.ToString());
                    if (string.IsNullOrEmpty(URL))
                    {
                        formattedString.Spans.Add(new Span { Text = chat.Message.ToString(), ForegroundColor = Xamarin.Forms.Color.White });
                    }
                    else
                    {
                        var firstCharacterIndexOfURL = chat.Message.ToString().IndexOf(URL, StringComparison.CurrentCulture);
                        var lastCharacterIndexOfURL = firstCharacterIndexOfURL + URL.Length;
                        var stringToBeAddedToTheLeft = chat.Message.ToString().Substring(0, firstCharacterIndexOfURL);
                        var stringToBeAddedToTheRight = chat.Message.ToString().Substring(lastCharacterIndexOfURL);

                        formattedString = FormatTextAroundLink(stringToBeAddedToTheLeft, URL, stringToBeAddedToTheRight);
                    }
                    await Device.InvokeOnMainThreadAsync(() =>
                    chatViewModel.ListOfMessages
                    .Add(new MessageItemModel()
                    {
                        Author = chatViewModel.MessageAuthor,
                        SourceMessageID = sourceMessageID,
                        FormattedString = formattedString,
                        Category = MessageCategory.SendingOutgoing,
                        Time = date.LocalDateTime.ToString("hh: mm tt"),
                    })
                );
                }
                else
                {
                    if (string.IsNullOrEmpty(messageContents))
                    {
                        await DisplayAlert(AppResources.Error, AppResources.ImageMessageError_MissingData, AppResources.Dismiss);
                        return;
                    }

                    attachmentInNewMessage = new Attachment
                    {
                        AttachmentType = NorveNex.Models.Messaging.AttachmentType.Png,
                        AttachmentFileName = "none",
                        AttachmentBytes = messageContents,
                        AttachmentID = Guid.NewGuid()
                    };

                    attachmentInNewMessage.SaveToCache();
                    var filePath = Attachment.GetPathForAttachment(attachmentInNewMessage.AttachmentID, NorveNex.Models.Messaging.AttachmentType.Png);

                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        var newMessage = new MessageItemModel()
                        {
                            Author = chatViewModel.MessageAuthor,
                            SourceMessageID = sourceMessageID,
                            Attachment = filePath,
                            AttachmentID = attachmentInNewMessage.AttachmentID.ToString(),
                            Category = MessageCategory.SendingOutgoingImage,
                            Time = date.LocalDateTime.ToString("hh: mm tt"),
                        };
                        chatViewModel.ListOfMessages.Add(newMessage);
                        newMessage.AttachmentPlaceholder = newMessage.AttachmentImageSource;
                        chat.ScrollTo(chat.Items.Count());
                    });
                }

                if (!containsAttachment)
                    chat.Message = "";
            }
            else
            {
                MessageItemModel erroredMessage = chatViewModel.ListOfMessages.ElementAt(retryIndex.Value);
                AddMessageToViewModel(retryIndex.Value,
                    containsAttachment ? MessageCategory.SendingOutgoingImage : MessageCategory.SendingOutgoing,
                    erroredMessage.SourceMessageID, erroredMessage.AttachmentID);

                sourceMessageID = erroredMessage.SourceMessageID;

                if (containsAttachment)
                {
                    attachmentInNewMessage = new Attachment
                    {
                        AttachmentType = NorveNex.Models.Messaging.AttachmentType.Png,
                        AttachmentFileName = "none",
                        AttachmentBytes = messageContents,
                        AttachmentID = new Guid(erroredMessage.AttachmentID)
                    };
                }
            }

            CreatePatientMessageResponse response = await MakePatientMessageRequest(messageContents, GetLocation(DataExchangeIdentifier), PioneerRecordId, attachmentInNewMessage, sourceMessageID);
            if (response != null)
            {
                MessageItemModel sourceMessage = null;
                foreach (MessageItemModel message in chatViewModel.ListOfMessages)
                {
                    if (message.SourceMessageID == response.SourceMessageID)
                    {
                        sourceMessage = message;
                        break;
                    }
                }

                if (sourceMessage != null)
                {
                    int messageIndex = chatViewModel.ListOfMessages.IndexOf(sourceMessage);

                    // failed to send message
                    if (!string.IsNullOrEmpty(response.UserErrorMessage) || response.IsError)
                    {
                        AddMessageToViewModel(messageIndex,
                            containsAttachment ? MessageCategory.FailedToSendOutgoingImageMessage : MessageCategory.FailedToSendOutgoingMessage,
                            response.SourceMessageID,
                            null,
                            AppResources.Errors_SendingMessageTitle,
                            !string.IsNullOrEmpty(response.UserErrorMessage) ? response.UserErrorMessage : response.ErrorMessage);
                    }

                    // message sent but attachment failed
                    else if (!string.IsNullOrEmpty(response.UserWarningMessage))
                    {
                        AddMessageToViewModel(messageIndex,
                            containsAttachment ? MessageCategory.SentOutgoingImageMessage : MessageCategory.SentOutgoingMessage,
                            response.SourceMessageID,
                            response.AttachmentIds?[0].ToString() ?? null,
                            AppResources.Warning,
                            response.UserWarningMessage);
                    }

                    // regular success message
                    else
                    {
                        AddMessageToViewModel(messageIndex,
                            containsAttachment ? MessageCategory.SentOutgoingImageMessage : MessageCategory.SentOutgoingMessage,
                            response.SourceMessageID,
                            response.AttachmentIds?[0].ToString() ?? null);
                    }
                }
            }
        }
    }
}
