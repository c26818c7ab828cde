/*
 * Holds an account's user ID, username, email and the security questions tied to it, with a copy
 * constructor for duplicating a record.
 */
using System;
using System.Collections.Generic;

namespace NorveNex.Models.Registration
{
    public class AccountDetails
    {
        public Guid UserID { get; set;}

        public string Username { get; set; }

        public string EmailAddress { get; set; }

        public IEnumerable<SecurityQuestionUserGID> SecurityQuestions { get; set; }

        /// <summary>
        /// Read-only alias of UserID with no backing field of its own, so it always returns
        /// whatever UserID holds.
        /// </summary>
        public Guid GlobalUserID
        {
            get { return UserID; }
        }

        public AccountDetails()
        {
        }
        /// <summary>
        /// Copies field by field, so the SecurityQuestions sequence is shared by reference rather
        /// than duplicated, and a null argument throws.
        /// </summary>
        public AccountDetails(AccountDetails acctDetails)
        {
            this.UserID = acctDetails.UserID;
            this.Username = acctDetails.Username;
            this.EmailAddress = acctDetails.EmailAddress;
            this.SecurityQuestions = acctDetails.SecurityQuestions;
        }
    }
}
