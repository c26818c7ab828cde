using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Telerik.XamarinForms.ConversationalUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using NorveNex.Models.Security;
using NorveNex.Models.Messaging;
using FFImageLoading.Forms;
using NorveNex.Models.Locations;
using Xamarin.Essentials;
using NorveNex.Models.Employees;
using Mobile.XamarinLib.DevicePermissions;
using System.IO;
using NorveNex.DependencyServices;
using Realms;
using NorveNex.UI.Messaging;
using NorveNex.UI.ReusableControls;
using Permissions = Mobile.XamarinLib.DevicePermissions.Permissions;
using PermissionStatus = Mobile.XamarinLib.DevicePermissions.PermissionStatus;

namespace NorveNex.UI
{
    public partial class MessagingScreen : EVVORIOThemedContentPage
    {
        void CameraButtonClicked(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                GetPhotoAndroidAsync();
            }
            else
            {
                GetPhotoiOSAsync();
            }
        }

        async Task GetPhotoAndroidAsync()
        {
            PermissionStatus cameraPermission = Permissions.CheckPermission(Permission.Camera).Result;
            PermissionStatus photoPermission = Permissions.CheckPermission(Permission.Photos).Result;
            PermissionStatus storeagePermission = Permissions.CheckPermission(Permission.Storage).Result;

            var action = await DisplayActionSheet(AppResources.MessagingScreen_PhotoPromptAndroid, AppResources.Cancel, null, new string[] {
                   AppResources.MessagingScreen_PhotoGalleryButton,  AppResources.MessagingScreen_TakeNewPictureButton});

            if (action == AppResources.MessagingScreen_PhotoGalleryButton)
            {

                if (photoPermission != PermissionStatus.Granted || storeagePermission != PermissionStatus.Granted)
                {
                    await Permissions.RequestPermissions(new Permission[] { Permission.Storage, Permission.Photos });
                    photoPermission = Permissions.CheckPermission(Permission.Photos).Result;

                    storeagePermission = Permissions.CheckPermission(Permission.Storage).Result;
                }

                if (photoPermission == PermissionStatus.Granted && storeagePermission == PermissionStatus.Granted)
                {
                    var stream = await DependencyService.Get<IPhotoGrabber>().PickPhotoAsync();
                    CheckStreamAndSendImageMessage(stream, null);
                }
                else
                {
                    await DisplayAlert(AppResources.InsufficientPermissions, AppResources.MessagingScreen_PermissionGalleryError, AppResources.StandardButtons_Ok);
                }

            }
            else if (action == AppResources.MessagingScreen_TakeNewPictureButton)
            {

                if (cameraPermission != PermissionStatus.Granted || storeagePermission != PermissionStatus.Granted)
                {
                    await Permissions.RequestPermissions(new Permission[] { Permission.Storage, Permission.Camera });
                    cameraPermission = Permissions.CheckPermission(Permission.Camera).Result;

                    storeagePermission = Permissions.CheckPermission(Permission.Storage).Result;
                }

                if (cameraPermission == PermissionStatus.Granted && storeagePermission == PermissionStatus.Granted)
                {
                    var stream = await DependencyService.Get<IPhotoGrabber>().TakePhotoAsync();
                    CheckStreamAndSendImageMessage(stream, null);
                }
                else
                {
                    await DisplayAlert(AppResources.InsufficientPermissions, AppResources.MessagingScreen_PermissionCameraError, AppResources.StandardButtons_Ok);
                }
            }
        }

        void SendButtonClicked(object sender, EventArgs e)
        {
            if (chat.Message != null && !string.IsNullOrEmpty(chat.Message.ToString()))
            {
                SendMessageAsync(false, chat.Message.ToString());
            }
        }

