/*
 * Fetches a pharmacy's opening hours with a GET, turns a successful response into a
 * QuantitativeLocationHours and stores it through RealmManager. GetHoursForLocation reads the
 * stored copy first and calls the service only when none is stored or the stored copy is more than
 * 15 minutes old. UpdateAllHours refreshes the hours of every known location, one location after
 * another.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.Locations;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Locations
{
	public class HoursCollectionResponse: BaseResponse
	{
		public Guid DataExchangeIdentifier { get; set; }
		public IEnumerable<HoursElement> Daily { get; set; }
		public IEnumerable<HoursException> Exceptions { get; set; }
		public int? OffsetFromUTC { get; set; }
	}

	public class HoursRequest : ServiceRequest
	{
		private string pharmacyId;

		public HoursRequest(string pharmacyId)
		{
			this.pharmacyId = pharmacyId;
		}

		public override string Url => ServicesNorveNex.BaseUrl + $"/pharmacy/{pharmacyId}/hours/v2";

		/// <summary>
		/// The real pharmacy id goes only into Url; this variant puts a placeholder in its place,
		/// so the logged URL does not carry the id.
		/// </summary>
		public override string LogFriendlyUrl => ServicesNorveNex.BaseUrl + $"/pharmacy/<pharmacyId>/hours/v2";

		public override HttpMethod Method => HttpMethod.Get;

		public override Dictionary<string, string> Headers => new ConsolidatedViewHeaders().Headers;

		public static async Task<QuantitativeLocationHours> GetHours(string pharmacyId)
		{
			var result = await ServiceRequestHandler.MakeServiceCall<HoursCollectionResponse>(new HoursRequest(pharmacyId));

			// On a service error nothing is stored and null is returned, so the caller must handle
			// null.
			if (!result.IsError)
			{
				var location = new QuantitativeLocationHours(result);

				if (location != null)
				{
					RealmManager.AddOrUpdate(location);
				}

				return location;
			}

			return null;
		}

		public static async Task UpdateAllHours()
		{
			var locations = await LocationManager.GetAllLocationsAsync();

			foreach (var location in locations)
			{
				// Each call is awaited before the next one starts, so only one hours request is in
				// flight at a time.
				await GetHours(location.DataExchangeIdentifier);
			}
		}

		public static async Task<QuantitativeLocationHours> GetHoursForLocation(string dei)
		{
			QuantitativeLocationHours location = QuantitativeLocationHours.GetHoursForLocation(dei);

			// if hours not in the DB, determine hours from api.
			// if hours are present, but last updated more than 15 minutes ago, attempt to update
			if (location == null || (DateTimeOffset.Now - location.LastUpdated) > TimeSpan.FromMinutes(15))
			{
				// A failed refresh returns null, and the stored copy is then kept. For example,
				// hours stored 20 minutes ago with a failing call are still returned. The result
				// is null only when nothing was stored and the call failed.
				location = await GetHours(dei) ?? location;
			}

			return location;
		}

		public static async Task<QuantitativeLocationHours> GetHoursForLocation(Guid dei)
		{
			// The Guid is formatted with the default hyphenated form before the string lookup.
			return await GetHoursForLocation(dei.ToString());
		}
	}
}
