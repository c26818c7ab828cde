using System.Reflection;
using Newtonsoft.Json;
using Realms;

namespace NorveNex.Models.Patients
{
    [Preserve(AllMembers = true)]
    public class Allergy : RealmObject, IReflectableType
    {
        /// <summary>
        /// The name of the allergy
        /// </summary>
        [Preserve]
        public string Title { get; set; }

        /// <summary>
        /// More information of the allergy. Synchronous with Title
        /// </summary>
        [Preserve]
        public string Subtitle { get; set; }

        /// <summary>
        /// Person ID for the account holder
        /// </summary>
        [Preserve]
        public string PioneerPersonID { get; set; }

        /// <summary>
        /// ID of the allergy, to be used in the collection request
        /// </summary>
        [Preserve]
        public string ID { get; set; }

        /// <summary>
        /// Integer key for the allergy type
        /// </summary>
        [Preserve]
        public int Type { get; set; }

        /// <summary>
        /// Realm Primary Key
        /// </summary>
        [PrimaryKey, Preserve]
        public string Key { get; set; }

        /// <summary>
        /// Method to set the Realm Primary key
        /// </summary>
        public void SetKey()
        {
            Key = PioneerPersonID + ID;
        }

        [Preserve]
        public Allergy()
        {

        }

        public Allergy(string Title, string SubTitle)
        {
            this.Title = Title;
            this.Subtitle = SubTitle;
        }

        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<Allergy>();
        }
    }
}
