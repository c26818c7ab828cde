/*
 * Keeps the local Realm copy of the signed-in user's pharmacy messages in step with the server.
 * FetchAndSyncMessages drives a run: for each location where the user is a patient, it pulls new
 * messages (a full download, or only those newer than the newest stored one), then sends the ids
 * it already holds so the server can report deletions and updates. An alternate path loads older
 * messages for one patient. Every server reply passes through UpdateMessagesFor, which writes adds
 * and deletes to Realm, stamps the patient's last fetch time and refreshes the location's
 * recent-message setting. The messages each sync returns are then reported as delivered and
 * scanned in one Realm write, and the run ends by requesting employee details location by
 * location, with unsupported message bodies and attachments fetched along the way.
 */
using NorveNex.Models.Employees;
using NorveNex.Models.Locations;
using NorveNex.Models.Patients;
using NorveNex.Models.Security.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Serilog.Context;
using Realms;

namespace NorveNex.Models.Messaging
{
    public class MessagingManager
    {
        private readonly ISyncMessagesRequest _syncMessagesRequest;
        private readonly IEmployeeInfoRequest _employeeInfoRequest;
        private readonly IUpdatePatientMessagesDeliveredRequest _messagesDeliveredRequest;
        private readonly ILogger _logger;

        /// <summary>
        /// Each dependency is optional and falls back to the concrete request type or the global
        /// Serilog logger, so callers can pass substitutes without changing the sync logic.
        /// </summary>
        public MessagingManager(ISyncMessagesRequest syncMessagesRequest = null,
                                IEmployeeInfoRequest employeeInfoRequest = null,
                                IUpdatePatientMessagesDeliveredRequest messagesDeliveredRequest = null,
                                ILogger logger = null)
        {
            _syncMessagesRequest = syncMessagesRequest ?? new SyncMessagesRequest();
            _employeeInfoRequest = employeeInfoRequest ?? new EmployeeInfoRequest();
            _messagesDeliveredRequest = messagesDeliveredRequest ?? new UpdatePatientMessagesDeliveredRequest();
            _logger = logger ?? Log.Logger;
        }

        /// <summary>
        /// Returns null, after logging, when either id is the empty-GUID text; null or malformed
        /// ids are not caught by this check. Otherwise the flag picks a full download or an
        /// incremental update since the newest stored message.
        /// </summary>
        public async Task<SyncMessagesResponse> FetchRecentMessagesForPatient(string pioneerPersonId, string dataExchangeIdentifier, bool isFirstDownload)
        {
            if (pioneerPersonId == Guid.Empty.ToString() || dataExchangeIdentifier == Guid.Empty.ToString())
            {
                var details = (pioneerPersonId, dataExchangeIdentifier);
                _logger.Error("Failed to FetchRecentMessagesForPatient. Invalid Patient/Location Information: {Details}", details);
                return null;
            }

            SyncMessagesResponse response;
            if (!isFirstDownload)
            {
                response = await UpdateMessages(pioneerPersonId, dataExchangeIdentifier);
            }
            else
            {
                response = await FirstDownload(pioneerPersonId, dataExchangeIdentifier);
            }

            return response;
        }

