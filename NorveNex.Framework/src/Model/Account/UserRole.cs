using System;
using NorveNex.Framework.Extensions;

namespace NorveNex.Framework.Model.Account
{
    /*
        * BE SURE TO KEEP THE LIST OF PROPERTIES IN THE CLONE METHOD UP TO DATE
        * (RIGHT CLICK + Source Actions + GENERATE A CLONE METHOD)
        */
    public class UserRole : ICloneable
    {
        public AccountRoleType Type { get; set; }
        public string Name { get; set; }

        public UserRole() { }

        public UserRole(UserRole source)
        {
            Type = source.Type;
            Name = source.Name;
        }

        public UserRole(AccountRoleType type, string name)
        {
            Type = type;
            Name = name;
        }

        public object Clone()
        {
            return new UserRole(this);
        }
    }
}
