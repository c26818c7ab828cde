/*
 * Stores one insurance policy for a person as a Realm object, kept under a composite string
 * primary key that SetKey builds from the person and policy IDs.
 */
using System.Reflection;
using Realms;

namespace NorveNex.Models.Patients
{
    [Preserve(AllMembers = true)]
    public class InsurancePolicy : RealmObject, IReflectableType
    {
        [Preserve]
        public string HtmlString { get; set; }
        /// <summary>
        /// Alias of HtmlString with no storage of its own: reading or writing title reads or writes
        /// HtmlString.
        /// </summary>
        public string title { get { return HtmlString; } set { HtmlString = value; } }

        [Preserve]
        public string subTitle { get; set; }

        [Preserve]
        public int dynamicTypeID { get; set; }

        [Preserve]
        public string id { get; set; }

        [Preserve]
        public string PioneerPersonID { get; set; }

        [Preserve, PrimaryKey]
        public string Key { get; set; }

        public void SetKey()
        {
            // Joins the two IDs with no separator, so person "P1" with id "7" gives "P17", the
            // same key as person "P" with id "17".
            Key = PioneerPersonID + id;
        }
        [Preserve]
        public InsurancePolicy()
        {
        }

        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<InsurancePolicy>();
        }
    }
}