        /// <summary>
        /// Returns (pioneerPersonId, dataExchangeIdentifier) pairs for patients whose messages
        /// changed; the list is empty when no user is logged in, and any uncaught failure is logged
        /// and whatever was collected so far is returned.
        /// </summary>
        public async Task<List<(string, string)>> FetchAndSyncMessages(string pioneerPersonIdNeedingOlderMsgs = null, 
                                                                      string dataExchangeIdentifierOfOlderMsgs = null, 
                                                                      bool returnJustPatientsWithNewMessages = false,
                                                                      DateTimeOffset? startDate = null)
        {
            var patientsWithChangedMessages = new List<(string, string)>();
            try
            {
                if(!(AccountManager.UserIsLoggedIn))
                    return new List<(string, string)>();

                List<List<MessageInfo>> groupsOfMessagesToAddOrUpdate = new List<List<MessageInfo>>();
                var employeesToUpdate = new List<Employee>();

                // Builds a map from each location id to its (PioneerPersonIDString,
                // NorveNexPatientIDString) pairs from stored PatientLocation rows; a repeated
                // location id would make Add throw, which the outer catch logs, returning an empty
                // list.
                List<string> allLocationDEIs = LocationManager.GetAllLocationsDEIs();
                List<PatientLocation> allPatientLocations = RealmManager.All<PatientLocation>().ToList();
                Dictionary<string, List<Tuple<string, string>>> allPatientsAtLocation = new Dictionary<string, List<Tuple<string, string>>>();
                foreach (var dei in allLocationDEIs)
                {
                    List<Tuple<string, string>> patients = allPatientLocations
                                                          .Where(pl => pl.DataExchangeIdentifierString == dei)
                                                          .Select(pl => new Tuple<string, string>(pl.PioneerPersonIDString, pl.NorveNexPatientIDString)).ToList();
                    allPatientsAtLocation.Add(dei, patients);

                }

                // The single-patient older-messages path runs only when both ids are given; if
                // just one is given, the call falls through to the full sync of every location.
                if (!string.IsNullOrEmpty(pioneerPersonIdNeedingOlderMsgs) && !string.IsNullOrEmpty(dataExchangeIdentifierOfOlderMsgs))
                {
                    if (IsMessageAddressedCorrectly(pioneerPersonIdNeedingOlderMsgs, dataExchangeIdentifierOfOlderMsgs))
                    {
                        // Historical messages are stored first, then the id-based sync reports
                        // what changed; only the sync reply feeds the delivered/attachment
                        // handling below.
                        await FetchHistoricalMessagesForPatient(pioneerPersonIdNeedingOlderMsgs, dataExchangeIdentifierOfOlderMsgs, startDate);
                        var response = await SyncMessagesForPatient(pioneerPersonIdNeedingOlderMsgs, dataExchangeIdentifierOfOlderMsgs);
                        if(response != null && response.MessagesToAddUpdate != null)
                        {
                            var listOfMessagesAddedOrUpdated = new List<MessageInfo>();
                            foreach (var m in response.MessagesToAddUpdate)
                            {
                                listOfMessagesAddedOrUpdated.Add(new MessageInfo { MessageID = m.MessageID, SenderMessageUserID = m.Sender.MessageUserID });
                            }
                            groupsOfMessagesToAddOrUpdate.Add(listOfMessagesAddedOrUpdated);
                        }
                    }
                }
                else
                {
                    foreach (var dataExchangeIdentifier in allLocationDEIs)
                    {
                        // Blank location ids are skipped, but a non-blank id that is not a valid
                        // GUID makes Guid.Parse throw, and the outer catch then ends the whole
                        // run.
                        if (!string.IsNullOrWhiteSpace(dataExchangeIdentifier))
                        {
                            // Locations where the logged-in user's own patient record is not
                            // registered are skipped entirely.
                            if (!Models.Patients.Patient.IsPatientAtLocation(AccountUser.Current?.NorveNexPatientID, Guid.Parse(dataExchangeIdentifier)))
                            {
                                continue;
                            }

                            foreach (var patient in allPatientsAtLocation[dataExchangeIdentifier])
                            {
                                var pioneerPersonId = patient.Item1;
                                var norveNexPatientId = patient.Item2;
                                // Patients whose id does not match the location's account-holder
                                // id are skipped, so in practice only the account holder's
                                // messages are synced at each location.
                                if (IsMessageAddressedCorrectly(pioneerPersonId, dataExchangeIdentifier))
                                {
                                    // A failure for one patient is logged and the loop moves on to
                                    // the next patient.
                                    try
                                    {
                                        var pat = Models.Patients.Patient.GetPatientByNorveNexPatientID(norveNexPatientId);
                                        if (pat == null) continue;
                                        // A patient whose last fetch time still equals the epoch
                                        // default, or who had a message deleted, gets a full first
                                        // download instead of an incremental update; a successful
                                        // first download clears the deleted flag in
                                        // UpdateMessagesFor.
                                        bool shouldFetch = pat.TimeOfLastMessageFetch.Equals(new DateTime(1970,1,1)) || pat.PatientHadMessageDeleted;
                                        var fetchResponse = await FetchRecentMessagesForPatient(pioneerPersonId, dataExchangeIdentifier, shouldFetch);
                                        // The sync runs after the fetch so the id list sent to the
                                        // server already includes what the fetch just stored.
                                        var syncResponse = await SyncMessagesForPatient(pioneerPersonId, dataExchangeIdentifier);

                                            if(syncResponse != null && syncResponse.MessagesToAddUpdate != null)
                                            {
                                                var messageIds = syncResponse.MessagesToAddUpdate?.Select(m => m.MessageID).ToList();
                                                var listOfMessagesAddedOrUpdated = new List<MessageInfo>();
                                                if (messageIds != null)
                                                {
                                                    foreach (var msgID in messageIds)
                                                    {
                                                        // Each returned id is reloaded from Realm; ids that
                                                        // are not found locally are dropped from the group.
                                                        var msg = Message.GetMessage(msgID.ToString(), true);
                                                        if(msg != null)
                                                        {
                                                            listOfMessagesAddedOrUpdated.Add(new MessageInfo { MessageID = msg.MessageID, SenderMessageUserID = msg.Sender.MessageUserID });
                                                        }
                                                    }
                                                }
                                                groupsOfMessagesToAddOrUpdate.Add(listOfMessagesAddedOrUpdated);
                                            }

                                            // With returnJustPatientsWithNewMessages, only fetched
                                            // additions count; otherwise deletions reported by the
                                            // sync count too. Example: fetch adds 0 and sync
                                            // deletes 2, so the patient is listed only when the
                                            // flag is false.
                                            if (fetchResponse != null && !fetchResponse.IsError)
                                            {
                                                if (returnJustPatientsWithNewMessages)
                                                {
                                                    if (fetchResponse.MessagesToAddUpdate?.Count > 0)
                                                    {
                                                        patientsWithChangedMessages.Add((pioneerPersonId, dataExchangeIdentifier));
                                                    }
                                                }
                                                else
                                                {
                                                    if (fetchResponse.MessagesToAddUpdate?.Count > 0 || syncResponse.MessagesToDelete?.Count > 0)
                                                    {
                                                        patientsWithChangedMessages.Add((pioneerPersonId, dataExchangeIdentifier));
                                                    }
                                                }
                                            }
                                    }
                                    catch (Exception ex)
                                    {
                                        var details = (pioneerPersonId, dataExchangeIdentifier);
                                        _logger.Error(ex,"Failed to FetchAndSyncMessages for a Patient, Details: {@Details}", details);
                                    }
                                }
                            }
                        }
                    }
                }

                

                // Each group is handled on its own: delivered reporting, then one Realm write to
                // classify its messages, then body and attachment downloads; empty groups are
                // skipped.
                foreach (var singleListOfMessagesAddedOrUpdated in groupsOfMessagesToAddOrUpdate)
                {
                    if (singleListOfMessagesAddedOrUpdated == null || singleListOfMessagesAddedOrUpdated.Count == 0)
                        continue;

                    await MarkMessagesAsDelivered(singleListOfMessagesAddedOrUpdated);

                    var unsupportedMessages = new List<Message>();
                    var messagesWithAttachments = new List<Message>();

                    // The classification happens inside a write transaction because CheckEmployee
                    // and the message lookups read Realm objects while the lists are built.
                    RealmManager.Write(() => {
                        foreach (var message in singleListOfMessagesAddedOrUpdated)
                        {
                             Message msgToInsertOrUpdate = Message.GetMessage(message.MessageID.ToString(), true);
                            if(msgToInsertOrUpdate != null)
                            {
                                //When there are more than 1 messages in the same thread, there might not be a sender (when sender is RxL) and therefore the 
                                //sender name on the more recent message could be from another conversation!
                                if (msgToInsertOrUpdate.SourceType != SourceType.NorveNexMobile && msgToInsertOrUpdate.SourceType != SourceType.SMS)
                                {
                                    CheckEmployee(msgToInsertOrUpdate, employeesToUpdate);
                                }

                                //Separate Unsupported Message from the rest - special handling required for these messages
                                if (!msgToInsertOrUpdate.IsSupported) 
                                {
                                    unsupportedMessages.Add(msgToInsertOrUpdate);
                                }

                                if (msgToInsertOrUpdate.Attachments != null && msgToInsertOrUpdate.Attachments.Count > 0)
                                {
                                    messagesWithAttachments.Add(msgToInsertOrUpdate);
                                }
                            }
                        }
                    });

                    // Unsupported messages are collected in the write above and their bodies are
                    // downloaded only after the transaction has closed.
                    await MessageBodyForUnsupportedMessagesRequest.DownloadMessageBodyForUnsupportedMessages(unsupportedMessages);

                    List<string> allMessageIdsForDownload = new List<string>();
                    foreach (var messageWithAttachment in messagesWithAttachments)
                    {
                        allMessageIdsForDownload.Add(messageWithAttachment.MessageID.ToString());
                    }
                    // Attachments are requested once per group, for the string ids of every
                    // message in that group that has at least one attachment.
                    AttachmentsRequest.GetAttachmentsFor(allMessageIdsForDownload);
                }

                List<Employee> employeesBasedOnLocation;
                if (allLocationDEIs != null)
                {
                    foreach (string locationDEI in allLocationDEIs)
                    {
                        if (string.IsNullOrWhiteSpace(locationDEI))
                            continue;

                        // Employees gathered from every group are split by location, and one
                        // request is sent per non-blank location even when its list is empty.
                        employeesBasedOnLocation = employeesToUpdate.Where(e => e.DataExchangeIdentifier == new Guid(locationDEI)).ToList();
                        var listOfEmployeesToUpdate = new List<EmployeeInfo>();
                        foreach (var em in employeesBasedOnLocation)
                        {
                            listOfEmployeesToUpdate.Add(new EmployeeInfo { DataExchangeIdentifier = em.DataExchangeIdentifier, EmployeeID = em.EmployeeID, ChangedOn = em.ChangedOn });
                        }
                        await _employeeInfoRequest.GetAndSaveEmployeeInfo(listOfEmployeesToUpdate, 160, 160);

                    }
                }
            }
            catch (Exception ex)
            {
                var details = (pioneerPersonIdNeedingOlderMsgs, dataExchangeIdentifierOfOlderMsgs, returnJustPatientsWithNewMessages, startDate);
                _logger.Error(ex, "Failed to FetchAndSyncMessages, Details: {@Details}", details);
            }
            return patientsWithChangedMessages;
        }

