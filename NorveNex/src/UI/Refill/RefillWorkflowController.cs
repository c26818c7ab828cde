/*
 * Drives the refill wizard by pushing one page per step and giving each page a callback that calls
 * the next step, so the chain of callbacks sets the order of pages. One RefillSettingsManager
 * starts its download at the first page and is passed along every step; the pickup-prep step waits
 * for that download before going on. The pickup-info page builds a RefillRequestInfo holding the
 * method, comment, medications and any pickup time, and later steps fill it in until SubmitRefill
 * sends it. The completion action and the return URL pair kept in fields are read only when the
 * success page is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;

using Xamarin.Forms;
using NorveNex.Models;
using NorveNex.Models.Locations;
using NorveNex.Models.Patients;
using NorveNex.Models.Refill;
using NorveNex.Models.Security;
using NorveNex.ServiceRequests.Refill.GetRefills;
using NorveNex.ServiceRequests.Refill.SubmitRefill;
using NorveNex.UI.Home;
using NorveNex.UI.Refill;
using NorveNex.UI.Utilities;
using NorveNex.Framework.Model.Refill;

namespace NorveNex.UI.Refill
{
    public class RefillWorkflowController
    {
        /// <summary>
        /// These fields are set only by the object initializer in ShowRefillWorkflow and are passed
        /// on unchanged to RefillSuccessPage.
        /// </summary>
        Action completion;
        string returnURL;
        string returnURLName;

        /// <summary>
        /// The controller instance is held by no field; it stays alive through the closures that
        /// each pushed page keeps for its callback.
        /// </summary>
        public static void ShowRefillWorkflow(List<Patient> patientList, Location location, Action completion, string returnURL = null, string returnURLName = null)
        {
            var refillWorkflowController =
                new RefillWorkflowController()
                {
                    completion = completion,
                    returnURL = returnURL,
                    returnURLName = returnURLName
                };
            // The first page is pushed before the start is logged; the log records only whether
            // returnURL is non-empty, so null or "" logs "False".
            refillWorkflowController.ShowRefillPrep(patientList, location);

            Log.Information ("REFILL : User Started the Refill Flow. Details: {@Details}", new {
                DataExchangeIdentifier = location?.DataExchangeIdentifier ?? "DEI was null",
                HasReturnURL = (!string.IsNullOrEmpty (returnURL)).ToString ()
            });
        }

        /// <summary>
        /// Starting the download before the explanation page appears lets it run while the user
        /// reads that page and picks medications.
        /// </summary>
        void ShowRefillPrep(List<Patient> patientList, Location location)
        {
            var refillSettingsManager = new RefillSettingsManager (patientList, location);
            refillSettingsManager.BeginDownload ();

            ContentPageUtilities.CurrentNavigation.PushAsync(
                new RefillPrepExplanationPage(
                    ()=>{ ShowMedicationSelection(patientList, location, refillSettingsManager); }));
        }

        async Task ShowMedicationSelection(List<Patient> patientList, Location location, RefillSettingsManager refillSettingsManager)
        {
            // The selection callback receives the chosen RefillPrescriptionInfo list and moves on
            // to pickup prep with the same settings manager.
            await ContentPageUtilities.CurrentNavigation.PushAsync(new RefillMedicationListPage(patientList, location,
                (selectedMedications) => { ShowPickupPrep(location, selectedMedications, refillSettingsManager); }));
        }

        void ShowPickupPrep(Location location, List<RefillPrescriptionInfo> selectedMedications, RefillSettingsManager refillSettingsManager)
        {
            ContentPageUtilities.CurrentNavigation.PushAsync(new RefillPrepPickupPage(
                async ()=>{
                    // The download was begun in ShowRefillPrep; waiting here means
                    // ConveyanceOptionsResponse and the disclaimer and last-note flags are read
                    // only after it ends.
                    await refillSettingsManager.WaitForDownloadToFinish ();

                    // When ResolveAnyErrors reports false, no page is pushed and the user stays
                    // here; only the response's error text is logged, with placeholder text for
                    // any null part.
                    if (await refillSettingsManager.ResolveAnyErrors ()) {
                        ShowPickupInfo (selectedMedications, refillSettingsManager, location);
                    } else {
                        var data = new {
							DataExchangeIdentifier   = location?.DataExchangeIdentifier ?? "DEI was null",
							ErrorMessage			  = refillSettingsManager.ConveyanceOptionsResponse?.ErrorMessage ?? "Error Message was null",
							ErrorTextAddictional	  = refillSettingsManager.ConveyanceOptionsResponse?.ErrorTextAdditional ?? "Error Text Additional was null",
						};
						Log.Error(new Exception("REFILL : Get Conveyance Options Call Failed"), "REFILL : Get Conveyance Options Call Failed, {@Details}", data);
                    }
                }));
                
           
        }

        void ShowPickupInfo(List<RefillPrescriptionInfo> selectedMedications, RefillSettingsManager refillSettingsManager, Location location)
        {
            ContentPageUtilities.CurrentNavigation.PushAsync(new PickUpInfoSubmitRefillPage(
                refillSettingsManager.ConveyanceOptionsResponse, 
                selectedMedications, 
                (PickupType chosenDistributionMethod, string Comment) => {
                    
                    // The chosen method and comment come from the page; the selected medications
                    // and location come from earlier steps.
                    var _refillRequestInfo = new RefillRequestInfo()
                    {
                        Location = location,
                        ChosenDistributionMethod = chosenDistributionMethod,
                        Comment = Comment,
                        MedsToRefill = selectedMedications
                    };

                    // Disclaimers come first only when the settings flag them for the chosen
                    // method: Delivery with HasDeliveryDisclaimers true opens the disclaimer page,
                    // while Delivery with it false goes straight to confirmation. A method other
                    // than Pickup, Delivery or Mail never shows disclaimers and falls to the
                    // confirmation branch.
                    if(((_refillRequestInfo.ChosenDistributionMethod == PickupType.Pickup) && (refillSettingsManager.HasPickupDisclaimers)) ||
                        ((_refillRequestInfo.ChosenDistributionMethod == PickupType.Delivery) && (refillSettingsManager.HasDeliveryDisclaimers)) ||
                        ((_refillRequestInfo.ChosenDistributionMethod == PickupType.Mail) && (refillSettingsManager.HasMailDisclaimers)))
                    {
                        ShowDisclaimers(_refillRequestInfo, refillSettingsManager);
                    }
                    else
                    {
                        // Only Pickup asks for a pickup time; every other method goes to the
                        // confirmation page.
                        if(_refillRequestInfo.ChosenDistributionMethod == PickupType.Pickup)
                        {
                            ShowPickUpTime(_refillRequestInfo, refillSettingsManager);
                        }
                        else
                        {
                            ShowConfirmation(_refillRequestInfo, refillSettingsManager);
                        }
                    }
                }));
        }
       
        /// <summary>
        /// After the disclaimers are accepted, the same Pickup test as in ShowPickupInfo picks the
        /// next page, so both routes meet at the same steps.
        /// </summary>
        void ShowDisclaimers(RefillRequestInfo refillRequestInfo, RefillSettingsManager refillSettingsManager)
        {
            Application.Current.MainPage.Navigation.PushAsync(new RefillDisclaimerPage(refillRequestInfo.Location, refillRequestInfo.ChosenDistributionMethod, refillSettingsManager.ConveyanceOptionsResponse,
                () => {
                    if(refillRequestInfo.ChosenDistributionMethod == PickupType.Pickup)
                    {
                        ShowPickUpTime(refillRequestInfo, refillSettingsManager);
                    }
                    else
                    {
                        ShowConfirmation(refillRequestInfo, refillSettingsManager);
                    }
                }));
        }
        

        void ShowConfirmation(RefillRequestInfo refillRequestInfo, RefillSettingsManager refillSettingsManager)
        {            
            // The confirmation page gets only the conveyance options for the patients whose
            // medications were selected.
            App.Current.MainPage.Navigation.PushAsync(
                new DeliveryMailConfirmation(refillRequestInfo.ChosenDistributionMethod, refillSettingsManager.ConveyanceOptionsResponse.GetConveyanceOptionsPatientsWithSelectedMeds(refillRequestInfo.MedsToRefill),
                    () => {
                        ShowLastNoteIfNeededAndSubmitRefill(refillRequestInfo, refillSettingsManager);
                    }));          
        }

        void ShowPickUpTime(RefillRequestInfo refillRequestInfo, RefillSettingsManager refillSettingsManager) 
        {
            ContentPageUtilities.CurrentNavigation.PushAsync(new SelectPickUpTimePage(refillSettingsManager.ConveyanceOptionsResponse,
                (PickupTimeType userPickupTimeSelection) => {
                    // The choice is stored on the shared request object before branching, so the
                    // submitted request carries it on both paths.
                    refillRequestInfo.UserPickupTimeType = userPickupTimeSelection;
                    Log.Information ("REFILL : User Selected A Pickup Option. Details: {@Details}", new {
						DataExchangeIdentifier			= refillRequestInfo.Location.DataExchangeIdentifier ?? "DEI was null",
						PickupOption					= (userPickupTimeSelection.ToString() ?? "Pickup Option was null")
					});
					// Later adds a page for an exact time; any other option goes on to the last
					// note or submission with PickupTime left as it was.
					if(userPickupTimeSelection == PickupTimeType.Later)
					{
						ShowLaterPickUpTime(refillRequestInfo, refillSettingsManager);
					}
					else
					{
						ShowLastNoteIfNeededAndSubmitRefill(refillRequestInfo, refillSettingsManager);
					}
				}));
        }
        
        void ShowLaterPickUpTime(RefillRequestInfo refillRequestInfo, RefillSettingsManager refillSettingsManager)
        {
            ContentPageUtilities.CurrentNavigation.PushAsync(new LaterPickUpTimePage(refillSettingsManager, (DateTime? laterPickupTime) => {
                // The time may be null and is stored as given before the flow continues.
                refillRequestInfo.PickupTime = laterPickupTime;
                ShowLastNoteIfNeededAndSubmitRefill(refillRequestInfo, refillSettingsManager);
            }));
        }

        void ShowLastNoteIfNeededAndSubmitRefill(RefillRequestInfo refillRequestInfo, RefillSettingsManager refillSettingsManager)
        {
            // This uses the same per-method test as the disclaimers, but with the last-note flags;
            // Mail with HasMailLastNote false submits at once.
            if(((refillRequestInfo.ChosenDistributionMethod == PickupType.Pickup) && (refillSettingsManager.HasPickupLastNote)) ||
               ((refillRequestInfo.ChosenDistributionMethod == PickupType.Delivery) && (refillSettingsManager.HasDeliveryLastNote)) ||
               ((refillRequestInfo.ChosenDistributionMethod == PickupType.Mail) && (refillSettingsManager.HasMailLastNote)))
            {
                ShowLastNote(refillRequestInfo, refillSettingsManager);
            }
            else
            {
                // The task is discarded because SubmitRefill handles its own outcome by pushing
                // the success page or showing an alert.
                _ = SubmitRefill (refillRequestInfo);
            }
        }

        void ShowLastNote(RefillRequestInfo refillRequestInfo, RefillSettingsManager refillSettingsManager)
        {
            ContentPageUtilities.CurrentNavigation.PushAsync(new LastNotePage(refillSettingsManager.ConveyanceOptionsResponse, refillRequestInfo, () => {
                _ = SubmitRefill (refillRequestInfo);
            }));
        }

        /// <summary>
        /// After submitting, this pushes the success page on success; on error it asks a yes/no
        /// question.
        /// </summary>
        async Task SubmitRefill(RefillRequestInfo refillRequestInfo)
        {
            RefillSubmissionResult refillSubmissionResult = await RefillSubmissionManager.SubmitRefill(refillRequestInfo);
            
            if (!refillSubmissionResult.IsError) {
                ShowSuccess (refillSubmissionResult);
            } else {
				// A yes pops the navigation back to the first HomePage in the main page's stack; a
				// no leaves the user on the current page.
				bool shouldRetry = await ContentPageUtilities.GetCurrentContentPage ().DisplayAlert (
					AppResources.Something_Went_Wrong,
					AppResources.Failed_Refill_Action_Message,
					AppResources.Client_Yes, AppResources.Client_No);
				
				try {
	                if (shouldRetry) {
	                    await ContentPageUtilities.PopToPage (Application.Current.MainPage.Navigation.NavigationStack.Where (p => p.GetType () == typeof (HomePage)).FirstOrDefault ());
	                }
				}
				catch(Exception e)
				{
					var data = new {
						DataExchangeIdentifier = refillRequestInfo.Location?.DataExchangeIdentifier,
					};
					// An exception from the pop is logged with the location's identifier and not
					// rethrown.
					Log.Error(e, "PopToPage Exception RefillWorkflowController: {@Details}", data);
				}
            }
        }

        void ShowSuccess(RefillSubmissionResult refillSubmissionResult)
        {
            // The session's email address, the stored completion action and the return URL values
            // go to the success page.
            ContentPageUtilities.GetCurrentContentPage().Navigation.PushAsync(
                new RefillSuccessPage(NorveNex.Models.Security.User.UserSession.GetUserSession().UserData.EmailAddress, completion, refillSubmissionResult, returnURL, returnURLName));
        }
    }
}
