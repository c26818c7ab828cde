using System.Reflection;
using Realms;
using NorveNex.Models.Extensions;

namespace NorveNex.Models.Patients
{
    [Preserve(AllMembers = true)]
    public class HealthcareTeamMember : RealmObject, IReflectableType
    {
        /// <summary>
        /// The healthcare team member’s specialty or role
        /// </summary>
        [Preserve]
        public string Title { get; set; }

        /// <summary>
        /// The healthcare team member’s phone number
        /// </summary>
        [Preserve]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// The healthcare team member’s extension
        /// </summary>
        [Preserve]
        public string Extension { get; set; }

        /// <summary>
        /// Returns the phone number in a formatted string
        /// </summary>
        /// <value>The display phone number.</value>
        public string DisplayPhoneNumber
        {
            get
            {
                return Extension == null ? PhoneNumber.ToFormattedPhone() : PhoneNumber.ToFormattedPhone() + " Ext. " + Extension;
            }
        }

        /// <summary>
        /// Person ID for the account holder
        /// </summary>
        [Preserve]
        public string PioneerPersonID { get; set; }

        /// <summary>
        /// Realm Primary Key
        /// </summary>
        [Preserve, PrimaryKey]
        public string Key { get; set; }

        /// <summary>
        /// Method to set the Realm Primary key
        /// </summary>
        public void SetKey()
        {
            Key = Title + PhoneNumber + PioneerPersonID;
        }

        [Preserve]
        public HealthcareTeamMember()
        {
        }

        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<HealthcareTeamMember>();
        }
    }
}
