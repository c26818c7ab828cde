/*
 * Extends UserResult with a nullable session identifier and adds nothing else to the user data it
 * inherits.
 */
using System;
using NorveNex.Framework.Attributes;
using NorveNex.Framework.Model.Auth;
using NorveNex.Framework.Model.General;

namespace NorveNex.Framework.Model.Account
{
    public class UserLogin : UserResult
    {
        public Nullable<Guid> SessionID { get; set; }
    }
}