        private async Task<SyncMessagesResponse> UpdateMessages(string pioneerPersonId, string dataExchangeIdentifier)
        {
            //We are updating messages
            //Therefore we need to get a timestamp of the most recent message
            DateTime timeStampOfMostRecentMessage = new DateTime();
            // With a null or empty id, the timestamp stays DateTime's default and the request is
            // built with it.
            if (!string.IsNullOrEmpty(pioneerPersonId))
            {
                //Patient messages
                Message veryRecentMsg = RealmManager.Realm.All<Message>()
                                                             .ToList()
                                                             .Where(m => m.MessageAboutUsers.Any(u => u.PioneerRecordID.ToLower() == pioneerPersonId.ToLower()))
                                                             .OrderBy(m => m.ReceivedOnServer)
                                                             .ToList()
                                                             .LastOrDefault();
                if(veryRecentMsg != null && veryRecentMsg.ReceivedOnServer != null)
                {
                    // The server timestamp is converted to local time before being sent as the
                    // since-value.
                    timeStampOfMostRecentMessage = veryRecentMsg.ReceivedOnServer.Value.LocalDateTime;
                }
            } 
            SyncPatientMessagesRequestObject requestBody = SyncPatientMessagesRequestObject.CreateSyncPatientMessageRequestObject(dataExchangeIdentifier,
                                                                                                                                   pioneerPersonId, 
                                                                                                                                   true, 
                                                                                                                                   false,
                                                                                                                                   null,
                                                                                                                                   timeStampOfMostRecentMessage);

            return await UpdateMessagesFor(pioneerPersonId, dataExchangeIdentifier, requestBody);
        }