        async void RetryActionTap(object sender, EventArgs e)
        {
            numberOfMessagesSent--;

            MessageItemModel message = (MessageItemModel)((TappedEventArgs)e).Parameter;
            if (message != null)
            {
                if (message.Attachment != null)
                {
                    try
                    {
                        byte[] result = FileHandler.LoadAbsolutePathAndDecrypt(message.Attachment);
                        CheckStreamAndSendImageMessage(new MemoryStream(result), chatViewModel.ListOfMessages.IndexOf(message));
                    }
                    catch (Exception)
                    {
                        await DisplayAlert(AppResources.Error, AppResources.ImageMessageError_MissingData, AppResources.Dismiss);
                    }
                }
                else
                {
                    SendMessageAsync(false, message.FormattedString.ToString(), chatViewModel.ListOfMessages.IndexOf(message));
                }
            }
        }

        async void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Running:

                    xList.Add(e.TotalX);
                    yList.Add(e.TotalY);

                    if (xList.Count > 1 && Math.Abs(xList[0] - xList[(xList.Count - 1)]) > Math.Abs(yList[0] - yList[(yList.Count - 1)]) && xList[0] > xList[(xList.Count - 1)])
                    {
                        MessageLayout = (Grid)sender;
                        MessageCell = (Grid)MessageLayout.FindByName("MessageLayoutContainer");
                        TimeStampLabel = (Label)MessageLayout.FindByName("TimeStamp");

                        if (Device.RuntimePlatform == Device.Android)
                        {
                            chat.IsEnabled = false;

                            MessagingCenter.Subscribe<object>(this, "MessagePanReleased", (send) =>
                            {
                                MessageCell.TranslateTo(0, 0, 350);
                                TimeStampLabel.TranslateTo((int)(Application.Current.MainPage.Width / 4), 0, 350);

                                chat.IsEnabled = true;

                                MessagingCenter.Unsubscribe<object>(this, "MessagePanReleased");

                                xList.Clear();
                                yList.Clear();
                                isTranslated = false;
                            });

                        }

                        if (!isTranslated)
                        {
                            await TimeStampLabel.TranslateTo(TimeStampLabel.Width, 0, 1);
                            MessageCell.TranslateTo((int)(-(Application.Current.MainPage.Width / 4)), 0, 350);
                            TimeStampLabel.Opacity = 1;
                            TimeStampLabel.TranslateTo((int)(-(Application.Current.MainPage.Width / 4)) + TimeStampLabel.Width + 10, 0, 350);

                            isTranslated = true;
                        }
                    }
                    break;

                case GestureStatus.Completed:

                    if (isTranslated)
                    {
                        MessageCell.TranslateTo(0, 0, 350);
                        TimeStampLabel.TranslateTo((int)(Application.Current.MainPage.Width / 4), 0, 350);
                        isTranslated = false;
                    }

