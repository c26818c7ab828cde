/*
 * Reports two kinds of message status to the messaging service: which messages reached this device
 * and which were read. Both are POST requests with JWT headers, rebuilt on every access, and share
 * one body shape: an updatesGathered flag, the message info list and the device information. The
 * read path turns messages into ID pairs and calls the service only with internet access. On
 * success it writes Read status to each matching local Realm record, then sets the badge to the
 * remaining unread count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

using NorveNex.DependencyServices;
using NorveNex.Models.Device;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.Models.Messaging
{
#region UpdatePatientMessagesDelivered
	/// <summary>
	/// Passes the given list straight through to the delivered endpoint, with no connectivity check
	/// and no change to local records.
	/// </summary>
	public class UpdatePatientMessagesDeliveredRequest : ServiceRequest, IUpdatePatientMessagesDeliveredRequest
	{
		Task<UpdatePatientMessagesDeliveredResponse> IUpdatePatientMessagesDeliveredRequest.UpdatePatientMessagesDelivered(List<MessageInfo> messagesThatWereAddedOrUpdated) =>
			UpdatePatientMessagesDelivered(messagesThatWereAddedOrUpdated);

		/// <summary>
		/// Url of our service request
		/// </summary>
		public override string Url => MessagingNorveNex.BaseUrl + "/UpdatePatientMessagesDelivered";

		/// <summary>
		/// Safe version of url, only called in logging
		/// </summary>
		public override string LogFriendlyUrl => Url;

		/// <summary>
		/// Http method for this request
		/// </summary>
		public override HttpMethod Method => HttpMethod.Post;

		/// <summary>
		/// Http headers for this request
		/// </summary>
		public override Dictionary<string, string> Headers => new MessagingNorveNex(MessagingNorveNex.AuthenticationType.JWT).Headers;

		/// <summary>
		/// Makes the service call sending message info from this device.
		/// </summary>
		/// <param name="messagesThatWereAddedOrUpdated">Message info.</param>
		public static async Task<UpdatePatientMessagesDeliveredResponse> UpdatePatientMessagesDelivered(List<MessageInfo> messagesThatWereAddedOrUpdated) =>
		await ServiceRequestHandler.MakeServiceCall<UpdatePatientMessagesDeliveredResponse>(
			new UpdatePatientMessagesDeliveredRequest(), new
			{
				updatesGathered = true,
				messageInfo = messagesThatWereAddedOrUpdated,
                DeviceInformation = DeviceInformation.Instance
			}
		);
	}
#endregion

#region UpdatePatientMessagesRead
	public class UpdatePatientMessagesReadResponse : BaseResponse
	{
		public bool Successful { get; set; }
	}

	public class UpdatePatientMessagesReadRequest : ServiceRequest
	{
		/// <summary>
		/// Url of our service request
		/// </summary>
		public override string Url => MessagingNorveNex.BaseUrl + "/UpdatePatientMessagesRead";

		/// <summary>
		/// Safe version of url, only called in logging
		/// </summary>
		public override string LogFriendlyUrl => Url;

		/// <summary>
		/// Http method for this request
		/// </summary>
		public override HttpMethod Method => HttpMethod.Post;

		public override Dictionary<string, string> Headers => new MessagingNorveNex(MessagingNorveNex.AuthenticationType.JWT).Headers;

		/// <summary>
		/// Makes the service call sending message info from this device.
		/// </summary>
		/// <param name="messages">Messages that were read.</param>
		public async static Task<UpdatePatientMessagesReadResponse> UpdatePatientMessagesRead(IList<Message> messages)
		{
			// Only the message ID and the sender's user ID are sent, so every message needs a
			// non-null Sender or this projection throws before any call is made.
			var fixedMessageList = messages.Select(message => new MessageInfo { MessageID = message.MessageID, SenderMessageUserID = message.Sender.MessageUserID }).ToList();
			UpdatePatientMessagesReadResponse updatePatientMessagesReadResult;

			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				updatePatientMessagesReadResult =
					await ServiceRequestHandler.MakeServiceCall<UpdatePatientMessagesReadResponse>(
						new UpdatePatientMessagesReadRequest(),
						new
						{
							updatesGathered = true,
							messageInfo = fixedMessageList,
							DeviceInformation = DeviceInformation.Instance
						});

				// Returning here leaves local messages unread and the badge unchanged, so a failed
				// report doesn't make local state disagree with the server.
				if (updatePatientMessagesReadResult.IsError)
				{
					return updatePatientMessagesReadResult;
				}

                // Each ID is looked up again in the local store by its string form, and lookups
                // that return null are skipped rather than written.
                foreach (var fixedMessage in fixedMessageList.Select(msg => Message.GetMessage(msg.MessageID?.ToString(), true)).Where(message => message != null))
				{
					RealmManager.Write(() =>
						{
							fixedMessage.StatusType = StatusType.Read;
						});
				}

				// The count is taken after the writes, so the badge excludes the messages just
				// marked read.
				var unreadMessagesCount = Message.GetPatientUnreadMessages().Count();
				DependencyService.Get<INotificationBadgeManager>().SetBadgeNumber(unreadMessagesCount);
			}
			else
			{
				// Offline, no service call is made and local status stays as it was.
				updatePatientMessagesReadResult = new UpdatePatientMessagesReadResponse
				{
					Successful = false
				};
			}

			return updatePatientMessagesReadResult;
		}
	}
	#endregion
}
