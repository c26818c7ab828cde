using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using NorveNex.Models.ServiceRequests;
using Xamarin.Essentials;
using NorveNex.Framework;

namespace NorveNex.Models.Messaging
{
    public class CreatePatientMessageResponse : BaseResponse
    {
        /// <summary>
        /// This is the GUID from the the Messages table on the messaging server. (Not the RowIdentifierGUID).
        /// This can be a convenient reference for troubleshooting with the messaging teams.
        /// </summary>
        /// <value>The message identifier.</value>
        public string MessageID { get; set; }

        /// <summary>
        /// GUID of the SMS message sent to the customer by the messaging system.
        /// This can be a convenient reference for troubleshooting with the messaging teams
        /// or the twilio sms teams.
        /// </summary>
        /// <value>The sms message identifier.</value>
        public string SmsMessageID { get; set; }

        /// <summary>
        /// Can the system send an SMS to the customer? (This property does not indicate whether it actually
        /// did send one, in some cases the server won't send one even if the value is true).
        /// </summary>
        /// <value>The sms status.</value>
        public int? SmsStatus { get; set; }

        /// <summary>
        /// Does the aggregator have an App associated with the phone number? It would
        /// not have an app if: (1) the customer had not installed an app, or if (2) the customer had not registered
        /// the particular app that is being messaged in this POST.
        /// </summary>
        /// <value><c>true</c> if patient has app; otherwise, <c>false</c>.</value>
        public bool PatientHasApp { get; set; }

        /// <summary>
        /// A value indicating whether this instance is patient has push notifications enabled. It is true
        /// if the first two conditions are meet:
        /// (1) The message type indicated that we want a push,
        /// (2) the app is enabled for pushes. The "enabled" is currently not toggled on and off. In the future
        /// if more logic is added to the server then this will be false then some of the time.
        /// (3) The registration has a device token because that is and was necessary to send a push
        /// </summary>
        public bool PatientHasPushNotificationsEnabled { get; set; }

        public string UserErrorMessage { get; set; }

        public string UserWarningMessage { get; set; }

        public string PhoneNumberLookupInformation { get; set; }

        public string PhoneNumberUsedForSms { get; set; }

        public string PhoneNumberUsedForVoice { get; set; }

        public bool PatientIsLoggedOut { get; set; }

        //it appears that we do not currently send this back to the client, however, the server process does send this value to us
        public List<Guid> AttachmentIds { get; set; }


        //same for this, we do not send this back so we dont have to worry about parsing the protocol buffer on the client
        public string SourceMessageID { get; set; }
    }
}