        private async Task<SyncMessagesResponse> FirstDownload(string pioneerPersonId, string dataExchangeIdentifier)
        {
            // Unlike UpdateMessages, no since-timestamp is passed, the fourth flag is true, and
            // isFirst lets a successful reply clear the patient's deleted-message flag.
            SyncPatientMessagesRequestObject requestBody = SyncPatientMessagesRequestObject.CreateSyncPatientMessageRequestObject(dataExchangeIdentifier, pioneerPersonId, true, true);
            return await UpdateMessagesFor(pioneerPersonId, dataExchangeIdentifier, requestBody, true);
        }

        private async Task<SyncMessagesResponse> UpdateMessagesFor(string pioneerPersonId, string dataExchangeIdentifier, SyncPatientMessagesRequestObject requestBody, bool isFirst = false)
        {
            // Every request path funnels through here, so the Realm update, fetch-time stamp and
            // location setting update happen for fetches, syncs and historical loads alike.
            SyncMessagesResponse response = await _syncMessagesRequest.Send(requestBody);
            UpdateRealmMessages(response.MessagesToDelete, response.MessagesToAddUpdate, pioneerPersonId);
            var p = Patients.Patient.GetPatient(pioneerPersonId, dataExchangeIdentifier);
            if (p != null)
            {
                RealmManager.Write(() =>
                {
                    // Stamping the fetch time moves the patient off the epoch default checked in
                    // FetchAndSyncMessages, so later runs use incremental updates.
                    p.TimeOfLastMessageFetch = DateTimeOffset.Now;
                    if (isFirst && !response.IsError) { p.PatientHadMessageDeleted = false; }
                });
            }

            // A location id that fails to parse silently skips the setting update.
            if (Guid.TryParse(dataExchangeIdentifier, out Guid deiG))
            {
                var location = Location.GetLocation(deiG);
                if (location != null)
                {
                    // The location's setting is written only when the server sends a non-null
                    // value that differs, avoiding a needless write.
                    if (response.XMostRecentMessagesSetting != null &&
                        response.XMostRecentMessagesSetting != location.XMostRecentMessagesSetting)
                    {
                        RealmManager.Write(() => location.XMostRecentMessagesSetting = response.XMostRecentMessagesSetting);
                    }
                }
            }
            return response;
        }

