using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Forms9Patch;
using Newtonsoft.Json;
using NorveNex.DependencyServices;
using NorveNex.Models;
using NorveNex.Models.Employees;
using NorveNex.Models.Locations;
using NorveNex.Models.Messaging;
using NorveNex.Models.Headers;
using NorveNex.Models.Patients;
using NorveNex.Models.Security;
using NorveNex.Models.Security.MultiFactorAuthentication;
using NorveNex.Models.Settings;
using NorveNex.Models.Utility;
using NorveNex.UI.Messaging;
using NorveNex.UI.ReusableControls;
using Serilog;
using SkiaSharp;
using Telerik.XamarinForms.ConversationalUI;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static NorveNex.Models.Utility.RandomString;
using Location = NorveNex.Models.Locations.Location;

namespace NorveNex.UI
{
    public partial class MessagingScreen : EVVORIOThemedContentPage
    {
        async Task SendMessageAsync(bool containsAttachment, string messageContents, int? retryIndex = null)
        {
            await Task.Run(async () =>
            {
                var location = Location;
                var patientRecordID = PioneerRecordId;
                if (location != null && patientRecordID != null)
                {
                    string sourceMessageID = RandomString.GetString(RandomString.CharacterSetType.Hex, 32);

                    Attachment attachment = null;
                    if (containsAttachment)
                    {
                        attachment = new Attachment()
                        {
                            Data = messageContents,
                            Name = "Mobile_Message",
                            OccurrenceDate = DateTime.UtcNow
                        };
                    }

                    //Store this actual outbound message locally first
                    List<string> recipients = new List<string>() { Helpers.Settings.PatientPortal.PrimaryCareProviderEmployeeId };

                    string from = CreateSenderObject(location).PioneerRecordID.ToString();

                    if(messageContents.Contains("norvenex://changeemployee"))
                    {
                        messageContents = messageContents.Replace("norvenex://changeemployee", "").Trim();
                        if(!Enum.TryParse(messageContents, out Helpers.Settings.PatientPortal.FutureSelectableRecentTeamMemberTypes type))
                        {
                            Serilog.Log.Warning("Could not change the recent team members outbound as the value {MessageContents} was not a valid {Type}.", 
                                messageContents, 
                                typeof(Helpers.Settings.PatientPortal.FutureSelectableRecentTeamMemberTypes));
                            return;
                        }
                        
                        Device.BeginInvokeOnMainThread(delegate ()
                        {
                            Settings.PatientPortal.RecentTeamMembersAuthType = type;

                            if(type == Helpers.Settings.PatientPortal.FutureSelectableRecentTeamMemberTypes.HapiFhir)
                            {
                                Serilog.Log.Information("Beginning the process to allow the patient to select all employees outbound. They will want to select their PCP.");
                                _ = Navigation.PushAsync(new SelectPCP(async (s) => 
                                {
                                    string message = string.Empty;
                                    if (string.IsNullOrEmpty(Settings.PatientPortal.PrimaryCareProviderEmployeeId))
                                        message = AppResources.Messaging_Changed_Team_Authorization_All_No_PCP_Selected;
                                    else
                                        message = AppResources.Messaging_Changed_Team_Authorization_All_Pcp_Selected;

                                    SendMessageAsync(containsAttachment, message, retryIndex);
                                    return;
                                }));
                                return;
                            }

                            if(type == Helpers.Settings.PatientPortal.FutureSelectableRecentTeamMemberTypes.NorveNexAll)
                            {
                                Serilog.Log.Information("Allowing the patient to select all employees inbound. Sending an auto-message.");
                                SendMessageAsync(containsAttachment, AppResources.Messaging_Changed_Team_Authorization_All, retryIndex);
                                return;
                            }
                        });

                        return;
                    }

                    if(messageContents.StartsWith("norvenex://gettingcentralauthzcode"))
                    {
                        await Device.InvokeOnMainThreadAsync(CentralIdentity.BeginCentralizedAuthProcessAsync);
                        return;
                    }

                    var patientMessageAboutUser = new User()
                    {
                        DisplayName = GetPatientName(patientRecordID, new Guid(location.DataExchangeIdentifier)),
                        DataExchangeIdentifierID = new Guid(location.DataExchangeIdentifier),
                        PioneerRecordID = patientRecordID.ToString()
                    };

                    var patientRelationship = "Patient";

                    var patientRelatedPerson = Realms.Patient.GetIndirectRelationshipRealmObject(patientMessageAboutUser.PioneerRecordID, from);
                    if (patientRelatedPerson is not null)
                    {
                        patientRelationship += $" ({patientRelatedPerson.RelatedPersonRelationship})";
                    }
                    
                    var messageSent = Models.Messaging.Message.CreateOutboundMessage(sourceMessageID, 
                        from, 
                        patientRelationship, 
                        recipients, 
                        attachment, 
                        patientMessageAboutUser, 
                        location,
                        messageContents);

                    //Create a file group ID if this outbound message has an accompanying file
                    string fileGroupID = "";
                    if (attachment != null)
                    {
                        FileGroupIdentifier = RandomString.GetString(RandomString.CharacterSetType.Uppercase);
                        fileGroupID = FileGroupIdentifier;
                    }

                    #region MFA Requests via the token request flow
                    var patientShouldStartMultiFactorAuth = false;

                    //These lines of content are intended for an in-app action, not the end-user. As such, they do not need to be localized since they are in-band commands that
                    //can be parsed out in any possible locale.
                    const string patientResetAuthenticationCode = "norvenex://resetauthentication";
                    const string patientAcknowledgedNotificationCode = "norvenex://acknowledgednotification";

                    var shouldUnpairPatient = messageContents.Contains("norvenex://autounpair");

                    if (messageSent.MessageContent.Contains(patientResetAuthenticationCode))
                    {
                        if ((Application.Current as App).Config.AppRole == AppRole.Patient)
                            patientShouldStartMultiFactorAuth = true;

                        messageSent.MessageContent = messageSent.MessageContent.Replace(patientResetAuthenticationCode, "");
                    }
                    else if (messageSent.MessageContent.Contains(patientAcknowledgedNotificationCode))
                    {
                        if ((Application.Current as App).Config.AppRole == AppRole.Patient)
                            await MultiFactorAuthentication.AcknowledgeSoftwareTokenNotificationAsync();
                        messageSent.MessageContent = messageSent.MessageContent.Replace(patientAcknowledgedNotificationCode, "");
                    }
                    #endregion 

                    #region Encryption of the message
                    if (!string.IsNullOrEmpty(messageSent.MessageContent))
                    {
                        var useMockServer = Helpers.Settings.Testing.RandomErrorTestingEnabled;
                        var mockServer = MockMessageServer.Instance;
                        mockServer.patientRecordID = PioneerRecordId;

                        var messageEncrypt = "";
                        try
                        {
                            #region Production server
                            if (!useMockServer)
                            {
                                var messageBytesToEncrypt = System.Text.Encoding.UTF8.GetBytes(messageSent.MessageContent);
                                var messagingPublicKeyObj = NorveNex.Models.Settings.Location.GetLocationExtraSettingBytes(
                                    Location,
                                    ExtraSettingsKeys.PublicKeyForMessaging
                                );
                                if (messagingPublicKeyObj != null)
                                {
                                    //Extract the PublicKeyBlob and RSAParameters for the location
                                    var messagingPublicKeyString = Convert.ToBase64String((byte[])messagingPublicKeyObj);

                                    using var rsa = System.Security.Cryptography.RSA.Create();

                                    rsa.ImportRSAPublicKey(Convert.FromBase64String(messagingPublicKeyString), out _);
                                    var encMessageContent = rsa.Encrypt(messageBytesToEncrypt, System.Security.Cryptography.RSAEncryptionPadding.Pkcs1);
                                    messageEncrypt = Convert.ToBase64String(encMessageContent);
                                }
                                else
                                {
                                    still_make_evvorio_request = false;
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        loader.ToggleLoader(isBusy: false);
                                    });
                                    await Device.InvokeOnMainThreadAsync(async () =>
                                    {
                                        await DisplayAlert(AppResources.ErrorHeader, AppResources.ErrorExceptionMessage, AppResources.OkayButtonMessage);
                                    });
                                    messageSent = null;
                                    return;
                                }
                            }
                            #endregion
                            #region Mock server
                            else
                            {
                                //Extract the PublicKeyBlob and RSAParameters for the location
                                var messagingPublicKeyString = Convert.ToBase64String(mockServer.GetMessagingPublicKey());

                                using var rsa = System.Security.Cryptography.RSA.Create();
                                var messageBytesToEncrypt = System.Text.Encoding.UTF8.GetBytes(messageSent.MessageContent);

                                rsa.ImportRSAPublicKey(Convert.FromBase64String(messagingPublicKeyString), out _);
                                var encMessageContent = rsa.Encrypt(messageBytesToEncrypt, System.Security.Cryptography.RSAEncryptionPadding.Pkcs1);
                                messageEncrypt = Convert.ToBase64String(encMessageContent);
                            }
                            #endregion
                        }
                        catch (PathTooLongException e)
                        {
                            still_make_evvorio_request = false;
                            Serilog.Log.Fatal(e, "The message is unable to be sent as the path is too long - Maximum 260 characters. {PathTooLong_Path}", e.StackTrace);

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                CheckAndChangeSendButtonState(false);
                                await DisplayAlert(AppResources.MessagingScreen_Message_Too_Long_Title, AppResources.MessagingScreen_Message_Too_Long_Description, AppResources.Done);
                            });

                            return;
                        }
                        catch (Exception e)
                        {
                            still_make_evvorio_request = false;
                            Serilog.Log.Fatal(e, "Failed to encrypt outbound message. {MessageContents}, {PatientPioneerRecordID}, {DataExchangeIdentifierID}", messageSent.MessageContent, patientMessageAboutUser.PioneerRecordID, patientMessageAboutUser.DataExchangeIdentifierID);

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                CheckAndChangeSendButtonState(false);
                                await DisplayAlert(AppResources.ErrorHeader, AppResources.ErrorExceptionMessage, AppResources.OkayButtonMessage);
                            });