                    xList.Clear();
                    yList.Clear();
                    break;
                default:
                    break;

            }
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                RefreshChatScreen();
            }
        }

        private void RefreshChatScreen(bool downloadedHistoricalMessages = false)
        {
            var payload = new List<Models.Messaging.Message>();

            if (chatViewModel.ListOfMessages.Count > 0)
            {
                // Added to support a bug fix on Telerik Conversational UI Kit where performing list.clear() is not that performant
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    while (chatViewModel.ListOfMessages.Any())
                    {
                        chatViewModel.ListOfMessages.RemoveAt(0);
                    }
                }
                else
                {
                    chatViewModel.ListOfMessages.Clear();
                }
            }

            var messageList = RealmManager.Realm.All<Models.Messaging.Message>().ToList().Where(m => m.MessageAboutUsers.Any(u => (u.PioneerRecordID.ToLower() == PioneerRecordId.ToString().ToLower()) && (u.DataExchangeIdentifierID == DataExchangeIdentifier))).ToList().OrderBy(m => m.SentOn).ToList();
            var firstMessageOfDayList = GetFirstMessageOfDayList(messageList);
            var location = GetLocation(DataExchangeIdentifier);
            var displayLoadMoreMessages = (messageList.Count - numberOfMessagesSent) % location.XMostRecentMessagesSetting == 0;
            if (numberOfHistoricalMessagesPulled == 0) displayLoadMoreMessages = false;

            for (int i = 0; i < messageList.Count; i++)
            {

                var message = messageList[i];
                DateTimeOffset displayLocalTime = message.SentOn.Value.LocalDateTime;
                var category = MessageCategory.PharmacyMessage;

                if (firstMessageOfDayList.Contains(message.SentOn.Value))
                {
                    if (firstMessageOfDayList.First() == message.SentOn && messageList.Count >= location.XMostRecentMessagesSetting && displayLoadMoreMessages)
                    {
                        chatViewModel.ListOfMessages.Add(new MessageItemModel
                        {
                            Author = chatViewModel.MessageAuthor,
                            Category = MessageCategory.LoadMoreMessages
                        });
                    }

                    chatViewModel.ListOfMessages.Add(new MessageItemModel
                    {
                        Author = chatViewModel.MessageAuthor,
                        Text = displayLocalTime.ToString("MMM. dd hh:mm tt"),
                        Category = MessageCategory.TimeBreak,
                        Time = displayLocalTime.LocalDateTime.ToString("hh: mm tt")
                    });
                }

                if (message.SourceType == SourceType.NorveNexMobile || message.SourceType == SourceType.SMS)
                {
                    chatViewModel.MessageAuthor = new Author
                    {
                        Name = message.Sender.DisplayName,
                    };
                    category = MessageCategory.Outgoing;
                    if (message.Attachments.Count > 0)
                    {
                        category = MessageCategory.OutgoingImage;
                        if (message.StatusType == StatusType.PendingTransmission && (message.MessageID != null && message.MessageID == Guid.Empty))
                        {
                            category = MessageCategory.SendingOutgoingImage;
                        }
                        else if (message.StatusType == StatusType.Errored)
                        {
                            category = MessageCategory.FailedToSendOutgoingImage;
                        }

                        var attachmentList = message.Attachments.ToList();

                        for (int j = 0; j < attachmentList.Count; j++)
                        {
                            var attachment = attachmentList[j];

                            chatViewModel.ListOfMessages.Add(new MessageItemModel
                            {
                                MessageID = message.MessageID,
                                SourceMessageID = message.SourceMessageID?.ToString(),
                                AttachmentID = attachment.AttachmentID.ToString(),
                                Author = chatViewModel.MessageAuthor,
                                Text = message.Body,
                                Attachment = attachment.GetPath(),
                                Category = category,
                                Time = displayLocalTime.LocalDateTime.ToString("hh: mm tt")
                            });
                        }
                    }
                    else
                    {

                        FormattedString fs = new FormattedString();
                        string urlFound = "";
                        if (message.Body != null)
                        {
                            urlFound = GetURLFromText(message.Body);
                        }

                        if (string.IsNullOrEmpty(urlFound))
                        {
                            fs.Spans.Add(new Span
                            {
                                Text = message.Body,
                                ForegroundColor = Color.White
                            });
                        }
                        else
                        {
                            var beforeURL = message.Body.Substring(0, message.Body.IndexOf(urlFound, StringComparison.CurrentCulture));
                            var AfterURL = message.Body.Substring(message.Body.IndexOf(urlFound, StringComparison.CurrentCulture) + urlFound.Length);
                            fs = FormatTextAroundLink(beforeURL, urlFound, AfterURL, message.FileGroupID.ToString());
                        }

                        if (message.StatusType == StatusType.PendingTransmission && (message.MessageID != null && message.MessageID == Guid.Empty))
                        {
                            category = MessageCategory.SendingOutgoing;
                        }
                        else if (message.StatusType == StatusType.Errored)
                        {
                            category = MessageCategory.FailedToSend;
                        }


                        chatViewModel.ListOfMessages.Add(new MessageItemModel
                        {
                            MessageID = message.MessageID,
                            SourceMessageID = message.SourceMessageID?.ToString(),
                            Author = chatViewModel.MessageAuthor,
                            FormattedString = fs,
                            Category = category,
                            Time = displayLocalTime.LocalDateTime.ToString("hh: mm tt")
                        });
                    }
                }
                else
                {
                    var pharmacistName = EmployeeNameWithTitle(new Guid(message.Sender.PioneerRecordID));
                    var messageEmployee = GetEmployee(new Guid(message.Sender.PioneerRecordID));

                    string messageAuthor = null;
                    bool DisplayImage = false;
                    string DisplayInitials = "";

                    if (message.StatusType != StatusType.Read)
                    {
                        payload.Add(message);
                    }
                    if (messageEmployee != null)
                    {
                        if (!string.IsNullOrEmpty(messageEmployee.EmployeeProfileImage))
                        {
                            var employeeImage = Path.Combine(Path.GetTempPath(), messageEmployee.EmployeeID + ".png");
                            if (File.Exists(employeeImage))
                            {
                                messageAuthor = employeeImage;
                                DisplayImage = true;
                            }
                        }
                        if (!string.IsNullOrEmpty(messageEmployee.DisplayInitials))
                        {
                            DisplayInitials = messageEmployee.DisplayInitials.ToUpper();
                        }
                        else if (!string.IsNullOrEmpty(messageEmployee.FirstName) && !string.IsNullOrEmpty(messageEmployee.LastName))
                        {
                            DisplayInitials = messageEmployee.FirstName.Substring(0, 1).ToUpper() + messageEmployee.LastName.Substring(0, 1).ToUpper();
                        }
                        else
                        {
                            DisplayInitials = AppResources.MessagingScreen_DefaultEmployeeInitials;
                        }
                    }
                    else
                    {
                        DisplayInitials = AppResources.MessagingScreen_DefaultEmployeeInitials;
                    }

                    chatViewModel.MessageAuthor = new Author
                    {
                        Name = pharmacistName,
                        Avatar = messageAuthor
                    };

                    if (message.Attachments.Count > 0)
                    {

                        var attachmentList = message.Attachments.ToList();

                        for (int j = 0; j < attachmentList.Count; j++)
                        {

                            var attachment = attachmentList[j];

                            if (attachment.AttachmentType == AttachmentType.Pdf || attachment.AttachmentType == AttachmentType.Txt)
                            {

                                var isPdf = attachment.AttachmentType == AttachmentType.Pdf;

                                var path = attachment.GetPath();
                                if (string.IsNullOrEmpty(path)) continue;
                                var fileName = !string.IsNullOrEmpty(attachment.AttachmentFileName) ? attachment.AttachmentFileName : "";
                                var fileSize = "0";

                                try
                                {
                                    fileSize = GetFileSize((int)new FileInfo(path).Length);
                                }
                                catch { };

                                category = MessageCategory.PharmacyPdfOrTxtFile;

                                chatViewModel.ListOfMessages.Add(new MessageItemModel
                                {
                                    MessageID = message.MessageID,
                                    Author = chatViewModel.MessageAuthor,
                                    Text = fileName,
                                    FileSize = fileSize,
                                    IsPDF = isPdf,
                                    Attachment = path,
                                    AttachmentID = attachment.AttachmentID.ToString(),
                                    ShowEmployeeImage = DisplayImage,
                                    DisplayInitials = DisplayInitials,
                                    Category = category,
                                    Time = displayLocalTime.LocalDateTime.ToString("hh: mm tt")
                                });
                                continue;
                            }


                            if (message.Body != null)
                            {

                                category = MessageCategory.PharmacyMessage;

                                FormattedString fs = new FormattedString();

                                string urlFound = GetURLFromText(message.Body);

                                if (string.IsNullOrEmpty(urlFound))
                                {
                                    fs.Spans.Add(new Span
                                    {
                                        Text = message.Body,
                                        ForegroundColor = Color.White
                                    });
                                }
                                else
                                {

                                    var beforeURL = message.Body.Substring(0, message.Body.IndexOf(urlFound));
                                    var AfterURL = message.Body.Substring(message.Body.IndexOf(urlFound) + urlFound.Length);
                                    fs = FormatTextAroundLink(beforeURL, urlFound, AfterURL, message.FileGroupID.ToString());
                                }

                                chatViewModel.ListOfMessages.Add(new MessageItemModel
                                {
                                    MessageID = message.MessageID,
                                    Author = chatViewModel.MessageAuthor,
                                    FormattedString = fs,
                                    ShowEmployeeImage = DisplayImage,
                                    DisplayInitials = DisplayInitials,
                                    Category = category,
                                    Time = displayLocalTime.LocalDateTime.ToString("hh: mm tt")
                                });
                            }
                            else
                            {
                                category = MessageCategory.PharmacyImage;


                                chatViewModel.ListOfMessages.Add(new MessageItemModel
                                {
                                    MessageID = message.MessageID,
                                    Author = chatViewModel.MessageAuthor,
                                    Text = message.Body,
                                    Attachment = attachment.GetPath(),
                                    AttachmentID = attachment.AttachmentID.ToString(),
                                    ShowEmployeeImage = DisplayImage,
                                    DisplayInitials = DisplayInitials,
                                    Category = category,
                                    Time = displayLocalTime.LocalDateTime.ToString("hh: mm tt")
                                });
                            }
                        }
                    }
                    else
                    {
                        FormattedString fs = new FormattedString();

                        string urlFound = GetURLFromText(message.Body);

                        if (string.IsNullOrEmpty(urlFound))
                        {
                            fs.Spans.Add(new Span
                            {
                                Text = message.Body,
                                ForegroundColor = Color.White
                            });
                        }
                        else
                        {

                            var beforeURL = message.Body.Substring(0, message.Body.IndexOf(urlFound, StringComparison.CurrentCulture));
                            var AfterURL = message.Body.Substring(message.Body.IndexOf(urlFound, StringComparison.CurrentCulture) + urlFound.Length);
                            fs = FormatTextAroundLink(beforeURL, urlFound, AfterURL, message.FileGroupID.ToString());
                        }

                        chatViewModel.ListOfMessages.Add(new MessageItemModel
                        {
                            MessageID = message.MessageID,
                            Author = chatViewModel.MessageAuthor,
                            FormattedString = fs,
                            ShowEmployeeImage = DisplayImage,
                            DisplayInitials = DisplayInitials,
                            Category = category,
                            Time = displayLocalTime.LocalDateTime.ToString("hh: mm tt")
                        });
                    }

                }
            }

            if (downloadedHistoricalMessages == true)
            {
                //"-1" means the pull to refresh gesture was completed, but I10 wasn't entered yet (or isn't needed if there is no need for the user to enter in credentials). So add 1s repeating until it becomes 0 and then stop counting
                //"0" means I10s are authenticated and decrypted so indent by the same value as the number of new messages.
                var adjustIndexByNumber = numberOfHistoricalMessagesPulled;

                var adjustedIndex = 0;
                if (numberOfHistoricalMessagesPulled == -1)
                {
                    adjustIndexByNumber++;
                }

                for (int i = 0; i < chatViewModel.ListOfMessages.Count; i++)
                {
                    var currentMessage = chatViewModel.ListOfMessages[i];
                    if (adjustIndexByNumber == 0)
                    {
                        break;
                    }
                    if (currentMessage.Category == MessageCategory.TimeBreak)
                    {
                        adjustedIndex++;
                    }
                    else
                    {
                        adjustIndexByNumber--;
                    }
                }

                var scrollIndex = adjustedIndex + numberOfHistoricalMessagesPulled;

                if (scrollIndex < 0)
                {
                    scrollIndex = 0;
                }
                chat.ScrollTo(scrollIndex);
            }

            //Marks all fetched (for a particular patient) messages associated with an employee as read.
            if (payload.Count > 0)
            {
                UpdatePatientMessagesReadRequest.UpdatePatientMessagesRead(payload);
                payload.Clear();
            }
        }
    }
}
