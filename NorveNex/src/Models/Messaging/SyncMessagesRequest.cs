/*
 * Synchronizes a patient's messages between the messaging service and the local Realm store, then
 * does follow-up work on what arrived. Every static sync path builds a
 * SyncPatientMessagesRequestObject and sends it through UpdateMessagesFor. UpdateMessagesFor posts
 * the body to the SyncPatientMessages endpoint, applies the returned deletes and additions to
 * Realm, and stamps the patient's last fetch time. FetchAndSyncMessages drives the whole cycle for
 * one patient or for every location: fetch, sync by stored IDs, mark delivered, then load message
 * bodies, attachments and sender employee details. Realm changes go through RealmManager.Write or
 * its add and remove helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using NorveNex.Models.Employees;
using NorveNex.Models.Headers;
using NorveNex.Models.Locations;
using NorveNex.Models.Patients;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.Models.Messaging
{
    
    /// <summary>
    /// Request definition for the SyncPatientMessages call. The instance members describe the HTTP
    /// call, and the static members run the sync workflows, each sending through a fresh instance.
    /// </summary>
    public class SyncMessagesRequest :ServiceRequest, ISyncMessagesRequest
    {
        /// <summary>
        /// Sends the given body as this request and returns the parsed response; unlike the static
        /// helpers it changes nothing in Realm.
        /// </summary>
        public Task<SyncMessagesResponse> Send(SyncPatientMessagesRequestObject body) =>
            ServiceRequestHandler.MakeServiceCall<SyncMessagesResponse>(this, body);

        public override string Url => MessagingNorveNex.BaseUrl + "/SyncPatientMessages";
        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method=> HttpMethod.Post;

        /// <summary>
        /// Builds a new JWT-authenticated header set on every access rather than keeping one.
        /// </summary>
        public override Dictionary<string, string> Headers =>
            new MessagingNorveNex(NorveNex.Models.Headers.MessagingNorveNex.AuthenticationType.JWT).Headers;




        /// <summary>
        /// Chooses between a full first download and an incremental update from the newest stored
        /// message. Both paths end in UpdateMessagesFor, so the Realm store is changed either way.
        /// </summary>
        public static async Task<SyncMessagesResponse> FetchRecentMessagesForPatient(string pioneerPersonId, string dataExchangeIdentifier, bool isFirstDownload = false)
        {
            SyncMessagesResponse response;
            if (isFirstDownload)
            {
                response = await FirstDownload(pioneerPersonId, dataExchangeIdentifier);
            }
            else
            {
                response = await UpdateMessages(pioneerPersonId, dataExchangeIdentifier);
                }

            return response;

        }

        /// <summary>
        /// Requests the first-download batch, then clears PatientHadMessageDeleted only when the
        /// call reported no error and the patient exists locally. A failed download leaves the flag
        /// set, so FetchAndSyncMessages chooses a first download again on its next pass.
        /// </summary>
        static async Task<SyncMessagesResponse> FirstDownload(string pioneerPersonId, string dataExchangeIdentifier)
        {
           // Looked up before the call so the flag can be cleared afterwards; may be null.
           var pat = Patient.GetPatient(pioneerPersonId, dataExchangeIdentifier);

            var requestObject = SyncPatientMessagesRequestObject.CreateSyncPatientMessageRequestObject(
                dataExchangeIdentifier, pioneerPersonId, isFirstDownloadOfMessages: true);


            var result = await UpdateMessagesFor(pioneerPersonId, dataExchangeIdentifier, requestObject);

            if (!result.IsError && pat != null)
            {
                RealmManager.Write(() =>
                {
                    pat.PatientHadMessageDeleted = false;
                });
            }

            return result;
        }

        /// <summary>
        /// Common path for every sync request: sends the body, applies the returned deletions and
        /// additions to Realm, records the fetch time, and copies the server's
        /// XMostRecentMessagesSetting onto the patient's location when it has changed.
        /// </summary>
        static async Task<SyncMessagesResponse> UpdateMessagesFor(string pioneerPersonId, string dataExchangeIdentifier, SyncPatientMessagesRequestObject requestBody)
        {
            var response = await ServiceRequestHandler.MakeServiceCall<SyncMessagesResponse>(new SyncMessagesRequest(), requestBody);
            // Runs before the patient lookup, so the store already reflects the response by the
            // time TimeOfLastMessageFetch is stamped.
            UpdateRealmMessages(response.MessagesToDelete, response.MessagesToAddUpdate, pioneerPersonId);

            var patient = Patient.GetPatient(pioneerPersonId, dataExchangeIdentifier);
            if (patient != null)
            {
                RealmManager.Write(() =>
                {
                    // FetchAndSyncMessages compares this value with a fixed date to decide on a
                    // first download, so setting it here moves the patient to incremental updates
                    // on later passes.
                    patient.TimeOfLastMessageFetch = DateTimeOffset.Now;
                });

                if (patient.DataExchangeIdentifier != null)
                {
                    // The match calls ToString on a Guid and compares the result with the
                    // patient's string identifier, and that comparison runs on the in-memory list
                    // rather than in the Realm query.
                    var all = RealmManager.All<Location>();
                    var locations = all.ToList();
                    Location location = locations.FirstOrDefault(l => l.DataExchangeIdentifier.ToString() == patient.DataExchangeIdentifier);

                    if (location != null && response.XMostRecentMessagesSetting != null)
                    {
                        // Writes only when the value differs, so an unchanged setting opens no
                        // write transaction.
                        if( location.XMostRecentMessagesSetting != response.XMostRecentMessagesSetting)
                        {
                            RealmManager.Write(() =>
                            {
                                location.XMostRecentMessagesSetting = response.XMostRecentMessagesSetting;
                            });
                        }
                    }
                }
            }

            return response;
        }




        /// <summary>
        /// Applies a response to Realm. A message is deleted only if it exists locally, an unknown
        /// message is added, and a known one is updated. The badge notification is sent once, at
        /// the end, and only when something was deleted or newly added; updates to existing
        /// messages do not trigger it. A null list is skipped, and a message without a MessageID is
        /// looked up with a null ID.
        /// </summary>
        static void UpdateRealmMessages(IList<Message> messagesToDelete, IList<Message> messagesToAddUpdate, string pioneerPersonId)
        {
            var needToRefreshBadge = false;
            if (messagesToDelete != null)
            {
                foreach (var message in messagesToDelete)
                {
                    // The lookup by ID decides whether the delete applies; a message absent from
                    // the store is ignored.
                    if (Message.GetMessage(message?.MessageID.HasValue == true
                                               ? message.MessageID.Value.ToString()
                                               : null, false) != null)
                    {
                        RealmManager.Remove(message);
                        needToRefreshBadge = true;
                    }
                }
            }

            if (messagesToAddUpdate != null)
            {
                foreach (var message in messagesToAddUpdate)
                {
                    var existingMessage = Message.GetMessage(message?.MessageID.HasValue == true
                                                                 ? message.MessageID.Value.ToString()
                                                                 : null, false);
                    if (existingMessage != null)
                    {
                        // If the incoming object is the very instance Realm already holds, there
                        // is nothing to write; a different instance with the same ID overwrites
                        // the stored one.
                        if (!ReferenceEquals(message, existingMessage))
                        {
                            RealmManager.AddOrUpdate(message);
                        }
                    }
                    else
                    {
                        RealmManager.AddOrUpdate(message);
                        needToRefreshBadge = true;
                    }
                }
            }

            if (needToRefreshBadge)
            {
                // Carries the person ID as its data; one notification covers all the changes made
                // in this call.
                MessageCenterSenderClass.Sender.SendMessageWithData("MessagesAddedOrDeleted", pioneerPersonId);
            }
        }

        /// <summary>
        /// Incremental sync that asks for messages from the newest ReceivedOnServer among stored
        /// messages about this person. Example: stored messages received at 09:00 and 11:30 sort to
        /// 11:30, which becomes the start date in local time. With an empty person ID, no matching
        /// messages, or a null ReceivedOnServer on the last one, the start date stays the default
        /// DateTime.
        /// </summary>
        static async Task<SyncMessagesResponse> UpdateMessages(string pioneerPersonId, string dataExchangeIdentifier)
        {
            var receivedOnServer = new DateTime();
            if (!string.IsNullOrEmpty(pioneerPersonId))
            {

                var all = RealmManager.Realm.All<Message>();
                var messages = all.ToList();
                // Person IDs are compared case-insensitively by lowering both sides. Sorting
                // ascending makes LastOrDefault the newest message.
                var messagesAboutUser = messages
                                        .Where(m => m.MessageAboutUsers.Any(u => u.PioneerRecordID.ToLower() == pioneerPersonId.ToLower()))
                                        .OrderBy(m => m.ReceivedOnServer).ToList();
                var lastMessageForUser = messagesAboutUser.LastOrDefault();
                if (lastMessageForUser?.ReceivedOnServer != null)
                {
                    receivedOnServer = lastMessageForUser.ReceivedOnServer.Value.LocalDateTime;
                }
            }

            var requestObject = SyncPatientMessagesRequestObject.CreateSyncPatientMessageRequestObject(
                dataExchangeIdentifier, pioneerPersonId, getXMostRecentMessagesForDateRange: true, isFirstDownloadOfMessages: false, startDate: receivedOnServer);

            return await UpdateMessagesFor(pioneerPersonId, dataExchangeIdentifier, requestObject);
        }

        /// <summary>
        /// Sends the IDs of every message the patient holds locally, with the date-range mode off,
        /// and UpdateMessagesFor applies whatever delete and add/update lists come back. Returns
        /// null, without sending any request, when the patient is not stored locally.
        /// </summary>
        public static async Task<SyncMessagesResponse> SyncMessagesForPatient(string pioneerPersonId, string dataExchangeIdentifier)
        {
            var patient = Patient.GetPatient(pioneerPersonId, dataExchangeIdentifier);
            if (patient != null)
            {
                var messages = patient.GetMessages(pioneerPersonId, dataExchangeIdentifier);
                var messageIDs = new List<string>();
                foreach (var message in messages)
                {
                    // A null MessageID becomes an empty string here, as Nullable ToString does.
                    messageIDs.Add(message.MessageID.ToString());
                }

                var requestObject = SyncPatientMessagesRequestObject.CreateSyncPatientMessageRequestObject(
                    dataExchangeIdentifier, pioneerPersonId, getXMostRecentMessagesForDateRange: false, isFirstDownloadOfMessages: false, messageIDList: messageIDs);
                return await UpdateMessagesFor(pioneerPersonId, dataExchangeIdentifier, requestObject);

            }
            return null;
        }
        /// <summary>
        /// Asks for the range from the minimum DateTimeOffset up to fetchStartingWith, which
        /// fetches messages older than that point. A null fetchStartingWith leaves the end date
        /// unset.
        /// </summary>
        public static async Task<SyncMessagesResponse> FetchHistoricalMessagesForPatient(string pioneerPersonId, string dataExchangeIdentifier, DateTimeOffset? fetchStartingWith)
        {
            var requestObject = SyncPatientMessagesRequestObject.CreateSyncPatientMessageRequestObject(
                dataExchangeIdentifier, pioneerPersonId, getXMostRecentMessagesForDateRange: true, isFirstDownloadOfMessages: false, startDate: new DateTimeOffset(), endDate: fetchStartingWith);
            return await UpdateMessagesFor(pioneerPersonId, dataExchangeIdentifier, requestObject);
        }

        /// <summary>
        /// Main sync cycle. With both older-message arguments set, it runs a historical fetch and a
        /// sync for that one patient; otherwise it walks every location and every person there.
        /// Returns the persons whose messages changed, or an empty list when nobody is logged in.
        /// startDate is used only as the historical end date.
        /// </summary>
        public static async Task<List<(string PioneerPersonID, string DataExchangeIdentifier)>> FetchAndSyncMessages(
                string pioneerPersonIdNeedingOlderMsgs = null, string dataExchangeIdentifierOfOlderMsgs = null,
            bool returnJustPatientsWithNewMessages = false, DateTimeOffset? startDate = null)
        {
            if (!AccountManager.UserIsLoggedIn)
            {
                return new List<(string PersonId, string DEI)>();
            }

            // Each inner list holds the messages that one sync response added or updated. The
            // groups are processed only after all fetching is done.
            var groupsOfMessagesToAddOrUpdate = new List<List<MessageInfo>>();
            var patientsWithChangedMessages = new List<(string PioneerPersonID, string DataExchangeIdentifier)>();
            var employeesToUpdate = new List<Employee>();

            if (!string.IsNullOrEmpty(pioneerPersonIdNeedingOlderMsgs) &&
                !string.IsNullOrEmpty(dataExchangeIdentifierOfOlderMsgs))
            {
                if (IsMessageAddressedCorrectly(pioneerPersonIdNeedingOlderMsgs, dataExchangeIdentifierOfOlderMsgs))
                {
                    await FetchHistoricalMessagesForPatient(pioneerPersonIdNeedingOlderMsgs, dataExchangeIdentifierOfOlderMsgs, startDate);
                    var syncResponse = await SyncMessagesForPatient(pioneerPersonIdNeedingOlderMsgs, dataExchangeIdentifierOfOlderMsgs);
                    if (syncResponse != null)
                    {
                        if (syncResponse.MessagesToAddUpdate != null)
                        {
                            var messageInfos = new List<MessageInfo>();
                            foreach (var message in syncResponse.MessagesToAddUpdate)
                            {
                                messageInfos.Add(new MessageInfo
                                {
                                    MessageID = message.MessageID,
                                    SenderMessageUserID = message.Sender.MessageUserID,
                                });
                            }

                            // Only the sync response's additions are grouped here; the historical
                            // fetch's own result is not collected, and this path never adds to
                            // patientsWithChangedMessages.
                            groupsOfMessagesToAddOrUpdate.Add(messageInfos);
                        }
                    }
                }
            }
            else
            {
                foreach (var locationDEI in LocationManager.GetAllLocationsDEIs())
                {
                    var primaryPatient = Patient.GetPrimaryPatientByDataExchangeIdentifierID(locationDEI);
                    // A location without a primary patient is skipped entirely.
                    if (primaryPatient != null)
                    {
                        var patients = LocationManager.GetLocationWithDataExchangeIdentifier(locationDEI).Persons;
                        var dataExchangeIdentifier = locationDEI;
                        var pioneerPersondIds = new List<string>();
                        foreach (var patient in patients)
                                {
                                    // Each person at the location is reduced to their pioneer ID
                                    // for this location before any requests are made.
                                    pioneerPersondIds.Add(patient.GetPioneerPersonID(locationDEI));
                                }


                        foreach (var pioneerPersondId in pioneerPersondIds)
                        {
                            if (IsMessageAddressedCorrectly(pioneerPersondId, dataExchangeIdentifier))
                            {
                                var patient = Patient.GetPatient(pioneerPersondId, dataExchangeIdentifier);
                                // A first download is chosen when the last fetch time still equals
                                // the fixed date in the code or a message was deleted for this
                                // patient. FirstDownload clears the deleted flag on success, and
                                // UpdateMessagesFor moves the fetch time on.
                                var isFirstDownload =
                                    patient.TimeOfLastMessageFetch.Equals(new DateTime(1970, 1, 1)) ||
                                    patient.PatientHadMessageDeleted;
                                var fetchResponse = await FetchRecentMessagesForPatient(pioneerPersondId, dataExchangeIdentifier,
                                    isFirstDownload);
                                var syncResponse = await SyncMessagesForPatient(pioneerPersondId, dataExchangeIdentifier);
                                if (syncResponse != null)
                                {
                                    if (syncResponse.MessagesToAddUpdate != null)
                                    {
                                        // IDs are re-read from Realm after the sync, so each
                                        // MessageInfo comes from the stored message and its
                                        // sender; an ID not found locally is dropped.
                                        var newMessageIDs = syncResponse.MessagesToAddUpdate?.Select(m => m.MessageID)
                                                                        .ToList();
                                        var messageInfos = new List<MessageInfo>();
                                        if (newMessageIDs != null)
                                        {
                                            foreach (var guid in newMessageIDs)
                                            {
                                                var newMessage = Message.GetMessage(guid.ToString(), true);
                                                if (newMessage != null)
                                                {
                                                    messageInfos.Add(new MessageInfo
                                                   {
                                                       MessageID = newMessage.MessageID,
                                                       SenderMessageUserID = newMessage.Sender.MessageUserID,
                                                   });
                                                }
                                            }
                                        }
                                        groupsOfMessagesToAddOrUpdate.Add(messageInfos);
                                    }
                                }

                                // A patient is reported only when the recent fetch succeeded. With
                                // returnJustPatientsWithNewMessages, only fetched additions count;
                                // otherwise fetched additions or sync deletions count. A null list
                                // makes the lifted comparison false, so it counts as no change.
                                if (!fetchResponse.IsError)
                                {
                                    if (returnJustPatientsWithNewMessages)
                                    {
                                        if (fetchResponse.MessagesToAddUpdate?.Count > 0)
                                        {
                                            patientsWithChangedMessages.Add((pioneerPersondId, dataExchangeIdentifier));
                                        }
                                    }
                                    else
                                    {
                                        if (fetchResponse.MessagesToAddUpdate?.Count > 0 ||
                                            syncResponse.MessagesToDelete?.Count > 0)
                                        {
                                            patientsWithChangedMessages.Add((pioneerPersondId, dataExchangeIdentifier));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Handles each group in turn: marks its messages delivered, inspects the stored copies
            // inside one write transaction, then fetches bodies and attachments. Empty or null
            // groups are skipped.
            foreach (var singleListOfMessagesAddedOrUpdated in groupsOfMessagesToAddOrUpdate)
            {
                if (singleListOfMessagesAddedOrUpdated == null || singleListOfMessagesAddedOrUpdated.Count <= 0)
                {
                    continue;
                }

                await UpdatePatientMessagesDeliveredRequest.UpdatePatientMessagesDelivered(singleListOfMessagesAddedOrUpdated);
                var unsupportedMessages = new List<Message>();
                var messagesWithAttachments = new List<Message>();
                RealmManager.Write(() =>
                {
                    foreach (var messageInfo in singleListOfMessagesAddedOrUpdated)
                    {
                        var message = Message.GetMessage(messageInfo.MessageID.ToString(), true);
                        if(message == null)
                        {
                            continue;
                        }
                        // A message whose source is NorveNexMobile or SMS does not queue its
                        // sender for an employee refresh.
                        if (message.SourceType != SourceType.NorveNexMobile &&
                            message.SourceType != SourceType.SMS)
                        {
                            CheckEmployee(message, employeesToUpdate);
                        }
                        if (!message.IsSupported)
                        {
                            unsupportedMessages.Add(message);
                        }
                        if (message.Attachments != null && message.Attachments.Count > 0)
                        {
                            messagesWithAttachments.Add(message);
                        }
                    }
                });

                await MessageBodyForUnsupportedMessagesRequest.DownloadMessageBodyForUnsupportedMessages(unsupportedMessages);

                var messageIDsWithAttachments = new List<string>();
                foreach (var message in messagesWithAttachments)
                {
                    messageIDsWithAttachments.Add(message.MessageID.ToString());
                }
                // Attachments are requested by message ID string for every message in the group
                // that has any.
                AttachmentsRequest.GetAttachmentsFor(messageIDsWithAttachments);
            }

            // Queued employees are sent per location, filtered by matching DataExchangeIdentifier.
            // A blank location DEI is skipped before it reaches the Guid constructor, which throws
            // on text it cannot parse.
            var dataExchangeIdentifiers = LocationManager.GetAllLocationsDEIs();
            if (dataExchangeIdentifiers != null)
            {
                foreach (var locationDEI in dataExchangeIdentifiers)
                {
                    if (string.IsNullOrWhiteSpace(locationDEI))
                        continue;
                    var employeesWithSameDEI = employeesToUpdate.Where(e => e.DataExchangeIdentifier == new Guid(locationDEI)).ToList();
                    var employeeInfo = new List<EmployeeInfo>();
                    foreach (var employee in employeesWithSameDEI)
                    {
                        employeeInfo.Add(new EmployeeInfo
                        {
                            DataExchangeIdentifier = employee.DataExchangeIdentifier,
                            EmployeeID = employee.EmployeeID,
                            ChangedOn = employee.ChangedOn
                        });
                    }
                    // Called for every non-blank location, even when no employees match and the
                    // list is empty.
                    await EmployeeInfoRequest.GetAndSaveEmployeeInfo(employeeInfo, 160, 160);
                }
            }

            return patientsWithChangedMessages;
        }

        /// <summary>
        /// Returns false when the location has no stored primary patient. It also returns false
        /// when that patient's pioneer ID differs from the PioneerPersonID in a request object
        /// built for the same arguments.
        /// </summary>
        static bool IsMessageAddressedCorrectly(string pioneerPersonId, string dataExchangeIdentifier)
        {
            var messageSyncInfo = SyncPatientMessagesRequestObject.CreateSyncPatientMessageRequestObject(
                dataExchangeIdentifier, pioneerPersonId, getXMostRecentMessagesForDateRange: true, isFirstDownloadOfMessages: false);
            var primaryPatient = Patient.GetPrimaryPatientByDataExchangeIdentifierID(dataExchangeIdentifier);
            if (primaryPatient == null)
            {
                return false;
            }

            if (primaryPatient.GetPioneerPersonID(dataExchangeIdentifier) != messageSyncInfo.PioneerPersonID)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Queues the sender of a message for an employee-info refresh. If a stored employee's
        /// ChangedOn is non-null and equals the sender's, Remove is called on the list with that
        /// stored object and the method returns. Otherwise a new Employee is queued once per
        /// EmployeeID, always with a null ChangedOn and with the sender's DataExchangeIdentifier.
        /// </summary>
        static void CheckEmployee(Message message, List<Employee> employeeList)
        {
            var employeeID = message.Sender.PioneerRecordID;
            var changedOn = message.Sender.ChangedOn;
            var dei = message.Sender.DataExchangeIdentifierID;
            var emp = RealmManager.Find<Employee>(employeeID);

            if (emp != null)
            {
                if (changedOn == emp.ChangedOn && emp.ChangedOn != null)
                {
                    employeeList.Remove(emp);
                    return;
                }
                changedOn = null;
            }

            else
            {
                changedOn = null;
            }

            // The list is shared across all groups in FetchAndSyncMessages, so a sender seen in
            // several messages is queued once. The sender's PioneerRecordID must parse as a Guid.
            if (employeeList.Find(e => e.EmployeeID == new Guid(employeeID)) == null)
            {
                employeeList.Add(new Employee()
                {
                    EmployeeID = new Guid(employeeID),
                    ChangedOn = changedOn,
                    DataExchangeIdentifier = dei
                });
            }
        }
    }

    
}