                            messageSent = null;
                            return;
                        }

                        messageSent.MessageContent = messageEncrypt;
                        Serilog.Log.Information("Encrypted the message being sent to be sent via the outbound sending queue.");
                    }

                    if (attachment != null && !string.IsNullOrEmpty(messageSent.AttachmentData))
                    {
                        var useMockServer = Helpers.Settings.Testing.RandomErrorTestingEnabled;
                        var mockServer = MockMessageServer.Instance;
                        mockServer.patientRecordID = PioneerRecordId;

                        var attachmentDataEncrypt = "";
                        try
                        {
                            // Production server 
                            if (!useMockServer)
                            {
                                var attachmentBytesToEncrypt = Convert.FromBase64String(messageSent.AttachmentData);
                                var messagingPublicKeyObj = NorveNex.Models.Settings.Location.GetLocationExtraSettingBytes(
                                    Location,
                                    ExtraSettingsKeys.PublicKeyForMessaging
                                );
                                if (messagingPublicKeyObj != null)
                                {
                                    //Extract the PublicKeyBlob and RSAParameters for the location
                                    var messagingPublicKeyString = Convert.ToBase64String((byte[])messagingPublicKeyObj);

                                    using var rsa = System.Security.Cryptography.RSA.Create();

                                    rsa.ImportRSAPublicKey(Convert.FromBase64String(messagingPublicKeyString), out _);
                                    var encAttachmentData = rsa.Encrypt(attachmentBytesToEncrypt, System.Security.Cryptography.RSAEncryptionPadding.Pkcs1);
                                    attachmentDataEncrypt = Convert.ToBase64String(encAttachmentData);
                                }
                                else
                                {
                                    still_make_evvorio_request = false;
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        loader.ToggleLoader(isBusy: false);
                                    });
                                    await Device.InvokeOnMainThreadAsync(async () =>
                                    {
                                        await DisplayAlert(AppResources.ErrorHeader, AppResources.ErrorExceptionMessage, AppResources.OkayButtonMessage);
                                    });
                                    return;
                                }
                            }
                            // Mock server
                            else
                            {
                                //Extract the PublicKeyBlob and RSAParameters for the location
                                var messagingPublicKeyString = Convert.ToBase64String(mockServer.GetMessagingPublicKey());

                                var attachmentBytesToEncrypt = Convert.FromBase64String(messageSent.AttachmentData);
                                using var rsa = System.Security.Cryptography.RSA.Create();

                                rsa.ImportRSAPublicKey(Convert.FromBase64String(messagingPublicKeyString), out _);
                                var encAttachmentData = rsa.Encrypt(attachmentBytesToEncrypt, System.Security.Cryptography.RSAEncryptionPadding.Pkcs1);
                                attachmentDataEncrypt = Convert.ToBase64String(encAttachmentData);
                            }
                        }
                        catch (PathTooLongException e)
                        {
                            still_make_evvorio_request = false;
                            Serilog.Log.Fatal(e, "The message is unable to be sent as the path is too long - Maximum 260 characters. {PathTooLong_Path}", e.StackTrace);

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                CheckAndChangeSendButtonState(false);
                                await DisplayAlert(AppResources.MessagingScreen_Message_Too_Long_Title, AppResources.MessagingScreen_Message_Too_Long_Description, AppResources.Done);
                            });

                            return;
                        }
                        catch (Exception e)
                        {
                            still_make_evvorio_request = false;
                            Serilog.Log.Fatal(e, "Failed to encrypt outbound attachment. {MessageContents}, {PatientPioneerRecordID}, {DataExchangeIdentifierID}", messageSent.AttachmentDataSize, patientMessageAboutUser.PioneerRecordID, patientMessageAboutUser.DataExchangeIdentifierID);

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                            CheckAndChangeSendButtonState(false);
                            await DisplayAlert(AppResources.ErrorHeader, AppResources.ErrorExceptionMessage, AppResources.OkayButtonMessage);
                            });

                            return;
                        }

                        messageSent.AttachmentData = attachmentDataEncrypt;
                        Serilog.Log.Information("Encrypted the attachment in the message being sent to be sent via the outbound sending queue.");
                    }
                    else
                    {
                        // Mocking messaging, then for whatever reason we can't send this message, then ensure we stop the send button's
                        // elapsed action.
                        CheckAndChangeSendButtonState(false);
                    }
                    #endregion

                    bool successfullySentMessage = true;
                    var user = CurrentUser;

                    //Send through EVVORIO
                    if (user != null)
                    {
                        //Encrypt the first instance of the message
                        var messageEncrypt = "";
                        var useMockServer = Helpers.Settings.Testing.RandomErrorTestingEnabled;
                        var mockServer = MockMessageServer.Instance;
                        mockServer.patientRecordID = PioneerRecordId;
                        try
                        {
                            if (!useMockServer)
                            {
                                var messageBytesToEncrypt = System.Text.Encoding.UTF8.GetBytes(messageContents);
                                var messagingPublicKeyObj = NorveNex.Models.Settings.Location.GetLocationExtraSettingBytes(
                                    Location,
                                    ExtraSettingsKeys.PublicKeyForMessaging
                                );
                                if (messagingPublicKeyObj != null)
                                {
                                    //Extract the PublicKeyBlob and RSAParameters for the location
                                    var messagingPublicKeyString = Convert.ToBase64String((byte[])messagingPublicKeyObj);

                                    using var rsa = System.Security.Cryptography.RSA.Create();

                                    rsa.ImportRSAPublicKey(Convert.FromBase64String(messagingPublicKeyString), out _);
                                    var encMessageContent = rsa.Encrypt(messageBytesToEncrypt, System.Security.Cryptography.RSAEncryptionPadding.Pkcs1);
                                    messageEncrypt = Convert.ToBase64String(encMessageContent);
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        loader.ToggleLoader(isBusy: false);
                                    });

                                    await Device.InvokeOnMainThreadAsync(async () =>
                                    {
                                        await DisplayAlert(AppResources.ErrorHeader, AppResources.ErrorExceptionMessage, AppResources.OkayButtonMessage);
                                    });

                                    return;
                                }
                            }
                            else
                            {
                                //Extract the PublicKeyBlob and RSAParameters for the location
                                var messagingPublicKeyString = Convert.ToBase64String(mockServer.GetMessagingPublicKey());

                                using var rsa = System.Security.Cryptography.RSA.Create();
                                var messageBytesToEncrypt = System.Text.Encoding.UTF8.GetBytes(messageContents);

                                rsa.ImportRSAPublicKey(Convert.FromBase64String(messagingPublicKeyString), out _);
                                var encMessageContent = rsa.Encrypt(messageBytesToEncrypt, System.Security.Cryptography.RSAEncryptionPadding.Pkcs1);
                                messageEncrypt = Convert.ToBase64String(encMessageContent);
                            }
                        }
                        catch (PathTooLongException e)
                        {
                            still_make_evvorio_request = false;
                            Serilog.Log.Fatal(e, "The message is unable to be sent as the path is too long - Maximum 260 characters. {PathTooLong_Path}", e.StackTrace);

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                            CheckAndChangeSendButtonState(false);
                            await DisplayAlert(AppResources.MessagingScreen_Message_Too_Long_Title, AppResources.MessagingScreen_Message_Too_Long_Description, AppResources.Done);
                            });

                            return;
                        }
                        catch (Exception e)
                        {
                            still_make_evvorio_request = false;
                            Serilog.Log.Fatal(e, "Failed to encrypt outbound message. {MessageContents}, {PatientPioneerRecordID}, {DataExchangeIdentifierID}", messageContents, patientMessageAboutUser.PioneerRecordID, patientMessageAboutUser.DataExchangeIdentifierID);

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                CheckAndChangeSendButtonState(false);
                                await DisplayAlert(AppResources.ErrorHeader, AppResources.ErrorExceptionMessage, AppResources.OkayButtonMessage);
                            });

                            return;
                        }

                        Serilog.Log.Information("Encrypted the message being sent via the remote transfer queue.");

                        //Form the contents of the contact array in the DataExchange
                        FormattableString contacts = $@"[{{""documentReference"": {{""encounter"": ""{PatientPortal.BaseUrl}/Encounter/{sourceMessageID}"", ""subject"": ""{PatientPortal.BaseUrl}/Patient/{patientRecordID}"", ""author"": ""{PatientPortal.BaseUrl}/Practitioner/{user.PioneerRecordID}""}}, ""content"": ""{messageEncrypt}""}}]";
                        string sendingContact = contacts.ToString();

                        //Add the attachment base64 encoded if it exists
                        if (attachment != null)
                        {
                            FormattableString attachmentContacts = $@",{{""attachment"": {{""byte64"": ""{attachment.Data}"", ""binaryDataType"": ""{attachment.DocumentType}"", ""documentReference"": {{""custodian"": ""{PatientPortal.BaseUrl}/Organization/{Location.Id}"", ""subject"": ""{PatientPortal.BaseUrl}/Patient/{patientRecordID}"", ""type"": ""Pioneer.CloudApi.Fhir.Model.DocumentReference"", ""id"": ""{sourceMessageID}"", ""author"": ""{PatientPortal.BaseUrl}/Practitioner/{user.PioneerRecordID}""}}, ""fileGroupGuid"": ""{fileGroupID}""}}}}]";
                            sendingContact = sendingContact.Substring(0, sendingContact.Length - 1) + attachmentContacts;
                        }
                        messageSent.SourceMessageId = sourceMessageID;

                        //Send the message and get back the associated path IDs returned from the Http Post
                        List<string> pathIdentifiers = new List<string>();
                        try
                        {
                            //If there is a mock server
                            if (useMockServer)
                            {
                                var mockResult = mockServer.AddMessageOnServer(fileGroupID, sourceMessageID, user.PioneerRecordID, "User Representation", patientRecordID.ToString(),
                                    patientRelationship, messageEncrypt, attachment != null, attachment?.DocumentType, attachment?.Data,
                                    "Wiremock Message", Location.DataExchangeIdentifier);
                                pathIdentifiers.Add(mockResult);
                                Serilog.Log.Information($@"Created an appointment on mock server with path ID {mockResult}.");
                            }
                            else
                                pathIdentifiers = await PrivacyExchange.OnPostAsync(sendingContact);
                        }
                        catch (PathTooLongException e)
                        {
                            still_make_evvorio_request = false;
                            Serilog.Log.Fatal(e, "The message is unable to be sent as the path is too long - Maximum 260 characters. {PathTooLong_Path}", e.StackTrace);

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                CheckAndChangeSendButtonState(false);
                                await DisplayAlert(AppResources.MessagingScreen_Message_Too_Long_Title, AppResources.MessagingScreen_Message_Too_Long_Description, AppResources.Done);
                            });

                            return;
                        }
                        catch (Exception e)
                        {
                            still_make_evvorio_request = false;
                            if (e.GetType() == typeof(StreamDownloadFailedException))
                            {
                                Serilog.Log.Warning("Failed to create outbound message. {MessageContents}, {PatientPioneerRecordID}, {DataExchangeIdentifierID}", sendingContact, patientMessageAboutUser.PioneerRecordID, patientMessageAboutUser.DataExchangeIdentifierID);
                                //Add the message to the queue to be tried again after the app is reopened
                                queue.Enqueue(messageSent);
                                App.CheckoutTimeoutIDs.Add(patientMessageAboutUser);
                            }
                            else
                            {
                                Serilog.Log.Fatal(e, "Failed to create outbound message. {MessageContents}, {PatientPioneerRecordID}, {DataExchangeIdentifierID}", sendingContact, patientMessageAboutUser.PioneerRecordID, patientMessageAboutUser.DataExchangeIdentifierID);
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    CheckAndChangeSendButtonState(false);
                                    await DisplayAlert(AppResources.ErrorHeader, AppResources.ErrorExceptionMessage, AppResources.OkayButtonMessage);
                                });
                            }

                            pathIdentifiers.Clear();
                            successfullySentMessage = false;
                        }

                        bool addMessage = true;
                        bool messageForResetOrUnpair = false;

                        //If messageSent appointment id != null AND there are no messages being sent 
                        if (pathIdentifiers.Count != 0 && messageContents != AppResources.MessagingScreen_Message_Send_Failure)
                        {
                            //Send the file accompanying the message to the Data Exchange Service (takes the generated FileGroupGuid as an identifier)
                            if (attachment != null)
                            {
                                try
                                {
                                    //Try to post the file and mark save the response 
                                    Serilog.Log.Information("The message's attachment is being sent via the remote transfer queue.");

                                    if (attachment.Data != null)
                                    {
                                        //If using mock message server
                                        if (useMockServer)
                                        {
                                            var mockResult = mockServer.AddAttachmentToMockServer(fileGroupID, sourceMessageID, user.PioneerRecordID, "User Representation", patientRecordID.ToString(),
                                                        patientRelationship, pathIdentifiers[0], attachment.Data, attachment.DocumentType);
                                            pathIdentifiers.Add(mockResult);
                                            Serilog.Log.Information($@"Created an attachment in mock server with path ID {mockResult}.");
                                        }
                                        else
                                        {
                                            var pathReturnObject = await PrivacyExchange.PostFileAsync(attachment.Data, attachment.DocumentType, fileGroupID);
                                            pathIdentifiers.Add(pathReturnObject);

                                            Serilog.Log.Information($@"Added Path: {pathReturnObject}.");
                                        }

                                    }
                                }
                                catch (System.Net.Http.HttpRequestException e)
                                {
                                    still_make_evvorio_request = false;
                                    Serilog.Log.Warning(e.InnerException, "A file could not be sent to the Data Exchange Service. {FileGroupGuid}.", fileGroupID);

                                    List<string> identifiers = new List<string>() { patientMessageAboutUser.DataExchangeIdentifierID.ToString() };
                                    try
                                    {
                                        //Report the error to the DES
                                        await PrivacyExchange.ReportSharedDataError(AppResources.AttachmentSendingError, identifiers);
                                    }
                                    catch
                                    {
                                        Serilog.Log.Error(e, $@"Report error to DES failed for {Enum.GetName(typeof(Helpers.Constants.Trace.Entities), Helpers.Constants.Trace.Entities.StandardMessage)}");
                                    }
                                }
                            }

                            //We have created the Message on the server and sent it over, save the sending appointments IDs locally.
                            string messageAppointmentID = "";
                            string fileAppointmentID = "";
                            if (pathIdentifiers.Count == 2 && pathIdentifiers[0] != null && pathIdentifiers[1] != null)
                            {
                                messageAppointmentID = pathIdentifiers[0];
                                fileAppointmentID = pathIdentifiers[1];
                            }
                            if (pathIdentifiers.Count == 1 && pathIdentifiers[0] != null)
                            {
                                messageAppointmentID = pathIdentifiers[0];
                            }
                            messageSent.OutboundPathIdentifier = messageAppointmentID;
                            messageSent.OutboundAttachmentPathIdentifier = fileAppointmentID;

                            //Add the message to the realm if it isn't a reset or unpair notification
                            if (!shouldUnpairPatient)
                            {
                                await Device.InvokeOnMainThreadAsync(() => RealmManager.AddOrUpdate(messageSent));

                                Serilog.Log.Information("The message was successfully added locally to the device.");
                                if (successfullySentMessage)
                                {
                                    addMessage = false;
                                }
                            }
                            else
                            {
                                messageForResetOrUnpair = true;
                            }
                        }
                        //We have NOT created the message on the server
                        else
                        {
                            //We do not create a reset notification on the server if processing outbound queue fails because we want to ensure the the mobile app requests know both the old pin AND the new pin on restore.

                            if (patientShouldStartMultiFactorAuth || shouldUnpairPatient)
                            {
                                await Device.InvokeOnMainThreadAsync(async () =>
                                {
                                    await DisplayAlert(AppResources.MessageAddError_Title, AppResources.MessageAddError, AppResources.Done);
                                });
                                return;
                            }
                            
                            //Otherwise, present an add message error telling the user this has failed
                            await Device.InvokeOnMainThreadAsync(async () =>
                            {

                                await DisplayAlert(AppResources.MessageAddError_Title, AppResources.MessageAddError, AppResources.Done);
                            });


                            //Default to containing key data requesting failures
                            var failureCase = Constants.DataFailureLogCases.StartingStateWithKeyDataFailures;

                            if (pathIdentifiers.Count == 0)
                                failureCase = Constants.DataFailureLogCases.MessageMetaDataFailedToCreate;

                            if (pathIdentifiers.Count > 0)
                                failureCase = Constants.DataFailureLogCases.ExceptionOccurredToRetry;

                            var failureCaseInfo = Constants.DataFailureLogCases.GetProperties(failureCase);
                            var failureCaseLogMessage = $@"Failed to create the message and/or attachment with path IDs {string.Join(",", pathIdentifiers)}. Falling to case {failureCaseInfo.name} with concole log message of {failureCaseInfo.consoleLog}.";

                            CrashReporting.SendCrashReport(new DataFailureLoggingException(failureCaseLogMessage));
                            //We also have the issue that the Pin changed so all of our key data requests were eroneously encrypted

                            //This ID represents the message that has been stored
                            messageSent = null;

                            messageForResetOrUnpair = true;

                            //Send the message to receive a new PIN, resulting in new key data requests being made so we can then return the plain text message database
                            _ = Task.Run(async () =>
                            {
                                if (successfullySentMessage)
                                    addMessage = false;
                                try
                                {
                                    await Device.InvokeOnMainThreadAsync(async () =>
                                    {
                                        await DependencyService.Get<IMessageQueueingService>().SendMessageAsync(AppResources.MessagingScreen_Message_Service_Outage_Remote_Message);
                                    });

                                }
                                catch (Exception exc)
                                {
                                    Serilog.Log.Fatal(exc, "We cannot be able to send the evvorio request {PCC_UserUri}", user != null ? $@"Practitioner/{user.PioneerRecordID}" : "n/a");
                                }
                            });
                        }

                        //Check to see if the patient should go into the reset or unpair process
                        if (patientShouldStartMultiFactorAuth || shouldUnpairPatient)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen();
                            });

                            //Case 1: Reseting authentication

                            if (patientShouldStartMultiFactorAuth)
                            {
                                var resetResult = await MultiFactorAuthentication.ResetAuthenticationAsync();

                                Serilog.Log.Information($@"{(patientShouldStartMultiFactorAuth ? "Reseting MFA Authentication" : "Unpairing the patient")}, success message sent at {DateTime.UtcNow.ToFileTimeUtc()}.");

                                try
                                {
                                    string messageAppointmentsJSON = string.Empty;
                                    bool resetAcknowledgedAttempts = false;
                                    int resetCount = 0;
                                    System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

                                    stopwatch.Start();

                                    do
                                    {
                                        //Poll for the response to the reset call every 5 seconds, resending the notification every two attempts and going for a max of 3 minutes
                                        //It seems through testing that these settings may actually be realistic for returning the response message
                                        await Task.Delay(5000);
                                        resetCount++;

                                        var setupComplete = await MultiFactorAuthentication.GetSetupCompleted();

                                        //We need to capture if the patient has gone to change their emergency pin before the notification is received back
                                        //Stop the loader
                                        if(!setupComplete)
                                        {
                                            still_make_evvorio_request = false;
                                            App.CheckoutTimeoutIDs.Clear();
                                            App.DateOfLastSABootstrapElement = default;

                                            Device.BeginInvokeOnMainThread(async () =>
                                            {
                                                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                                            });

                                            return;
                                        }

                                        if (!resetAcknowledgedAttempts && resetCount >= 2)
                                        {
                                            //App stops mock server so we will only resend notification in PROD
                                            MultiFactorAuthentication.CreateSoftwareTokenNotification(patientResetAuthenticationCode);
                                            resetAcknowledgedAttempts = true;
                                        }

                                        if (resetCount >= 36 ||
                                            (!string.IsNullOrEmpty(resetResult) && resetCount > 0 && Settings.Security.SoftwareTokenAcknowledged) ||
                                            (!string.IsNullOrEmpty(resetResult) && useMockServer && resetCount > 0))
                                        {
                                            if (Helpers.Settings.Security.SoftwareTokenAcknowledged)
                                            {
                                                still_make_evvorio_request = false;

                                                Device.BeginInvokeOnMainThread(async () =>
                                                {
                                                    await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                                                    await MultiFactorAuthentication.WipeAppForResetReAuthenticationAsync();
                                                });
                                                return;
                                            }

                                            //App stops mock server so we will only send the notification in PROD
                                            MultiFactorAuthentication.CreateSoftwareTokenNotification(patientResetAuthenticationCode);
                                            resetAcknowledgedAttempts = false;
                                            resetCount = 0;
                                        }

                                        messageAppointmentsJSON = JsonConvert.SerializeObject(useMockServer ? mockServer.GetAppointments() : await PrivacyExchange.GetAppointmentsAsync());
                                    } while (!messageAppointmentsJSON.Contains(resetResult) && (stopwatch.Elapsed.Minutes < 3));

                                    //Case A: A successful answer is returned
                                    if (messageAppointmentsJSON.Contains(resetResult) || useMockServer)
                                    {
                                        //After mock server has been reseponded once, it will stop accepting any messages so we need to clear it and start it again
                                        if (useMockServer)
                                        {
                                            mockServer.StopServer();
                                            mockServer.StartServer();
                                            mockServer.SimulateMockPairingConfirmed((Guid)PioneerRecordId, shouldUnpairPatient);
                                        }

                                        //Decode JSON received to JSON representation of C# object
                                        var jsonRoot = JsonConvert.DeserializeObject(messageAppointmentsJSON, typeof(object));

                                        Serilog.Log.Information($@"Completed the process to reset the authentication after the time {stopwatch.Elapsed.Minutes} and {stopwatch.Elapsed.Seconds} and then decoding the root JSON {jsonRoot} and the following JSON {JsonConvert.SerializeObject(jsonRoot)}.");

                                        try
                                        {
                                            //Decode the data
                                            bool doneProcessingAppointment = await ProcessDataAppointmentNotificationsAsync(jsonRoot, resetResult);

                                            still_make_evvorio_request = false;

                                            //In case case, we should be able to send the data off to the MFA service
                                            Device.BeginInvokeOnMainThread(async () =>
                                            {
                                                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                                                
                                                await MultiFactorAuthentication.WipeAppForResetReAuthenticationAsync();
                                                Serilog.Log.Information($@"Finished decoding the responses to the data notifications stating that the app was reset and had an answer to the result {resetResult}.");
                                            });

                                            return;
                                        }
                                        catch (Exception e)
                                        {
                                            still_make_evvorio_request = false;
                                            Device.BeginInvokeOnMainThread(async () =>
                                            {
                                                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                                                await MultiFactorAuthentication.WipeAppForResetReAuthenticationAsync();
                                            });
                                            return;
                                        }
                                    }
                                    //Case B: The answer had not been created within three minutes of resending the notification multiple times and there is no result to show
                                    else
                                    {
                                        still_make_evvorio_request = false;

                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            Serilog.Log.Fatal($@"The JSON for the mock server for a timeout for unpairing was {messageAppointmentsJSON}.");

                                            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                                            await DisplayAlert(AppResources.Update_Error_PinReset_TimeOut_Title,
                                                   AppResources.Update_Error_PinReset_TimeOut_Description,
                                                   AppResources.Okay);
                                        });
                                    }
                                }
                                catch (Exception e)
                                {
                                    still_make_evvorio_request = false;

                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                                    });

                                    Serilog.Log.Fatal(e, "Failed to reset authentication. {PatientPioneerRecordID}, {DataExchangeIdentifierID}", patientMessageAboutUser.PioneerRecordID, patientMessageAboutUser.DataExchangeIdentifierID);
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await DisplayAlert(AppResources.Update_Error_PinReset_TimeOut_Title, AppResources.Update_Error_PinReset_TimeOut_Description, AppResources.Okay);
                                    });
                                    return;
                                }
                            }

                            //Case 2: Unpairing the mobile user from the PCC
                            else
                            {
#if DEBUG
                                //Case A: Our test apps
                                var destroyResult = useMockServer ? MockMessageServer.Instance.StopServer() : await MultiFactorAuthentication.DestroyAuthenticationAsync();
#else
                                //Case B: Our prod app
                                var destroyResult = await MultiFactorAuthentication.DestroyAuthenticationAsync();
#endif

                                Serilog.Log.Information($@"Unpairing the mobile app from the PCC, success message sent at {DateTime.UtcNow.ToFileTimeUtc()} and we received result {destroyResult}.");

                                //It seems through testing that these settings may actually be realistic for returning the response message.
                                try
                                {
                                    string messageAppointmentsJSON = JsonConvert.SerializeObject(useMockServer ? mockServer.GetAppointmentJSONAfterUnpair() : await PrivacyExchange.GetAppointmentsAsync());
                                    bool resetAcknowledgedAttempts = false;
                                    int resetCount = 0;
                                    System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

                                    stopwatch.Start();

                                    do
                                    {
                                        //Poll for the response to the reset call every 5 seconds, resending the notification every two attempts and going for a max of 3 minutes
                                        //It seems through testing that these settings may actually be realistic for returning the response message
                                        await Task.Delay(5000);
                                        resetCount++;

                                        if (!resetAcknowledgedAttempts && resetCount >= 2)
                                        {
                                            //App stops mock server so we will only resend notification in PROD
                                            MultiFactorAuthentication.CreateSoftwareTokenNotification(patientAcknowledgedNotificationCode);
                                            resetAcknowledgedAttempts = true;
                                        }

                                        if (resetCount >= 36 ||
                                            (string.IsNullOrEmpty(destroyResult) && destroyResult == "" &&
                                            (resetCount > 0 && Settings.Security.SoftwareTokenAcknowledged) ||
                                            (resetCount > 0 && useMockServer)))
                                        {
                                            if (Helpers.Settings.Security.SoftwareTokenAcknowledged)
                                            {
                                                still_make_evvorio_request = false;

                                                Device.BeginInvokeOnMainThread(async () =>
                                                {
                                                    await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                                                });
                                                return;
                                            }

                                            //App stops mock server so we will only send the notification in PROD
                                            MultiFactorAuthentication.CreateSoftwareTokenNotification(patientAcknowledgedNotificationCode);
                                            resetAcknowledgedAttempts = false;
                                            resetCount = 0;
                                        }

                                        messageAppointmentsJSON = JsonConvert.SerializeObject(useMockServer ? mockServer.GetAppointmentJSONAfterUnpair() : await PrivacyExchange.GetAppointmentsAsync());
                                    } while ((!string.IsNullOrEmpty(messageAppointmentsJSON)) && (stopwatch.Elapsed.Minutes < 3));

                                    if (string.IsNullOrEmpty(messageAppointmentsJSON) || useMockServer)
                                    {
                                        try
                                        {
                                            Device.BeginInvokeOnMainThread(async () =>
                                            {
                                                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                                            });
                                            await MultiFactorAuthentication.WipeAppForResetReAuthenticationAsync(true);
                                            await EVVORIOPopup.Popup("Unpair Complete", "Pairing removed. Restarting app.",
                                                                                  ("Okay", 1));
                                            Serilog.Log.Information($@"Finished decoding the responses to the data notifications stating that the app was reset and had an answer to the result {destroyResult}.");

                                            //In case case, we should be able to send the data off to the MFA service
                                            still_make_evvorio_request = false;
                                            Device.BeginInvokeOnMainThread(async () =>
                                            {
                                                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                                                await MultiFactorAuthentication.WipeAppForResetReAuthenticationAsync(true);
                                            });
                                            return;
                                        }
                                        catch (Exception e)
                                        {
                                            still_make_evvorio_request = false;
                                            Device.BeginInvokeOnMainThread(async () =>
                                            {
                                                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                                                await MultiFactorAuthentication.WipeAppForResetReAuthenticationAsync(true);
                                            });
                                            return;
                                        }
                                    }
                                    //The answer had not been created within three minutes of resending the notification multiple times and there is no result to show
                                    else
                                    {
#if DEBUG
                                        //Just wipe out the data on the mock server if we should unpair non-bearer(withou deleting data locally).
                                        mockServer.StopServer();

                                        /* Development mode only */
                                        still_make_evvorio_request = false;
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                                            await MultiFactorAuthentication.WipeAppForResetReAuthenticationAsync(true);
                                        });

#else
                                        still_make_evvorio_request = false;

                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                                            await MultiFactorAuthentication.WipeAppForResetReAuthenticationAsync(true);
                                            await DisplayAlert(AppResources.Update_Error_PinReset_TimeOut_Title,
                                                       AppResources.Update_Error_PinReset_TimeOut_Description,
                                                       AppResources.Okay);
                                        });
