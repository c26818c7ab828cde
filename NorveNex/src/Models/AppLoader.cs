/*
 * Loads server settings into the local Realm store and reconciles stored patients and the latest
 * version record with them. It then fetches the pharmacy locations of each stored patient and
 * reconciles stored locations the same way. SettingsPatientsAndLocations runs the two stages in
 * that order because Locations builds its requests from the patients that SettingsAndPatients has
 * just written. Location images are downloaded after the location write, and their IDs are stored
 * in separate writes. Failures are mostly logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Framework;
using NorveNex.Models.ServiceRequests.Locations;
using NorveNex.Models.Settings;
using NorveNex.ServiceRequests.PatientServices;
using Serilog;
using NorveNex.Models.Patients;
using NorveNex.Models.Medication;
using NorveNex.Models.ServiceRequests;
using Realms;
using NorveNex.Models.Locations;

namespace NorveNex.Models
{
	public class AppLoader : IAppLoader
	{
		private readonly ISettingsRequest SettingsRequest;
		private readonly IPatientPharmacies PatientPharmacies;
		private readonly ILocationImage LocationImage;
		private readonly ILogger Logger;

        /// <summary>
        /// Every dependency is optional. A null argument falls back to a default instance, and a
        /// null logger falls back to Serilog's static logger.
        /// </summary>
        public AppLoader(ISettingsRequest settingsRequest = null, IPatientPharmacies patientPharmacies = null, ILocationImage locationImage = null, ILogger logger = null)
		{
			SettingsRequest = settingsRequest != null ? settingsRequest : new SettingsRequest();
			PatientPharmacies = patientPharmacies != null ? patientPharmacies : new PatientPharmacies();
			LocationImage = locationImage != null ? locationImage : new LocationImage();
			Logger = logger != null ? logger : Serilog.Log.Logger;
		}

		/// <summary>
		/// The settings response is returned whether or not the locations stage ran. Locations are
		/// fetched only when the response is not an error and carries a group owner ID; otherwise
		/// the reason is logged.
		/// </summary>
		public async Task<SettingsResponse> SettingsPatientsAndLocations(CancellationToken token = default)
		{
			SettingsResponse settingsResponse = await this.SettingsAndPatients(token);

			if (!settingsResponse.IsError
			    && settingsResponse.GroupOwnerID.HasValue)
            {
		        await this.Locations(settingsResponse.GroupOwnerID.Value, token); // Must have patients in Realm so that Locations can fetch for each Patient
			}
			else
            {
                Logger.Error("Failed to get Settings and Patients, Details: {@Details}", new { ErrorMessage = settingsResponse.ErrorMessage ?? "Error Message was null", ErrorTextAdditional = settingsResponse.ErrorTextAdditional ?? "Error Text Additional was null", HasGroupOwnerID = settingsResponse.GroupOwnerID.HasValue.ToString() });
            }

            return settingsResponse;
		}

		/// <summary>
		/// An error response is returned before Realm is touched. Otherwise stored patients and
		/// version info are reconciled in one write. The same response object is returned, and its
		/// LatestVersionInfo may now hold values copied from the stored record.
		/// </summary>
		public async Task<SettingsResponse> SettingsAndPatients(CancellationToken token = default)
		{
			SettingsResponse settingsResponse = await this.SettingsRequest.Settings(token);

            if (settingsResponse?.IsError == true)
            {
                return settingsResponse;
            }

			// Read before the write so the stored values can be copied onto the incoming record
			// below.
			var currentVersionInfo = RealmManager.All<LatestVersionInfo>().FirstOrDefault();

			RealmManager.Write(() =>
			{
				// A null or empty patient list skips reconciliation entirely, so stored patients
				// are kept rather than deleted.
				if (settingsResponse?.Patients != null
				    && settingsResponse.Patients.Any())
				{
					// Working copy of stored patients. Each one matched by the response is taken
					// out, and whatever is left at the end is deleted.
					var patients = RealmManager.All<Patient>()
					                           .ToList();
                    
					foreach (var patientResponse in settingsResponse.Patients)
					{
                        try 
                        {
                            // The incoming patient replaces the stored one, so local data is
                            // copied across: fetch and download times plus the medication,
                            // allergy, care team, insurance and location collections.
                            Patient patient = patientResponse.ToPatient();
                            Patient existingPatient = patients.Find(p => p.NorveNexPatientIDGuid == patient.NorveNexPatientIDGuid);

                            if (existingPatient != null)
                            {
                                patients.Remove(existingPatient);

                                patient.TimeOfLastMessageFetch = existingPatient.TimeOfLastMessageFetch;
                                patient.TimeOfLastProfileDownload = existingPatient.TimeOfLastProfileDownload;

                                foreach (MedicationInformation medicationInformation in existingPatient.Medications) 
                                    patient.Medications.Add(medicationInformation);

                                foreach (Allergy allergy in existingPatient.Allergies) 
                                    patient.Allergies.Add(allergy);

                                foreach (HealthcareTeamMember healthcareTeamMember in existingPatient.HealthTeamMembers) 
                                    patient.HealthTeamMembers.Add(healthcareTeamMember);

                                foreach (InsurancePolicy insurancePolicy in existingPatient.ThirdPartyPayMethods) 
                                    patient.ThirdPartyPayMethods.Add(insurancePolicy);

                                foreach (PatientLocation patientLocation in existingPatient.Locations) 
                                    patient.Locations.Add(patientLocation);
                            }

                            patient.IsUser = Security.User.AccountUser.Current.NorveNexPatientID == patient.NorveNexPatientID;

                            RealmManager.AddOrUpdate(patient);
						} 
                        catch (Exception e)
						{
                            // A patient that fails here is logged and also taken out of the
                            // working list, so its stored record survives instead of being deleted
                            // as stale.
                            this.Logger.Error(e, "Failed to AddOrUpdate Patient in Realm, Details: {@Details}", new { ErrorMessage = patientResponse?.ErrorMessage ?? "Error Message was null", ErrorTextAdditional = patientResponse?.ErrorTextAdditional ?? "Error Text Additional was null", NorveNexPatientID = patientResponse?.NorveNexPatientID, GlobalUserID = patientResponse?.GlobalUserID });
                            if (patientResponse != null)
                                patients.RemoveAll(p => p.NorveNexPatientIDGuid == patientResponse.NorveNexPatientID);
						}
					}

					// Stored patients absent from the response. For example, stored A, B, C with
					// response A, C leaves only B here.
					foreach (var patient in patients)
					{
						RealmManager.Remove(patient);
					}
				}

                if (settingsResponse?.LatestVersionInfo != null)
                {
                    if (currentVersionInfo != null)
                    {
                        // The prompt flag carries over only for the same version ID, compared
                        // case-insensitively. A different version keeps the incoming value.
                        if (currentVersionInfo.LatestVersionID != null && 
                            settingsResponse.LatestVersionInfo.LatestVersionID != null && 
                            currentVersionInfo.LatestVersionID.ToLower() == settingsResponse.LatestVersionInfo.LatestVersionID.ToLower())
                        {
                            settingsResponse.LatestVersionInfo.HasPromptedOnce = currentVersionInfo.HasPromptedOnce;
                        }

                        // Migration details carry over from any stored record, whatever its
                        // version.
                        settingsResponse.LatestVersionInfo.MigratedOn = currentVersionInfo.MigratedOn;
                        settingsResponse.LatestVersionInfo.MigratedPrimaryPersonID = currentVersionInfo.MigratedPrimaryPersonID;

                        // Clearing before adding leaves the incoming record as the only stored
                        // LatestVersionInfo.
                        RealmManager.RemoveAll<LatestVersionInfo>(inWriteTransaction: true);
                        RealmManager.AddOrUpdate(settingsResponse.LatestVersionInfo);
                    }
                    else
                    {
                        RealmManager.AddOrUpdate(settingsResponse.LatestVersionInfo);
                    }
                }
			});

			return settingsResponse;
		}

		public async Task Locations(Guid groupOwnerID, CancellationToken token = default)
		{
			// One pharmacy request per stored patient, run concurrently. If any request throws,
			// the outer catch logs it before anything is written.
			IEnumerable<Task<BaseResponseJSONArray<LocationResponse>>> tasks = RealmManager.All<Patient>().ToList().Select(p => this.PatientPharmacies.Get(groupOwnerID.ToString(), p.NorveNexPatientID, token));

			try
			{
				BaseResponseJSONArray<LocationResponse>[] responses = await Task.WhenAll(tasks);
				Realm realm = RealmManager.Realm;
				bool primaryLocationSet = false;

				List<Task> imageTasks = new List<Task>();

				realm.Write(() => 
				{
					// Stored locations not matched by any response stay in this list and are
					// deleted at the end.
					List<Location> existingLocations = realm.All<Location>().ToList();
					// Locations already written in this pass, so a pharmacy shared by several
					// patients is converted and written once.
					List<Location> newLocations = new List<Location>();

                    // Set when any patient's request failed. It blocks the stale-location
                    // deletion, so a failed fetch cannot wipe locations that simply were not
                    // returned.
                    bool caughtAnyErrors = false;

                    foreach (BaseResponseJSONArray<LocationResponse> response in responses)
                    {
                        if (response == null || response.IsError)
                        {
                            caughtAnyErrors = true;
                            Logger.Error("Failed to get Locations for a Patient, Details: {@Details}", new { ErrorMessage = response?.ErrorMessage ?? "Error Message was null", ErrorTextAdditional = response?.ErrorTextAdditional ?? "Error Text Additional was null", StatusCode = response?.StatusCode.ToString() ?? "Status Code was null" });

                            continue;
                        }

						List<LocationResponse> locations = response.JSONArray?.Where(l => !string.IsNullOrWhiteSpace(l.DataExchangeIdentifier))?.ToList() ?? new List<LocationResponse>();

						if (locations.Any())
						{
							// All entries in one response are taken to belong to one patient,
							// whose ID is read from the first entry.
							Guid norveNexPatientID = locations.First().NorveNexPatientId;
							Patient patient = realm.All<Patient>().ToList().FirstOrDefault(p => p.NorveNexPatientIDGuid == norveNexPatientID);

							// The patient's location links are rebuilt from every filtered entry,
							// including duplicates skipped below.
							patient?.UpdateLocations(locations.Select(l => new PatientLocation(l.PatientPersonID, l.DataExchangeIdentifier, norveNexPatientID)).ToList());

							foreach (LocationResponse l in locations)
							{
								try
								{
									// A malformed identifier throws here, and only that entry is
									// logged and skipped.
									Guid locationDEI = Guid.Parse(l.DataExchangeIdentifier);

									if (!newLocations.Any(newLocation => newLocation.DataExchangeIdentifierGuid == locationDEI))
									{
										Location location = l.ToLocation();

										newLocations.Add(location);

										Location existingLocation = existingLocations.FirstOrDefault(existing => existing.DataExchangeIdentifierGuid == location.DataExchangeIdentifierGuid);

										if (existingLocation != null)
										{
											existingLocations.Remove(existingLocation);

											// Old hours objects are deleted explicitly; the
											// incoming location carries its own.
											if (existingLocation.LocationHours.Any())
											{
												foreach (LocationHoursDescription locationHoursDescription in existingLocation.LocationHours)
												{
													realm.Remove(locationHoursDescription);
												}
											}

											// Features, time zone and image ID are kept from the
											// stored copy. An image is requested only when no
											// image ID was stored, while a location new to the
											// store always gets one requested.
											location.Features = existingLocation.Features;
											location.TimeZone = existingLocation.TimeZone;
											location.LocationImageID = existingLocation.LocationImageID;

											if (!location.LocationImageID.HasValue)
												imageTasks.Add(DownloadAndSaveImage(location?.DataExchangeIdentifierGuid?.ToString()));
										}
										else
											imageTasks.Add(DownloadAndSaveImage(location?.DataExchangeIdentifierGuid?.ToString()));

										// At most one location is marked primary per call: the
										// first whose identifier matches the group owner patient's
										// own identifier. That location is also passed to the user
										// session.
										if (!primaryLocationSet)
										{
											if (patient.NorveNexPatientIDGuid == groupOwnerID
											    && location.DataExchangeIdentifierGuid == patient.DataExchangeIdentifierGuid)
											{
                                                Security.User.UserSession.SetPrimaryLocation(location.QuariDorLocationID);
												location.IsLoginPrimaryLocation = true;
												primaryLocationSet = true;
											}
										}

										realm.Add(location, update: true);
									}
								}
								catch (Exception e)
								{
                                    Logger.Error(e, "Failed to update Location in Realm, Details: {@Details}", new { ErrorMessage = l?.ErrorMessage ?? "Error Message was null", ErrorTextAdditional = l?.ErrorTextAdditional ?? "Error Text Additional was null", DataExchangeIdentifier = l.DataExchangeIdentifier });
								}
							}
						}
					}

                    if (!caughtAnyErrors)
                    {
                        foreach (Location location in existingLocations)
                        {
                            realm.Remove(location);
                        }
                    }

				});

				// Image downloads are awaited only after the location write finishes. Each
				// download logs its own failure, so one bad image does not fault this wait.
				await Task.WhenAll(imageTasks);
			}
			catch (Exception e)
			{
                Logger.Error(e, "Failed to update Locations in Realm");
			}
		}

		/// <summary>
		/// Fetches the image for one location identifier and saves the bytes on the location looked
		/// up afresh from the store. The ID from the "imageid" response header is then recorded in
		/// its own write. If the header is missing or not an integer, the image is saved but no ID
		/// is stored, so the next Locations run requests it again.
		/// </summary>
		private async Task DownloadAndSaveImage(string dei)
		{
			BaseResponseByteArray newImageResponse = null;

			try
			{
				newImageResponse = await this.LocationImage.Get(dei);

				if (newImageResponse != null
				    && newImageResponse.Bytes != null)
				{
                    Location refetchedLocation = LocationManager.GetLocationWithDataExchangeIdentifier(dei);

					refetchedLocation?.SaveLocationImage(newImageResponse.Bytes);

					// IsValid skips the ID write if the Realm object is no longer valid, such as
					// after deletion.
					if (refetchedLocation != null
					    && refetchedLocation.IsValid
					    && newImageResponse.Headers != null
					    && newImageResponse.Headers.TryGetValues("imageid", out var newImageIDs)
					    && newImageIDs.Any()
					    && int.TryParse(newImageIDs.First(), out int locationImageId))
					{
						RealmManager.Write(() =>
						{
							refetchedLocation.LocationImageID = locationImageId;
						});
					}
				}
			}
			catch (Exception e)
			{
                Logger.Error(e, "Failed to download and save Location Image, Details: {@Details}", new { ErrorMessage = newImageResponse?.ErrorMessage ?? "Error Message was null", ErrorTextAdditional = newImageResponse?.ErrorTextAdditional ?? "Error Text Additional was null", Dei = dei });
			}
		}
	}
}
