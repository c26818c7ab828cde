/*
 * Verifies a family member and then either links them to an existing patient record at this
 * location or creates them as a new patient. AddPatient pushes a verification page, and its
 * callback does all later work. That callback takes the target patient ID from
 * preselectedPatientId or from PromptUserForExistingPatient, which offers the patients from other
 * locations who are not yet at this one. A non-null ID links this location to that patient, while
 * a null ID creates a new patient. Both success paths refresh settings and the profile, sync
 * recent messages, hide the loading screen and then call Completion(true).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.DependencyServices;
using NorveNex.Models.Locations;
using NorveNex.Models.Patients;
using NorveNex.Models.Registration;
using NorveNex.Models.ServiceRequests.LocationServices;
using NorveNex.Models.ServiceRequests.PatientServices;
using NorveNex.Models.ServiceRequests.PushNotifications;
using NorveNex.Models.Messaging;
using NorveNex.Models.Patients.Profile;
using NorveNex.Models.Settings;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace NorveNex.UI.ReusableControls.PatientSelection
{
    public class AddPatientWizard
    {
        /// <summary>
        /// The push is not awaited, so this method returns at once. Completion(false) is called
        /// only when verification fails, and server errors or a cancelled prompt return without
        /// calling Completion at all.
        /// </summary>
        public static void AddPatient(Page currentPage, Location Location, Action<bool> Completion, string preselectedPatientId = null)
        {
            currentPage.Navigation.PushAsync(new PatientVerificationPage(AppResources.APW_FamilyMemberInfo, Location, async (succeeded, newPatient) =>
            {
                if(!succeeded)
                {
                    Completion(false);
                    return;
                }

                // The prompt yields (null, false) on cancel, (id, true) for a chosen existing
                // patient and (null, true) for the new-patient option. A preselected ID skips the
                // prompt entirely.
                var temp = preselectedPatientId != null ? (preselectedPatientId, true) : await PromptUserForExistingPatient(currentPage, Location);

                // Item2 false means the user cancelled, so nothing more happens and Completion is
                // not invoked.
                if (!temp.Item2)
                    return;

                await Xamarin.Forms.DependencyService.Get<ILoadingScreen>().ShowLoadingScreen("Adding Patient...");

                // An empty preselected string still produces "" here, because temp.Item1 was built
                // from it too. "" is not null, so it takes the linking branch below.
                var norveNexPatientIDBeingAddedTo = !string.IsNullOrEmpty(preselectedPatientId) ? preselectedPatientId : temp.Item1;

                // A non-null ID links an existing patient to this location, and a null ID means
                // the new-patient option was chosen.
                if (norveNexPatientIDBeingAddedTo != null)
                {
                    var patientAddedToLocationResponse = await AddPatientLocationRequest.AddLocationToPatient(
                                                             norveNexPatientIDBeingAddedTo,
                                                             newPatient?.PersonID?.ToString(),
                                                             Location?.DataExchangeIdentifier);
                    
                    // On error the loading screen is hidden before the alert, and the method
                    // returns without calling Completion.
                    if(patientAddedToLocationResponse.IsError)
                    {
                        await Xamarin.Forms.DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                        await currentPage.DisplayAlert(title: "Error",
                            message: patientAddedToLocationResponse.ErrorMessage,
                            cancel: "Ok");
                        return;
                    }

                    // We need to refresh the profile, because of adding this location, so everything else can line up
                    await SettingsRequest.Settings();
                    await ProfileInfoManager.DownloadProfileInfo();

                    // indicate we are at this location
                    NorveNex.Models.Device.UpdateDeviceStatusInfoRequest.UpdateDeviceStatusInfo(false);

                    // Enroll to receive notifications for this patient at this location
                    EnrollNotificationRequest.EnrollNotifications();

                    // Fetch recent messages
                    await NorveNex.Models.Messaging.SyncMessagesRequest.FetchRecentMessagesForPatient(newPatient?.PersonID?.ToString(), newPatient.DataExchangeIdentifier?.ToString(), true);

                    
                    // The loading screen is hidden only after every refresh and sync step above
                    // has finished.
                    await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();


                    await currentPage.DisplayAlert("Success", "Successfully Added Patient!", "Ok");

                        // This runs only after the user dismisses the success alert, because
                        // DisplayAlert is awaited.
                        Completion(true);

                }
                else
                {
                    // Creates a new patient record from the verified person's data.
                    var addPatientResponse = await AddPatientRequest.AddPatient(
                                                 newPatient?.LastName,
                                                 newPatient?.NorveNexPatientID?.ToString(),
                                                 newPatient?.PersonID?.ToString(),
                                                 newPatient?.DataExchangeIdentifier.ToString());

                    if(addPatientResponse.IsError)
                    {
                        await Xamarin.Forms.DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                        await currentPage.DisplayAlert("Error", addPatientResponse.ErrorMessage, "Ok");

                    } else {

                        // We need to refresh the profile, because of adding this location, so everything else can line up
                        await SettingsRequest.Settings();
                        await ProfileInfoManager.DownloadProfileInfo();

                        // Fetch recent messages
                        await NorveNex.Models.Messaging.SyncMessagesRequest.FetchRecentMessagesForPatient(newPatient?.PersonID?.ToString(), newPatient?.DataExchangeIdentifier?.ToString(), true);
                        
                        await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                        

                            // Any messages carried by the response are shown before the success
                            // alert.
                            await addPatientResponse.ShowMessages(currentPage);

                        await currentPage.DisplayAlert("Success", "Successfully Added Patient!", "Ok");

                            Completion(true);
                    }
                }
            })); 
        }

        private static async Task<(string, bool)> PromptUserForExistingPatient(Page currentPage, Location Location)
        {
            string NorveNexPatientIDBeingAddedTo = null;

            // The target location's patients are loaded first so that they can be left out of the
            // candidate list.
            var patientsAtThisLocation = await Location.GetPatientsAsync(false);

            var patientsAtOtherLocations = new List<Patient>();

            var allLocations = await LocationManager.GetAllLocationsAsync();
            foreach (var location in allLocations)
            {
                foreach (var patient in await location.GetPatientsAsync(false))
                {
                    // Location IDs are compared case-insensitively. This break leaves only the
                    // inner loop, so the target location contributes no patients and the remaining
                    // locations are still scanned.
                    if (location?.QuariDorLocationID?.ToLower() == Location?.QuariDorLocationID?.ToLower())
                        break;

                    // This check stops a patient enrolled at several other locations from being
                    // listed more than once, matching on NorveNexPatientID without regard to case.
                    var isDuplicate = false;
                    foreach (var toAdd in patientsAtOtherLocations)
                    {
                        if (patient?.NorveNexPatientID?.ToLower() == toAdd?.NorveNexPatientID?.ToLower())
                        {
                            isDuplicate = true;
                            break;
                        }
                    }

                    var alreadyPartOfLocation = false;
                    foreach (var existingPatient in patientsAtThisLocation)
                    {
                        if (existingPatient?.NorveNexPatientID?.ToLower() == patient?.NorveNexPatientID?.ToLower())
                        {
                            alreadyPartOfLocation = true;
                            break;
                        }
                    }


                    if (!isDuplicate && !alreadyPartOfLocation)
                        patientsAtOtherLocations.Add(patient);
                }
            }


            // One extra slot at the end holds the new-patient option.
            var patientNames = new string[patientsAtOtherLocations.Count + 1];

            for (var i = 0; i < patientsAtOtherLocations.Count; i++)
            {
                var patient = patientsAtOtherLocations[i];

                // FullName is preferred, and the fallback joins FirstName and LastName with no
                // space between them.
                var name = patient.FullName ?? patient.FirstName + patient.LastName;
                var uniqueName = name;
                var suffix = 2;
                // This loop makes each name unique, so three patients named "Ann Lee" become "Ann
                // Lee", "Ann Lee (2)" and "Ann Lee (3)". For the third one, "(2)" is already
                // taken, so the suffix advances to 3.
                while (patientNames.Contains(uniqueName))
                    uniqueName = $"{name} ({suffix++})";

                patientNames[i] = uniqueName;
            }

            patientNames[patientsAtOtherLocations.Count] = AppResources.This_is_a_new_patient;

            // The array always holds at least the new-patient entry. With no other candidates, no
            // sheet is shown and (null, true) is returned, which means a new patient.
            if (patientNames.Length > 1) // if aren't no options, then the patient info is always unique
            {
                var patient = await currentPage.DisplayActionSheet(AppResources.Who_are_you_trying_to_add, AppResources.Cancel, null, patientNames);

                // A null result means the sheet was dismissed without a choice, which is treated
                // the same as Cancel.
                if (patient == null || patient == AppResources.Cancel)
                    return (null, false);

                // The selected index is found by string equality, which is unambiguous because the
                // names were made unique. Choosing the final new-patient entry gives an index
                // equal to Count, so the ID stays null.
                var patientIndex = 0;
                for (var i = 0; i < patientNames.Length; i++)
                {
                    if (patient == patientNames[i])
                    {
                        patientIndex = i;
                        break;
                    }
                }

                if (patientIndex < patientsAtOtherLocations.Count)
                    NorveNexPatientIDBeingAddedTo = patientsAtOtherLocations[patientIndex].NorveNexPatientID;
            }

            return (NorveNexPatientIDBeingAddedTo, true);
        }
    }
}
