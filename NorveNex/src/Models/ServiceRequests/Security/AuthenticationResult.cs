/*
 * Holds the service's login reply: tokens, session and user data, account-state flags and a
 * user-facing message. Its ErrorMessage override lets that message take precedence over the base
 * error text when the call failed.
 */
using NorveNex.Framework;
using NorveNex.Models.Security.User;
using System;

namespace NorveNex.Models.ServiceRequests.Security {
	public class AuthenticationResult : BaseResponse {
		public ServiceResult ResultCode { get; set; }
		public string UserMessage { get; set; }
		public string Token { get; set; }
		public string RefreshToken { get; set; }

		/// <summary>
		/// Read-only alias for Token.
		/// </summary>
		public string AccessToken => Token;

		public string UserSessionID { get; set; }
		public string GlobalUserID { get; set; }
		public AccountUser UserData { get; set; }
		public DateTime UserBornOn { get; set; }

		public bool IsGlobalIDUsernameNotInUse { get; set; }
		public bool IsUsernameValidForGlobalID { get; set; }
		public string AuthenticationLocationID { get; set; }

		public string ConfirmEmailNonAuth { get; set; }
		public bool Succeeded { get; set; }

		/// <summary>
		/// Only checks for null. The contents of UserData are not validated.
		/// </summary>
		public bool IsUserDataValid => UserData != null;

		public override string ErrorMessage {
			get {
				// UserMessage wins only when the response is an error and the message has visible
				// characters. Otherwise the base error text is returned.
				if (IsError && !String.IsNullOrWhiteSpace (UserMessage)) {
					return UserMessage;
				} // else
				return base.ErrorMessage;
			}
		}
	}
}