        private void UpdateRealmMessages(IList<Message> messagesToDelete, IList<Message> messagesToAddUpdate, string pioneerPersonId)
        {
            // A notification is raised only when something was removed or newly added; updates to
            // messages already stored stay silent. Example: 2 new and 1 updated message give one
            // notification carrying the patient id.
            bool sendNotification = false;

            if (messagesToDelete != null && messagesToDelete.Any())
            {
                foreach (var message in messagesToDelete)
                {
                    System.Diagnostics.Debug.WriteLine(message?.MessageID);
                    
                    // Messages the server asks to delete are removed only when they exist locally.
                    if (Message.GetMessage(message?.MessageID?.ToString(), false) != null)
                    {
                        RealmManager.Remove(message);
                        sendNotification = true;
                    }
                }
            }

            if (messagesToAddUpdate != null)
            {
                foreach (var message in messagesToAddUpdate)
                {
                    System.Diagnostics.Debug.WriteLine(message?.MessageID);
                    // Long message may create a reference or a copy of the message - 
                    // need to check if message should be persisted or if an update is necessary.
                    // If the Updated message is actually the same object as an object in the list of messages to Create,
                    // update the message directly and do not call the RealmManager

                    Message messageExisting = Message.GetMessage(message?.MessageID?.ToString(), false);
                    if (messageExisting != null)
                    {
                        // When the incoming object is the very instance already stored, it is
                        // already up to date, so AddOrUpdate is skipped.
                        if (message != messageExisting) //i.e. if they have different memory references
                        {
                            RealmManager.AddOrUpdate(message);
                        }
                    }
                    else
                    {
                        RealmManager.AddOrUpdate(message);
                        sendNotification = true;
                    }
                }
            }

            if (sendNotification)
            {
                ServiceRequests.MessageCenterSenderClass.Sender.SendMessageWithData("MessagesAddedOrDeleted", pioneerPersonId);
            }
        }

        private async Task<SyncMessagesResponse> SyncMessagesForPatient(string pioneerPersonId, string dataExchangeIdentifier)
        {
            // Returns null when the patient is not stored locally; callers treat that as nothing
            // to report.
            var p = Models.Patients.Patient.GetPatient(pioneerPersonId, dataExchangeIdentifier);

            if (p != null)
            {
                // The ids of all locally stored messages are sent so the server can reply with
                // which to delete and which to add or update.
                List<Message> allPatientMessages = p.GetMessages(pioneerPersonId, dataExchangeIdentifier);
                List<string> allMessageIds = new List<string>();
                foreach (Message message in allPatientMessages)
                {
                    allMessageIds.Add(message.MessageID.ToString());
                }
                SyncPatientMessagesRequestObject requestBody = SyncPatientMessagesRequestObject.CreateSyncPatientMessageRequestObject(dataExchangeIdentifier, pioneerPersonId, false, false,
                                                                    allMessageIds);

                return await UpdateMessagesFor(pioneerPersonId, dataExchangeIdentifier, requestBody);
            }

            return null;
        }

