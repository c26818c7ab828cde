/*
 * Sends a patient message from the logged-in user to the location whose identifier matches the
 * sender's, and keeps a local Realm copy in step with the server result. CreatePatientMessage
 * finds that location, resolves an IP address, builds the payload with BuildRequestBody, stores a
 * pending copy with SaveMessage, then posts the payload through ServiceRequestHandler using this
 * class's Url, Method and Headers. On a clean response it rebuilds a Message from the payload,
 * assigns the server IDs, removes the pending row and saves the new one; otherwise it marks the
 * pending row Errored. SourceMessageID links the pending row, the server reply and the returned
 * response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NorveNex.Models.Headers;
using NorveNex.Models.Locations;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Security.User;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace NorveNex.Models.Messaging
{
    /// <summary>
    /// A request used to create a patient message through the REST API.
    /// </summary>
    public class CreatePatientMessageRequest : ServiceRequest
    {
        /// <summary>
        /// The endpoint path is appended to MessagingNorveNex.BaseUrl.
        /// </summary>
        public override string Url
        {
            get => MessagingNorveNex.BaseUrl + "/CreatePatientMessage";
        }
        
        public override string LogFriendlyUrl { get => Url; }

        public override HttpMethod Method { get => HttpMethod.Post; }

        /// <summary>
        /// Each read creates a new MessagingNorveNex with JWT authentication, so the headers are
        /// rebuilt on every access.
        /// </summary>
        public override Dictionary<string, string> Headers { get => new MessagingNorveNex(AuthType: MessagingNorveNex.AuthenticationType.JWT).Headers; }
       
        /// <summary>
        /// A request method used to create a patient message through the REST API.
        /// </summary>
        public static async Task<CreatePatientMessageResponse> CreatePatientMessage(User sender, User about, String body = null, Attachment attachment = null, Page sentFromPage = null, string sourceMessageID = null)
        {
            //Get the location for the message sender (logged in user) to fill the location name & data exchange identifier.
            var senderLocation = RealmManager.All<Locations.Location>().ToList().Where(l => l.DataExchangeIdentifier.ToLower() == sender.DataExchangeIdentifierID.ToString().ToLower()).FirstOrDefault();
            // Both values are null when no stored location matches. They then become the name and
            // identifier of the only recipient.
            String locationName = senderLocation?.LocationName;
            String locationDataExchangeIdentifier = senderLocation?.DataExchangeIdentifier;

            string ipAddress;
            // Uses the first address that the host name resolves to. Any failure during the lookup
            // falls back to a descriptive text, so the request still carries a value.
            try
            {
                ipAddress = Dns.GetHostAddresses(Dns.GetHostName())[0].ToString();
            }
            catch
            {
                ipAddress = "Could not resolve host " + Dns.GetHostName();
            }

            // The body is built first so that SaveMessage and the service call share the same
            // SourceMessageID and SentOn.
            var requestBody = await BuildRequestBody(locationName, locationDataExchangeIdentifier, attachment, about, sender, ipAddress, body, sourceMessageID);
            // The pending copy is saved before the network call. The message therefore appears
            // locally with PendingTransmission status even if the call later fails.
            SaveMessage(requestBody.Message, attachment, about, sender, sentFromPage);
            var response = await ServiceRequestHandler.MakeServiceCall<CreatePatientMessageResponse>(new CreatePatientMessageRequest(), requestBody);

            // A send counts as successful only when there is no user error, no warning and no
            // IsError. Anything else takes the errored branch.
            if (response.UserErrorMessage == null && response.UserWarningMessage == null && !response.IsError)
            {
                // A JSON round trip turns the CPMMessage into a Message by matching member names.
                // Members with no match keep their defaults.
                Message message = JsonConvert.DeserializeObject<Message>(JsonConvert.SerializeObject(requestBody.Message));
                // The server returns MessageID as text, and new Guid throws if that text is not in
                // a Guid format.
                message.MessageID = new Guid(response.MessageID);
                // Server IDs are matched to attachments by position, and only when both lists
                // exist and have equal counts. For example, two attachments and two IDs map index
                // 0 to 0 and 1 to 1. Any count mismatch leaves the attachments without server IDs.
                if (!(response.AttachmentIds is null) && !(message.Attachments is null) && response.AttachmentIds.Count == message.Attachments.Count)
                {
                    foreach (Attachment attachment1 in message.Attachments)
                    {
                        // IndexOf finds the attachment's position on each pass; with the single
                        // attachment that BuildRequestBody creates, that position is 0.
                        attachment1.AttachmentID = response.AttachmentIds[message.Attachments.IndexOf(attachment1)];
                        attachment1.SaveToCache();
                    }
                }

                //Before saving the message to realm remove the temporary message created when the message was sent, might have realm message with same ID already.  
                if (message.SourceMessageID != null)
                {
                    if (!string.IsNullOrEmpty(message.SourceMessageID.ToString()))
                    {
                        // The pending row is matched on SourceMessageID because its MessageID is
                        // still Guid.Empty, as set in SaveMessage.
                        RealmManager.Remove<Message>(RealmManager.All<Message>().ToList().Where(m => m.SourceMessageID == message.SourceMessageID).FirstOrDefault());
                    }
                }
                // Stores the server-confirmed message under its real MessageID.
                RealmManager.AddOrUpdate(message);
            }
            else
            {
                // Finds the pending row by the SourceMessageID it shares with the request body.
                // Its status is then changed inside a Realm write transaction.
                var messageToUpdate = RealmManager.All<Message>().ToList().Where(m => m.SourceMessageID == requestBody.Message.SourceMessageID).FirstOrDefault();
                RealmManager.Write(() =>
                {
                    messageToUpdate.StatusType = StatusType.Errored;
                    RealmManager.AddOrUpdate(messageToUpdate);
                });
            }

            // Checks by reference whether sentFromPage is still on the main navigation stack.
            var isSentFromPage = false;
            foreach (Page page in App.Current.MainPage.Navigation.NavigationStack)
            {
                if (page == sentFromPage)
                {
                    isSentFromPage = true;
                }
            }

            // The MessagesAddedOrDeleted notice, carrying the about user's PioneerRecordID, goes
            // out only when a page was given and that page is no longer on the stack.
            if (sentFromPage != null && !isSentFromPage)
            {
                MessageCenterSenderClass.Sender.SendMessageWithData("MessagesAddedOrDeleted", about.PioneerRecordID);
            }
            // Returns the SourceMessageID as text, which gives callers the key of the local row.
            response.SourceMessageID = requestBody.Message.SourceMessageID.ToString();

            return response;
        }

        /// <summary>
        /// Constructs the request body to be used in the create message REST API request.
        /// </summary>
        public static async Task<CPMRequestBody> BuildRequestBody(string locationName, string locationDataExchangeIdentifier, Attachment attachment, User about, User sender, string ipAddress, String body, string sourceMessageID = null)
        {
            // The body is built inside InvokeOnMainThreadAsync and captured in this local, where
            // the device and display values are read. Awaiting that call ensures requestBody is
            // set before it is returned.
            CPMRequestBody requestBody = null;
            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
            {
                // SourceMessageID is the caller's string parsed with Guid.Parse, which throws on
                // non-Guid text, or a new Guid when the string is null. BodyType is Unknown for a
                // null body and RawMessage otherwise. The message starts as PendingTransmission,
                // with SentOn in local time.
                requestBody = new CPMRequestBody()
                {
                    ShowValidationErrors = true,
                    Message = new CPMMessage()
                    {
                        Type = MessageType.PatientMessage,
                        SourceType = SourceType.NorveNexMobile,
                        Recipients = new List<CPMRecipients>
                        {
                            new CPMRecipients
                            {
                                // There is exactly one recipient, the sender's location. Its name
                                // and identifier may both be null when no location matched.
                                DisplayName = locationName,
                                DataExchangeIdentifierID = locationDataExchangeIdentifier
                            }
                        },
                        Attachments = attachment is null ? null : new List<CPMAttachment>
                        {
                            new CPMAttachment
                            {
                                // Only the attachment's type, file name and bytes are copied into
                                // the request. With no attachment, the list is null.
                                AttachmentType = attachment.AttachmentType,
                                AttachmentFileName = attachment.AttachmentFileName,
                                AttachmentBytes = attachment.AttachmentBytes
                            }
                        },
                        SenderDeviceInformation = new CPMSenderDeviceInformation
                        {
                            ClientWidth = DeviceDisplay.MainDisplayInfo.Width,
                            DeviceModel = DeviceInfo.Model,
                            DeviceType = (Xamarin.Forms.Device.RuntimePlatform == "Android") ? (int?)DeviceTypeEnum.Android : (int?)DeviceTypeEnum.Apple,
                            ScreenHeight = DeviceDisplay.MainDisplayInfo.Height,
                            ClientHeight = DeviceDisplay.MainDisplayInfo.Height,
                            IpAddress = ipAddress,
                            DeviceID = UserSession.GetUserSession().DeviceID ?? Guid.NewGuid().ToString(),
                            DeviceSystemVersion = DeviceInfo.VersionString,
                            ScreenScale = DeviceDisplay.MainDisplayInfo.Density,
                            DeviceName = DeviceInfo.Name,
                            ApplicationVersion = AppInfo.VersionString,
                            UserAgent = "NorveNex Messaging",
                            ScreenWidth = DeviceDisplay.MainDisplayInfo.Width,
                            DeviceSystemName = DeviceInfo.Platform.ToString(),
                            MobileDeviceTypeID = (Xamarin.Forms.Device.RuntimePlatform == "Android")
                                ? (int?)DeviceTypeEnum.Android
                                : (int?)DeviceTypeEnum.Apple
                        },
                        Body = body,
                        SourceMessageID = sourceMessageID != null ? Guid.Parse(sourceMessageID) : Guid.NewGuid(),
                        DeliveryMethodType = DeliveryMethodType.NorveNexMobile,
                        BodyType = body is null ? BodyType.Unknown : BodyType.RawMessage,
                        MessageAboutUsers = new List<CPMPerson>
                        {
                            new CPMPerson
                            {
                                // The about user becomes the single entry of MessageAboutUsers,
                                // and the sender is copied the same way.
                                DisplayName = about.DisplayName,
                                DataExchangeIdentifierID = about.DataExchangeIdentifierID,
                                PioneerRecordID = about.PioneerRecordID
                            }
                        },
                        Sender = new CPMPerson
                        {
                            DisplayName = sender.DisplayName,
                            DataExchangeIdentifierID = sender.DataExchangeIdentifierID,
                            PioneerRecordID = sender.PioneerRecordID
                        },
                        EncodingType = EncodingType.Ascii,
                        TrackDelivery = true,
                        SentOn = DateTime.Now,
                        StatusType = StatusType.PendingTransmission,
                        TrackReading = true
                    }
                };
            });

            return requestBody;
        }

        /// <summary>
        /// Saves a message to the Realm database.
        /// </summary>
        public static void SaveMessage(CPMMessage message, Attachment attachment, User about, User sender, Page sentFromPage = null)
        {
            // Add the message to the database.
            var realmMessage = new Message
            {
                Type = message.Type,
                MessageID = Guid.Empty,
                SourceType = message.SourceType,
                Body = message.Body,
                SourceMessageID = message.SourceMessageID,
                DeliveryMethodType = message.DeliveryMethodType,
                BodyType = message.BodyType,
                Sender = sender,
                EncodingType = message.EncodingType,
                TrackDelivery = message.TrackDelivery,
                SentOn = message.SentOn,
                StatusType = message.StatusType,
                TrackReading = message.TrackReading
            };

            // Looks for a stored User whose display name and identifier both match the first
            // recipient. Because && short-circuits, Guid.Parse runs only for users whose name
            // matches, so the identifier must be valid Guid text whenever any name matches.
            var recipient = RealmManager.All<User>().ToList().Where(r => r.DisplayName == message.Recipients.First().DisplayName && r.DataExchangeIdentifierID == Guid.Parse(message.Recipients.First().DataExchangeIdentifierID)).FirstOrDefault();
            // A matching stored user is reused. Otherwise an unsaved User is built from the
            // recipient's name and identifier. When the identifier is null or empty, no recipient
            // is added at all.
            if (recipient != null)
            {
                realmMessage.Recipients.Add(recipient);
            }
            else if (!string.IsNullOrEmpty(message.Recipients?.FirstOrDefault()?.DataExchangeIdentifierID))
            {
                var tempRecipient = new User()
                {
                    DisplayName = message.Recipients?.FirstOrDefault()?.DisplayName,
                    DataExchangeIdentifierID = new Guid(message.Recipients?.FirstOrDefault()?.DataExchangeIdentifierID)
                };
                realmMessage.Recipients.Add(tempRecipient);
            }

            // The attachment and about user are linked as the same objects the caller passed in.
            if (attachment != null)
            {
                realmMessage.Attachments.Add(attachment);
            }
            realmMessage.MessageAboutUsers.Add(about);

            // All saves run in one write transaction. A failure to add the message is logged and
            // swallowed, and the attachment is still added after it. The row keeps MessageID
            // Guid.Empty until CreatePatientMessage stores the server copy.
            RealmManager.Write(() =>
            {
                try
                {
                    RealmManager.AddOrUpdate(realmMessage);
                }
                catch (Exception e)
                {
                    Console.WriteLine("User Message Failed to Save to Realm with Exception:  " + e);
                    Log.Error(e, "User Message Error, User Message Failed to Save to Realm with Exception");
                }
                if (attachment != null)
                {
                    RealmManager.AddOrUpdate(attachment);
                }
            });
            // This is the same navigation-stack check as in CreatePatientMessage. Here the notice
            // data adds a suffix after the record ID; for example, record 123 gives
            // "123|MessageAddedToRealm".
            var isSentFromPage = false;
            foreach (Page page in App.Current.MainPage.Navigation.NavigationStack)
            {
                if (page == sentFromPage)
                {
                    isSentFromPage = true;
                }
            }

            if (sentFromPage != null && !isSentFromPage)
            {
                MessageCenterSenderClass.Sender.SendMessageWithData("MessagesAddedOrDeleted"
                    , about.PioneerRecordID + "|MessageAddedToRealm");
            }
        }
    }
}
