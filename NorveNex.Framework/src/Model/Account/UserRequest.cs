/*
 * Carries the user name, first and last names, email and phone that a caller supplies for a user,
 * as plain strings with no validation.
 */
using System;
using NorveNex.Framework.Attributes;
using NorveNex.Framework.Model.Auth;
using NorveNex.Framework.Model.General;

namespace NorveNex.Framework.Model.Account
{
    public class UserRequest
    {
        public String UserName { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String Email { get; set; }
        public String Phone { get; set; }
    }
}