        private async Task<SyncMessagesResponse> FetchHistoricalMessagesForPatient(string pioneerPersonId, string dataExchangeIdentifier, DateTimeOffset? fetchStartingWith)
        {
            // fetchStartingWith is passed through as given, including null, alongside a default
            // DateTimeOffset in the since slot.
            SyncPatientMessagesRequestObject requestBody = SyncPatientMessagesRequestObject.CreateSyncPatientMessageRequestObject(dataExchangeIdentifier, pioneerPersonId, true, false, null, new DateTimeOffset(), fetchStartingWith);
            return await UpdateMessagesFor(pioneerPersonId, dataExchangeIdentifier, requestBody);
        }

        // This fun tracks down a weird occasional bug where a patient's message requests is being sent a DEI for a different patient.
        private bool IsMessageAddressedCorrectly(string pioneerPersonId, string dataExchangeIdentifier)
        {
            // The request object is built only to compare its PioneerPersonID with the account
            // holder's id for this location, case-insensitively; no request is sent.
            SyncPatientMessagesRequestObject requestBody = SyncPatientMessagesRequestObject.CreateSyncPatientMessageRequestObject(dataExchangeIdentifier, pioneerPersonId, true, false);
            var accountHolderPioneerRecord = Patients.Patient.GetAccountHolderPioneerPersonID(dataExchangeIdentifier);
            // No account holder stored for the location means the request is treated as
            // misaddressed.
            if (accountHolderPioneerRecord == null)
                return false;

            return accountHolderPioneerRecord.Value.ToString().ToLower() == requestBody.PioneerPersonID?.ToLower();
        }

        private void CheckEmployee(Message message, List<Employee> employeeList)
        {
            // Sender fields are read before any lookup; a sender id that is not a valid GUID makes
            // new Guid throw below, and the outer catch in FetchAndSyncMessages logs it and ends
            // the run.
            string employeeID = message.Sender.PioneerRecordID;
            string changedOn = message.Sender.ChangedOn;
            var deiId = message.Sender.DataExchangeIdentifierID;

            //Get Employee Details
            var employeeInRealm = RealmManager.Find<Employee>(employeeID);

            //if we already have this employee in Realm and the employee information has not changed, no need to persist Employee data again!
            if (employeeInRealm != null)
            {
                // A cached employee is left alone only when both ChangedOn values match and are
                // non-null.
                if (changedOn == employeeInRealm.ChangedOn && employeeInRealm.ChangedOn != null) //No need to update Realm Employee cache
                {
                    employeeList.Remove(employeeInRealm);
                    return;
                }
                else
                {
                    changedOn = null; //We need to clear this value or the WCF service will ignore the request for a fresh copy of employee information
                }
            }
            else
            {
                changedOn = null; //We need to clear this value or the WCF service will ignore the request for a fresh copy of employee information
            }

            //Avoid duplicates
            var employeeAlreadyAdded = employeeList.Find(e => e.EmployeeID == new Guid(employeeID));
            if (employeeAlreadyAdded == null)
            {
                employeeList.Add(new Employee()
                {
                    EmployeeID = new Guid(employeeID),
                    ChangedOn = changedOn, //Refresh the employee info.
                    DataExchangeIdentifier = deiId
                });
            }
        }

        private async Task MarkMessagesAsDelivered(List<MessageInfo> deliveredMessages)
        {
            // Results that are null or flagged as errors are logged with their status code, error
            // text and the message list; nothing is retried.
            var results = await _messagesDeliveredRequest.UpdatePatientMessagesDelivered(deliveredMessages);
            if (results == null || results.IsError)
            {
                var details = (statusCode: results?.StatusCode,
                               error: results?.ErrorMessage,
                               messages: deliveredMessages != null && deliveredMessages.Any() ? string.Join(", ", deliveredMessages) : "None");
                _logger.Error("Failed to mark messages as delivered, Details: {@Details}", details);

            }
        }
    }
}
