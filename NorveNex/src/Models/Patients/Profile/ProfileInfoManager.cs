/*
 * Keeps each stored patient's four profile lists in Realm in step with the services.
 * ProfileInfoManager.ProfileInfoNeedsUpdate compares the time held by LatestProfileUpdate with a
 * 15-minute lifetime. ProfileInfoManager.DownloadProfileInfo fetches the lists for one patient at
 * a time, keys the returned items, and swaps them into the patient's lists inside one write. A new
 * update time is recorded and Patient.ProfileCalled is set only when every call for every patient
 * succeeded. ProfileInfoManager.Replace leaves a list as it was when its response failed, so a
 * partial failure keeps the older data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Models.ServiceRequests;
using Serilog;

namespace NorveNex.Models.Patients.Profile
{
    /// <summary>
    /// Downloads every patient's health profile (medications, allergies, insurance and care team) into Realm,
    /// and says when the stored profile is old enough to download again.
    /// </summary>
    public static class ProfileInfoManager
    {
        static readonly TimeSpan ProfileLifetime = TimeSpan.FromMinutes(15);

        public static bool ProfileInfoNeedsUpdate()
        {
            var time = LatestProfileUpdate.GetTime();
            // With no recorded time the profile counts as never downloaded. A last update 16
            // minutes ago gives true, and exactly 15 minutes gives false because the comparison is
            // strict.
            return time == null || DateTimeOffset.Now - time.Value > ProfileLifetime;
        }

        public static async Task DownloadProfileInfo(CancellationToken token = default)
        {
            // ToList copies the query into a list before the awaits below, so the loop walks a
            // fixed set of patients.
            var patients = RealmManager.All<Patient>().ToList();
            bool allDownloaded = true;

            foreach (var patient in patients)
            {
                // The service is built on the group owner's ID when the patient has one, and on
                // the patient's own ID otherwise. Each call still passes this patient's own ID.
                var service = new PatientService(patient.GroupOwnerID ?? patient.NorveNexPatientID);
                var medications = await service.Medications(patient.NorveNexPatientID, token);
                var allergies = await service.Allergies(patient.NorveNexPatientID, token);
                var insurance = await service.Insurance(patient.NorveNexPatientID, token);
                var team = await service.HealthcareTeam(patient.NorveNexPatientID, token);

                // A cancelled token, or a patient deleted during the awaits, ends the whole
                // download. Nothing is written for this patient and no update time is recorded.
                if (token.IsCancellationRequested || !patient.IsValid)
                    return;

                // The children are keyed by the patient's record ID, as Patient.LinkProfileInfo does; the
                // patient's own key stays as the settings download made it.
                foreach (var medication in medications.JSONArray ?? new List<Medication.MedicationInformation>())
                    foreach (var detail in medication.ListItems) { detail.RxID = medication.RxID; detail.SetKey(); }
                foreach (var allergy in allergies.JSONArray ?? new List<Allergy>()) { allergy.PioneerPersonID = patient.PioneerPersonID; allergy.SetKey(); }
                foreach (var policy in insurance.JSONArray ?? new List<InsurancePolicy>()) { policy.PioneerPersonID = patient.PioneerPersonID; policy.SetKey(); }
                foreach (var member in team.JSONArray ?? new List<HealthcareTeamMember>()) { member.PioneerPersonID = patient.PioneerPersonID; member.SetKey(); }

                RealmManager.Write(() =>
                {
                    Replace(patient.Medications, medications);
                    Replace(patient.Allergies, allergies);
                    Replace(patient.ThirdPartyPayMethods, insurance);
                    Replace(patient.HealthTeamMembers, team);
                    patient.TimeOfLastProfileDownload = DateTimeOffset.Now;
                });

                // One failed list for any patient leaves allDownloaded false, so
                // LatestProfileUpdate is not advanced even though the other lists were written.
                allDownloaded &= !(medications.IsError || allergies.IsError || insurance.IsError || team.IsError);
            }

            if (allDownloaded)
            {
                LatestProfileUpdate.Update(DateTimeOffset.Now);
                Patient.ProfileCalled = true;
            }
            else
            {
                Log.Warning("Profile download incomplete");
            }
        }

        static void Replace<T>(IList<T> stored, BaseResponseJSONArray<T> response) where T : Realms.RealmObject
        {
            // A response whose array is null counts as failed rather than as an empty list, so the
            // stored items are kept.
            if (response == null || response.IsError || response.JSONArray == null)
                return;

            // Items under a stored key update that object, so what links to it (a reminder's medication) stays linked.
            RealmManager.AddOrUpdate(response.JSONArray, true);
            // For example, with stored A and B and a response of B and C, B and C are added or
            // updated, A is deleted from Realm, and the list becomes B, C in the response's order.
            RealmManager.Remove(stored.Except(response.JSONArray).ToList(), true);
            stored.Clear();
            foreach (var item in response.JSONArray)
                stored.Add(item);
        }
    }
}
