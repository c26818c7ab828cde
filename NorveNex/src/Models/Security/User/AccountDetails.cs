/*
 * Holds a user's account id, name, email address and security questions, with a constructor that
 * copies another instance.
 */
using System;
using System.Collections.Generic;

namespace NorveNex.Models.Security.User
{
    public class AccountDetails
    {
        public Guid UserID { get; set; }
        public string Username { get; set; }
        public string EmailAddress { get; set; }
        public IEnumerable<Registration.SecurityQuestionUserGID> SecurityQuestions { get; set; }


        /// <summary>
        /// GlobalUserID always returns UserID.
        /// </summary>
        public Guid GlobalUserID
        {
            get { return UserID; }
        }
        public AccountDetails() { }

        /// <summary>
        /// The copy is shallow: SecurityQuestions refers to the same sequence as the source, and a
        /// null source leaves every property at its default.
        /// </summary>
        public AccountDetails(AccountDetails acctDetails)
        {
            if (acctDetails != null)
            {
                this.UserID = acctDetails.UserID;
                this.Username = acctDetails.Username;
                this.EmailAddress = acctDetails.EmailAddress;
                this.SecurityQuestions = acctDetails.SecurityQuestions;
            }
        }
    }
}
