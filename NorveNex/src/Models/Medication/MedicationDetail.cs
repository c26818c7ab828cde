/*
 * Realm-stored medication detail: a titled text entry for one prescription, keyed by its own
 * contents, with a helper that clears stored medication images.
 */
using NorveNex.Models.Security;
using Realms;

namespace NorveNex.Models.Medication
{
    public class MedicationDetail : Realms.RealmObject
    {
        public const string MEDICATION_IMAGE_DIRECTORY = "MedicationImages/";

        [Realms.Preserve]
        public string Title { get; set; }
        [Realms.Preserve]
        public string Data { get; set; }
        /// <summary>
        /// Holds nothing of its own; it reads and writes Data.
        /// </summary>
        public string detail
        {
            get
            {
                return Data;
            }
            set
            {
                Data = value;
            }
        }
        [Realms.Preserve]
        public string RxID { get; set; }

        /// <summary>
        /// SetKey must run before the object is added: RxID "7", Title "Dose" and Data "1 tab" give
        /// "7Dose1 tab".
        /// </summary>
        [Realms.PrimaryKey, Preserve]
        public string Key { get; set; }
        public void SetKey()
        {
            Key = RxID + Title + Data;
        }

        [Preserve]
        public MedicationDetail() : base()
        {

        }
        /// <summary>
        /// The first argument becomes Title and the second becomes Data; Key stays unset until
        /// SetKey.
        /// </summary>
        public MedicationDetail(string Key, string Value) : base()
        {
            Title = Key;
            Data = Value;
        }
        /// <summary>
        /// Any error while deleting the folder is swallowed.
        /// </summary>
        public static void RemoveMedicationImages()
        {
            try
            {
                FileHandler.DeleteFolder(MEDICATION_IMAGE_DIRECTORY, FileHandler.FileLocation.Documents, true);
            }
            catch{}
        }
    }
}