#endif
                                    }
                                }
                                catch (Exception e)
                                {
                                    still_make_evvorio_request = false;

                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                                    });

                                    Serilog.Log.Fatal(e, "Failed to unpair. {PatientPioneerRecordID}, {DataExchangeIdentifierID}", patientMessageAboutUser.PioneerRecordID, patientMessageAboutUser.DataExchangeIdentifierID);
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await DisplayAlert(AppResources.Update_Error_PinReset_TimeOut_Title, AppResources.Update_Error_PinReset_TimeOut_Description, AppResources.Okay);
                                    });
                                    return;
                                }
                            }
                        }
                        else if (messageForResetOrUnpair == false && addMessage == true)
                        {
                            //Add the message to the queue to be tried again after the app is reopened
                            if (handleFailures)
                            {
                                //Within the failed context, there is at a retry index where we know that we were trying to retry this the nth time, and we should not change the last occurence date of our entry within the queue
                                if(retryIndex == null)
                                {
                                    still_make_evvorio_request = true;
                                    queue.Enqueue(CloneMessage(messageSent));
                                }
                            }
                            else
                            {
                                still_make_evvorio_request = true;
                                CreateMessageCheckoutTimeout(CloneMessage(messageSent), retryIndex);
                            }

                            //Display resending message to the user and add to queue
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                CheckAndChangeSendButtonState(false);
                                await DisplayAlert(AppResources.MessageAddError_Title, AppResources.MessageAddError, AppResources.Done);

                                if (handleFailures)
                                    await DependencyService.Get<IMessageQueueingService>().SendMessageAsync(AppResources.MessagingScreen_Message_Remote_Message);
                            });
                        }
                    }
                }
            });
        }
    }
}
