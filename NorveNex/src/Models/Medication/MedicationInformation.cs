/*
 * Defines a medication record that keeps its values either in private backing fields or in a Realm
 * database, switching on IsManaged. Each stored property reads and writes its field while the
 * object is unmanaged, raising a property-changed event on every set, and goes through the realm
 * accessors once managed. The nested helper creates blank instances, reports RxId as the primary
 * key, and copies field values into realm storage; its skipDefaults flag lets zero, false and null
 * fields be left out. Alias properties and DaysSupplyEndsText give display views of the stored
 * values, and Delete and GetRealmInstance work through RealmManager.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using Newtonsoft.Json;
using System.Collections;
using Newtonsoft.Json.Linq;


using System.Diagnostics;
using Realms;
using System.Reflection;
using System.Runtime.CompilerServices;
using Realms.Weaving;

namespace NorveNex.Models.Medication
{
	/// <summary>
	/// Preserve with AllMembers keeps every member from being stripped by the linker, since the
	/// realm helper and data binding reach these members by name or reflection rather than by
	/// direct calls.
	/// </summary>
	[Preserve(AllMembers = true)]
	[Woven(typeof(RealmHelper))]
	public class MedicationInformation : RealmObject, IReflectableType
	{
		[Preserve(Conditional = false)]
		[WovenProperty()]
		[PrimaryKey]
		public string RxId
		{
			// RxId is the primary key: unmanaged reads return _rxId, while managed reads come from
			// the stored "RxId" column.
			get { return IsManaged ? GetStringValue("RxId") : _rxId; }
			// A managed set goes through SetStringValueUnique rather than SetStringValue, the path
			// Realm keeps for primary-key columns.
			set { if (!IsManaged) { _rxId = value; RaisePropertyChanged("RxId"); } else SetStringValueUnique("RxId", value); }
		}

		/// <summary>
		/// Only read while the object is unmanaged; once managed, the getter ignores this field and
		/// the stored value is the one that counts.
		/// </summary>
		private string _rxId;

		/// <summary>
		/// RxID and ID are not stored columns; they read and write RxId, so setting either changes
		/// the primary key, and the change event raised is named "RxId".
		/// </summary>
		public string RxID { get { return RxId; } set { RxId = value; } }
		public string ID { get { return RxId; } set { RxId = value; } }

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public int RxNumber
		{
			// Integer columns use the generic realm accessor typed to int, so a stored value is
			// read back as a 32-bit int.
			get { return IsManaged ? GetRealmIntegerValue<int>("RxNumber") : _rxNumber; }
			set { if (!IsManaged) { _rxNumber = value; RaisePropertyChanged("RxNumber"); } else SetRealmIntegerValue<int>("RxNumber", value); }
		}

		private int _rxNumber;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public bool Discontinued
		{
			get { return IsManaged ? GetBooleanValue("Discontinued") : _discontinued; }
			set { if (!IsManaged) { _discontinued = value; RaisePropertyChanged("Discontinued"); } else SetBooleanValue("Discontinued", value); }
		}

		private bool _discontinued;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string DispensedItemName
		{
			get { return IsManaged ? GetStringValue("DispensedItemName") : _dispensedItemName; }
			set { if (!IsManaged) { _dispensedItemName = value; RaisePropertyChanged("DispensedItemName"); } else SetStringValue("DispensedItemName", value); }
		}

		private string _dispensedItemName;
		/// <summary>
		/// PrimaryNameLabel is an unstored alias that reads and writes DispensedItemName.
		/// </summary>
		public string PrimaryNameLabel { get { return DispensedItemName; } set { DispensedItemName = value; } }

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string PrescribedItemName
		{
			get { return IsManaged ? GetStringValue("PrescribedItemName") : _prescribedItemName; }
			set { if (!IsManaged) { _prescribedItemName = value; RaisePropertyChanged("PrescribedItemName"); } else SetStringValue("PrescribedItemName", value); }
		}

		private string _prescribedItemName;
		/// <summary>
		/// Title is an unstored alias for the prescribed name, not the dispensed one that
		/// PrimaryNameLabel shows.
		/// </summary>
		public string Title { get { return PrescribedItemName; } set { PrescribedItemName = value; } }

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string PioneerPersonID
		{
			get { return IsManaged ? GetStringValue("PioneerPersonID") : _pioneerPersonID; }
			set { if (!IsManaged) { _pioneerPersonID = value; RaisePropertyChanged("PioneerPersonID"); } else SetStringValue("PioneerPersonID", value); }
		}

		private string _pioneerPersonID;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public int PickupTimeMinutes
		{
			get { return IsManaged ? GetRealmIntegerValue<int>("PickupTimeMinutes") : _pickupTimeMinutes; }
			set { if (!IsManaged) { _pickupTimeMinutes = value; RaisePropertyChanged("PickupTimeMinutes"); } else SetRealmIntegerValue<int>("PickupTimeMinutes", value); }
		}

		private int _pickupTimeMinutes;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string DispensedNDC
		{
			get { return IsManaged ? GetStringValue("DispensedNDC") : _dispensedNDC; }
			set { if (!IsManaged) { _dispensedNDC = value; RaisePropertyChanged("DispensedNDC"); } else SetStringValue("DispensedNDC", value); }
		}

		private string _dispensedNDC;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public int RefillsRemaining
		{
			get { return IsManaged ? GetRealmIntegerValue<int>("RefillsRemaining") : _refillsRemaining; }
			set { if (!IsManaged) { _refillsRemaining = value; RaisePropertyChanged("RefillsRemaining"); } else SetRealmIntegerValue<int>("RefillsRemaining", value); }
		}

		private int _refillsRemaining;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string PatientName
		{
			get { return IsManaged ? GetStringValue("PatientName") : _patientName; }
			set { if (!IsManaged) { _patientName = value; RaisePropertyChanged("PatientName"); } else SetStringValue("PatientName", value); }
		}

		private string _patientName;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string PrescribedNDC
		{
			get { return IsManaged ? GetStringValue("PrescribedNDC") : _prescribedNDC; }
			set { if (!IsManaged) { _prescribedNDC = value; RaisePropertyChanged("PrescribedNDC"); } else SetStringValue("PrescribedNDC", value); }
		}

		private string _prescribedNDC;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public int RequestStatus
		{
			get { return IsManaged ? GetRealmIntegerValue<int>("RequestStatus") : _requestStatus; }
			set { if (!IsManaged) { _requestStatus = value; RaisePropertyChanged("RequestStatus"); } else SetRealmIntegerValue<int>("RequestStatus", value); }
		}

		private int _requestStatus;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public int? RefillRequestSortOrder
		{
			// Nullable integer accessors keep null distinct from 0, so an unset sort order reads
			// back as null.
			get { return IsManaged ? GetNullableRealmIntegerValue<int>("RefillRequestSortOrder") : _refillRequestSortOrder; }
			set { if (!IsManaged) { _refillRequestSortOrder = value; RaisePropertyChanged("RefillRequestSortOrder"); } else SetNullableRealmIntegerValue<int>("RefillRequestSortOrder", value); }
		}

		private int? _refillRequestSortOrder;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public int Status
		{
			get { return IsManaged ? GetRealmIntegerValue<int>("Status") : _status; }
			set { if (!IsManaged) { _status = value; RaisePropertyChanged("Status"); } else SetRealmIntegerValue<int>("Status", value); }
		}

		private int _status;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string Expiration
		{
			get { return IsManaged ? GetStringValue("Expiration") : _expiration; }
			set { if (!IsManaged) { _expiration = value; RaisePropertyChanged("Expiration"); } else SetStringValue("Expiration", value); }
		}

		private string _expiration;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string NDC
		{
			get { return IsManaged ? GetStringValue("NDC") : _ndc; }
			set { if (!IsManaged) { _ndc = value; RaisePropertyChanged("NDC"); } else SetStringValue("NDC", value); }
		}

		private string _ndc;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string PersonID
		{
			get { return IsManaged ? GetStringValue("PersonID") : _personID; }
			set { if (!IsManaged) { _personID = value; RaisePropertyChanged("PersonID"); } else SetStringValue("PersonID", value); }
		}

		private string _personID;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string Directions
		{
			get { return IsManaged ? GetStringValue("Directions") : _directions; }
			set { if (!IsManaged) { _directions = value; RaisePropertyChanged("Directions"); } else SetStringValue("Directions", value); }
		}

		private string _directions;
		/// <summary>
		/// Falls back to the AppResources text when Directions is null or empty; the setter writes
		/// straight to Directions, so assigning the fallback text back would store it as real
		/// directions.
		/// </summary>
		public string DirectionsTranslated { get { return string.IsNullOrEmpty(Directions) ? AppResources.NoDirectionsAvaliable : Directions; } set { Directions = value; } }

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string ItemImprintDescription
		{
			get { return IsManaged ? GetStringValue("ItemImprintDescription") : _itemImprintDescription; }
			set { if (!IsManaged) { _itemImprintDescription = value; RaisePropertyChanged("ItemImprintDescription"); } else SetStringValue("ItemImprintDescription", value); }
		}

		private string _itemImprintDescription;
		public string ImprintDescription { get { return ItemImprintDescription; } set { ItemImprintDescription = value; } }

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string ItemImprintSide1
		{
			get { return IsManaged ? GetStringValue("ItemImprintSide1") : _itemImprintSide1; }
			set { if (!IsManaged) { _itemImprintSide1 = value; RaisePropertyChanged("ItemImprintSide1"); } else SetStringValue("ItemImprintSide1", value); }
		}

		private string _itemImprintSide1;
		public string ImprintSide1 { get { return ItemImprintSide1; } set { ItemImprintSide1 = value; } }

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string ItemImprintSide2
		{
			get { return IsManaged ? GetStringValue("ItemImprintSide2") : _itemImprintSide2; }
			set { if (!IsManaged) { _itemImprintSide2 = value; RaisePropertyChanged("ItemImprintSide2"); } else SetStringValue("ItemImprintSide2", value); }
		}

		private string _itemImprintSide2;
		public string ImprintSide2 { get { return ItemImprintSide2; } set { ItemImprintSide2 = value; } }

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public IList<MedicationDetail> ListItems
		{
			// The list is fetched once and cached in _listItems: unmanaged objects get a plain
			// empty List, managed ones get the realm-backed list for the "ListItems" column.
			get { if (_listItems == null) { _listItems = IsManaged ? GetListValue<MedicationDetail>("ListItems") : new List<MedicationDetail>(); } return _listItems; }
		}

		/// <summary>
		/// Null until ListItems is first read; CopyToRealm resets it to null so the next read picks
		/// up the realm-backed list instead of the detached one.
		/// </summary>
		private IList<MedicationDetail> _listItems;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public bool RefillRequestAllowed
		{
			get { return IsManaged ? GetBooleanValue("RefillRequestAllowed") : _refillRequestAllowed; }
			set { if (!IsManaged) { _refillRequestAllowed = value; RaisePropertyChanged("RefillRequestAllowed"); } else SetBooleanValue("RefillRequestAllowed", value); }
		}

		private bool _refillRequestAllowed;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public bool RequiresRenewal
		{
			get { return IsManaged ? GetBooleanValue("RequiresRenewal") : _requiresRenewal; }
			set { if (!IsManaged) { _requiresRenewal = value; RaisePropertyChanged("RequiresRenewal"); } else SetBooleanValue("RequiresRenewal", value); }
		}

		private bool _requiresRenewal;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public bool DynamicTypeID
		{
			get { return IsManaged ? GetBooleanValue("DynamicTypeID") : _dynamicTypeID; }
			set { if (!IsManaged) { _dynamicTypeID = value; RaisePropertyChanged("DynamicTypeID"); } else SetBooleanValue("DynamicTypeID", value); }
		}

		private bool _dynamicTypeID;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string ImageID
		{
			get { return IsManaged ? GetStringValue("ImageID") : _imageID; }
			set { if (!IsManaged) { _imageID = value; RaisePropertyChanged("ImageID"); } else SetStringValue("ImageID", value); }
		}

		private string _imageID;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string SecondaryNameLabel
		{
			get { return IsManaged ? GetStringValue("SecondaryNameLabel") : _secondaryNameLabel; }
			set { if (!IsManaged) { _secondaryNameLabel = value; RaisePropertyChanged("SecondaryNameLabel"); } else SetStringValue("SecondaryNameLabel", value); }
		}

		private string _secondaryNameLabel;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string MedsOnCueURL
		{
			get { return IsManaged ? GetStringValue("MedsOnCueURL") : _medsOnCueURL; }
			set { if (!IsManaged) { _medsOnCueURL = value; RaisePropertyChanged("MedsOnCueURL"); } else SetStringValue("MedsOnCueURL", value); }
		}

		private string _medsOnCueURL;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public string SubTitle
		{
			get { return IsManaged ? GetStringValue("SubTitle") : _subTitle; }
			set { if (!IsManaged) { _subTitle = value; RaisePropertyChanged("SubTitle"); } else SetStringValue("SubTitle", value); }
		}

		private string _subTitle;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public DateTimeOffset? DaysSupplyEndsOn
		{
			// An explicit end date; when present, DaysSupplyEndsText uses it and ignores
			// DaysSupply and LastSoldOn.
			get { return IsManaged ? GetNullableDateTimeOffsetValue("DaysSupplyEndsOn") : _daysSupplyEndsOn; }
			set { if (!IsManaged) { _daysSupplyEndsOn = value; RaisePropertyChanged("DaysSupplyEndsOn"); } else SetNullableDateTimeOffsetValue("DaysSupplyEndsOn", value); }
		}

		private DateTimeOffset? _daysSupplyEndsOn;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public int? DaysSupply
		{
			get { return IsManaged ? GetNullableRealmIntegerValue<int>("DaysSupply") : _daysSupply; }
			set { if (!IsManaged) { _daysSupply = value; RaisePropertyChanged("DaysSupply"); } else SetNullableRealmIntegerValue<int>("DaysSupply", value); }
		}

		private int? _daysSupply;

		[Preserve(Conditional = false)]
		[WovenProperty()]
		public DateTimeOffset? LastSoldOn
		{
			get { return IsManaged ? GetNullableDateTimeOffsetValue("LastSoldOn") : _lastSoldOn; }
			set { if (!IsManaged) { _lastSoldOn = value; RaisePropertyChanged("LastSoldOn"); } else SetNullableDateTimeOffsetValue("LastSoldOn", value); }
		}

		private DateTimeOffset? _lastSoldOn;

		public string DaysSupplyEndsText
		{
			get
			{
				// An explicit DaysSupplyEndsOn takes precedence over any computed end date.
				if (DaysSupplyEndsOn != null)
				{
					// Date drops the time of day, and "d" formats it with the current culture's
					// short-date pattern.
					return DaysSupplyEndsOn.Value.Date.ToString("d");
				}
				else if (DaysSupply != null && LastSoldOn != null)
				{
					// Computed as the sale date plus DaysSupply days, for example a sale on day D
					// with DaysSupply 30 gives day D+30; both values must be present.
					return LastSoldOn.Value.Date.AddDays(DaysSupply.Value).Date.ToString("d");
				}

				// When there is no explicit end date and either DaysSupply or LastSoldOn is null,
				// the text is empty rather than null.
				return "";
			}
		}
		public void Delete()
		{
			// The detail items are removed first, while this object and its list are still valid,
			// and only then the parent record itself.
			RealmManager.Remove(ListItems);
			RealmManager.Remove(this);

		}

		public MedicationInformation GetRealmInstance()
		{

			// Without a key there is nothing to match on, so null is returned without querying.
			if (RxID == null)
			{
				return null;
			}
			// Queries the shared realm by primary key, so a match is at most one object, and it
			// may differ from this instance when this one is unmanaged.
			var realmInstances = RealmManager.Realm.All<MedicationInformation>().Where(medInfo => medInfo.RxId == RxId);
			if (realmInstances.Count() > 0)
			{
				// Returns the managed copy of the record; null is returned when no stored record
				// has this key.
				return realmInstances.ToList().First();
			}
			return null;
		}

		[Preserve(Conditional = false)]
		public MedicationInformation()
		{
		}

		public TypeInfo GetTypeInfo()
		{
			// Satisfies IReflectableType by handing back the type info that TypeInfoHelper builds
			// for this class.
			return TypeInfoHelper.GetInfo<MedicationInformation>();
		}

		/// <summary>
		/// Hooks the class into Realm: it creates instances, reads the primary key and moves
		/// unmanaged field values into storage.
		/// </summary>
		private class RealmHelper : IRealmObjectHelper
		{
			public RealmObject CreateInstance()
			{
				// Returns a blank unmanaged object; its properties keep their values in the
				// backing fields until it is managed.
				return new MedicationInformation();
			}

			[Preserve(Conditional = false)]
			public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
			{
				// Each setter below writes to storage only when the instance is already managed,
				// since it checks IsManaged; RxId is not among the copied fields.
				var typedInstance = (MedicationInformation)instance;
				// With skipDefaults set, fields still at their type default (0, false or null) are
				// skipped, so an update keeps their stored values; for example _rxNumber of 0
				// leaves RxNumber untouched.
				if (!skipDefaults || typedInstance._rxNumber != default(int))
				{
					typedInstance.RxNumber = typedInstance._rxNumber;
				}

				if (!skipDefaults || typedInstance._discontinued != default(bool))
				{
					typedInstance.Discontinued = typedInstance._discontinued;
				}

				if (!skipDefaults || typedInstance._dispensedItemName != default(string))
				{
					typedInstance.DispensedItemName = typedInstance._dispensedItemName;
				}

				if (!skipDefaults || typedInstance._prescribedItemName != default(string))
				{
					typedInstance.PrescribedItemName = typedInstance._prescribedItemName;
				}

				if (!skipDefaults || typedInstance._pioneerPersonID != default(string))
				{
					typedInstance.PioneerPersonID = typedInstance._pioneerPersonID;
				}

				if (!skipDefaults || typedInstance._pickupTimeMinutes != default(int))
				{
					typedInstance.PickupTimeMinutes = typedInstance._pickupTimeMinutes;
				}

				if (!skipDefaults || typedInstance._dispensedNDC != default(string))
				{
					typedInstance.DispensedNDC = typedInstance._dispensedNDC;
				}

				if (!skipDefaults || typedInstance._refillsRemaining != default(int))
				{
					typedInstance.RefillsRemaining = typedInstance._refillsRemaining;
				}

				if (!skipDefaults || typedInstance._patientName != default(string))
				{
					typedInstance.PatientName = typedInstance._patientName;
				}

				if (!skipDefaults || typedInstance._prescribedNDC != default(string))
				{
					typedInstance.PrescribedNDC = typedInstance._prescribedNDC;
				}

				if (!skipDefaults || typedInstance._requestStatus != default(int))
				{
					typedInstance.RequestStatus = typedInstance._requestStatus;
				}

				// The nullable sort order is copied even when skipDefaults is set, so a null here
				// overwrites any stored value.
				typedInstance.RefillRequestSortOrder = typedInstance._refillRequestSortOrder;
				if (!skipDefaults || typedInstance._status != default(int))
				{
					typedInstance.Status = typedInstance._status;
				}

				if (!skipDefaults || typedInstance._expiration != default(string))
				{
					typedInstance.Expiration = typedInstance._expiration;
				}

				if (!skipDefaults || typedInstance._ndc != default(string))
				{
					typedInstance.NDC = typedInstance._ndc;
				}

				if (!skipDefaults || typedInstance._personID != default(string))
				{
					typedInstance.PersonID = typedInstance._personID;
				}

				if (!skipDefaults || typedInstance._directions != default(string))
				{
					typedInstance.Directions = typedInstance._directions;
				}

				if (!skipDefaults || typedInstance._itemImprintDescription != default(string))
				{
					typedInstance.ItemImprintDescription = typedInstance._itemImprintDescription;
				}

				if (!skipDefaults || typedInstance._itemImprintSide1 != default(string))
				{
					typedInstance.ItemImprintSide1 = typedInstance._itemImprintSide1;
				}

				if (!skipDefaults || typedInstance._itemImprintSide2 != default(string))
				{
					typedInstance.ItemImprintSide2 = typedInstance._itemImprintSide2;
				}

				// A list is skipped under skipDefaults only when it was never created; once
				// ListItems has been read while unmanaged, the field holds an empty List and this
				// branch runs.
				if (!skipDefaults || typedInstance._listItems != default(IList<MedicationDetail>))
				{
					var oldValue = typedInstance._listItems;
					// Clearing the cache makes the following ListItems reads return the
					// realm-backed list rather than the detached one saved in oldValue.
					typedInstance._listItems = null;
					if (!skipDefaults)
					{
						// A full copy replaces the stored list contents; under skipDefaults the
						// new items are appended to what is already stored.
						typedInstance.ListItems.Clear();
					}
					if (oldValue != null)
					{
						for (var i = 0; i < oldValue.Count; i++)
						{
							// Each item is added to the realm first, honouring the update flag for
							// items whose key already exists, and then linked into the stored
							// list.
							typedInstance.Realm.Add(oldValue[i], update);
							typedInstance.ListItems.Add(oldValue[i]);
						}
					}
				}

				if (!skipDefaults || typedInstance._refillRequestAllowed != default(bool))
				{
					typedInstance.RefillRequestAllowed = typedInstance._refillRequestAllowed;
				}

				if (!skipDefaults || typedInstance._requiresRenewal != default(bool))
				{
					typedInstance.RequiresRenewal = typedInstance._requiresRenewal;
				}

				if (!skipDefaults || typedInstance._dynamicTypeID != default(bool))
				{
					typedInstance.DynamicTypeID = typedInstance._dynamicTypeID;
				}

				if (!skipDefaults || typedInstance._imageID != default(string))
				{
					typedInstance.ImageID = typedInstance._imageID;
				}

				if (!skipDefaults || typedInstance._secondaryNameLabel != default(string))
				{
					typedInstance.SecondaryNameLabel = typedInstance._secondaryNameLabel;
				}

				if (!skipDefaults || typedInstance._medsOnCueURL != default(string))
				{
					typedInstance.MedsOnCueURL = typedInstance._medsOnCueURL;
				}

				if (!skipDefaults || typedInstance._subTitle != default(string))
				{
					typedInstance.SubTitle = typedInstance._subTitle;
				}

				// The nullable date and day-count values are copied regardless of skipDefaults, so
				// nulls clear stored values.
				typedInstance.DaysSupplyEndsOn = typedInstance._daysSupplyEndsOn;
				typedInstance.DaysSupply = typedInstance._daysSupply;
				typedInstance.LastSoldOn = typedInstance._lastSoldOn;
			}

			[Preserve(Conditional = false)]
			public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
			{
				var typedInstance = (MedicationInformation)instance;
				// The key is always reported as found, even when RxId is null.
				value = typedInstance.RxId;
				return true;
			}

			[Preserve(Conditional = false)]
			public RealmHelper()
			{
			}
		}
	}
}
