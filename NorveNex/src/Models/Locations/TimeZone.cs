/*
 * Persists a time zone record in Realm with a string primary key that SetCompositeKey builds from
 * every property plus a parent location ID, writing it through RealmManager.Write.
 */
using System;
using Realms;

namespace NorveNex.Models.Locations
{
    [Preserve(AllMembers = true)]
    public class TimeZone : RealmObject
    {

		#region Public Properties

		[Preserve]
		public int TimeZoneID { get; set; }
		[Preserve]
		public string TimeZoneName { get; set; }
		[Preserve]
		public int UtcOffset { get; set; }
		[Preserve]
		public int? QuariDorOffset { get; set; }
		[Preserve]
		public string Abbreviation { get; set; }
		[Preserve]
		public int ID { get; set; }
		[Preserve]
		public string Label { get; set; }
		[Preserve]
		public int? SortOrder { get; set; }
		[Preserve]
		public int? EntityStatusTypeID { get; set; }

        [PrimaryKey]
		[Preserve]
		string key { get;  set; }

		public void SetCompositeKey(string parentLocationID)
		{
			RealmManager.Write(() => {
				// Null nullable values render as empty segments between pipes, so a null SortOrder
				// yields adjacent pipes.
				key = $"{TimeZoneID}|{TimeZoneName}|{UtcOffset}|{QuariDorOffset}|{Abbreviation}|{ID}|{Label}|{SortOrder}|{EntityStatusTypeID}|{parentLocationID}";
			});
		}
		#endregion
	}
}
