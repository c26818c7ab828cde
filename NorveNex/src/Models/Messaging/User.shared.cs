using System;
using Realms;

namespace NorveNex.Models.Messaging
{
    [Preserve(AllMembers = true)]
    public class User : RealmObject
    {
        /// <summary>
        /// This was added because we receive a GUID ID from the endpoint but the realm object
        /// only allows these to be strings. This is a read only convenience parameter
        /// </summary>
        [Ignored]
        public Guid? MessageUserID
        {
            get
            {
                if (_messageUserID.HasValue)
                {
                    return _messageUserID;
                }

                if (Guid.TryParse(MessageUserIDString, out Guid localGuid))
                {
                    _messageUserID = localGuid;
                    return localGuid;
                }

                return null;
            }

            set
            {
                MessageUserIDString = value?.ToString();
                _messageUserID = value;
            }
        }

        /// <summary>
        /// This is marked ignore so it isn't persisted in the DB
        /// </summary>
        [Ignored]
        Guid? _messageUserID { get; set; }

        /// <summary>
        /// This was added because we receive a GUID ID from the endpoint but the realm object
        /// only allows these to be strings. Setting by this value also sets the MessageUserId
        /// </summary>
        [Preserve]
        string MessageUserIDString { get; set; }


        /// <summary>
        /// The display name of the patient.
        /// </summary>
        [Preserve]
        public string DisplayName { get; set; }

        /// <summary>
        /// These was added because we receive a GUID ID from the endpoint but the realm object
        /// only allows these to be strings. This is a convenience parameter
        /// </summary>
        [Ignored]
        public Guid? DataExchangeIdentifierID
        {
            get
            {
                if (_dataExchangeIdentifierID.HasValue)
                {
                    return _dataExchangeIdentifierID;
                }

                if (Guid.TryParse(DataExchangeIdentifierIDString, out Guid localGuid))
                {
                    _dataExchangeIdentifierID = localGuid;
                    return localGuid;
                }

                return null;
            }
            set
            {
                DataExchangeIdentifierIDString = value?.ToString();
                _dataExchangeIdentifierID = value;
                
                if (PioneerRecordID != null)
                {
                    SetCompositeKey();
                }
            }
        }

        /// <summary>
        /// This is marked ignore so it isn't persisted in the DB
        /// </summary>
        [Ignored]
        Guid? _dataExchangeIdentifierID { get; set; }

        /// <summary>
        /// This was added because we receive a GUID ID from the endpoint but the realm object
        /// only allows these to be strings. Setting by this value also sets the DataExchangeIdentifierID
        /// </summary>
        [Preserve]
        string DataExchangeIdentifierIDString { get; set; }

        public string PioneerRecordID
        {
            set
            {
                PioneerRecordIDString = value;

                if (!string.IsNullOrEmpty(value))
                {
                    _pioneerRecordID = new Guid(value);
                }
                else
                {
                    _pioneerRecordID = null;
                }

                if (DataExchangeIdentifierIDString != null)
                {
                    SetCompositeKey();
                }
            }

            get
            {
                if (_pioneerRecordID != null)
                {
                    return _pioneerRecordID.ToString();
                }

                //try from database
                if (Guid.TryParse(PioneerRecordIDString, out Guid localGuid))
                {
                    _pioneerRecordID = localGuid;
                    return localGuid.ToString();
                }

                if (_pioneerRecordID != null)
                {
                    return _pioneerRecordID.ToString();
                }

                return null;
            }
        }

        /// <summary>
        /// This is marked ignore so it isn't persisted in the DB
        /// </summary>
        [Ignored]
        Guid? _pioneerRecordID { get; set; }

        /// <summary>
        /// This was added because we receive a GUID ID from the endpoint but the realm object
        /// only allows these to be strings. Setting by this value also sets the PioneerRecordID
        /// </summary>
        [Preserve]
        string PioneerRecordIDString{ get; set; }

        [Preserve]
        public string ChangedOn { get; set; }


        /// <summary>
        /// This key is used as the primary key and refers to PioneerRecordID|DataExchangeIdentifierID
        /// </summary>
        [PrimaryKey, Preserve]
        string key { get; set; }

        public void SetCompositeKey()
        {
            RealmManager.Write(() =>
            {
                key = PioneerRecordID + '|' + DataExchangeIdentifierIDString;
            });
        }
    }
}
