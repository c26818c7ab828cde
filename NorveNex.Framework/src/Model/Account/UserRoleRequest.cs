/*
 * Carries an optional global user ID and a list of AccountRoleType roles.
 */
using System;
using System.Collections.Generic;

namespace NorveNex.Framework.Model.Account
{
    public class UserRoleRequest
    {
        public Guid? GlobalUserID { get; set; }
        public List<AccountRoleType> Roles { get; set; }
    }
}
