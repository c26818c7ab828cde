/*
 * Downloads a pharmacy's conveyance options for the patients of one refill and derives its
 * disclaimer and last-note texts from them. BeginDownload starts the request early so it can run
 * in the background. WaitForDownloadToFinish later awaits that request, starting it itself if none
 * was begun. ResolveAnyErrors then decides whether the flow may go on, and restarts the request
 * when the response is missing or an error. The Has* properties and GetDisclaimerText all read the
 * stored response through one shared filter, Disclaimers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.DependencyServices;
using NorveNex.Framework.Model.Refill;
using NorveNex.Models.Locations;
using NorveNex.Models.Patients;
using NorveNex.Models.Refill;
using NorveNex.Models.ServiceRequests.Refill;
using NorveNex.UI.Utilities;
using Xamarin.Forms;

namespace NorveNex.UI.Refill
{
    /// <summary>
    /// The pharmacy's refill settings for the patients of one refill: its conveyance options (downloaded in the
    /// background while the user picks medications), and the disclaimers and last notes of each way of getting the order.
    /// </summary>
    public class RefillSettingsManager
    {
        private readonly List<Patient> Patients;
        private readonly Location Location;
        /// <summary>
        /// Null until BeginDownload runs; each call replaces it, so waiting always awaits the most
        /// recent request.
        /// </summary>
        private Task DownloadTask;

        /// <summary>
        /// Assigned only when an awaited request returns, so a restarted download leaves the
        /// previous response in place until the new one arrives.
        /// </summary>
        public ConveyanceOptionsResponse ConveyanceOptionsResponse { get; private set; }

        /// <summary>
        /// Read before any response exists, these are false, because Disclaimers treats a null
        /// response as an empty list.
        /// </summary>
        public bool HasPickupDisclaimers => HasDisclaimer(PickupType.Pickup, false);
        public bool HasDeliveryDisclaimers => HasDisclaimer(PickupType.Delivery, false);
        public bool HasMailDisclaimers => HasDisclaimer(PickupType.Mail, false);

        public bool HasPickupLastNote => HasDisclaimer(PickupType.Pickup, true);
        public bool HasDeliveryLastNote => HasDisclaimer(PickupType.Delivery, true);
        public bool HasMailLastNote => HasDisclaimer(PickupType.Mail, true);

        public RefillSettingsManager(List<Patient> patients, Location location)
        {
            // A null list becomes empty, so Download's Select never runs on null; a null location
            // sends a null identifier instead.
            Patients = patients ?? new List<Patient>();
            Location = location;
        }

        public void BeginDownload()
        {
            DownloadTask = Download();
        }

        private async Task Download()
        {
            ConveyanceOptionsResponse = await ConveyanceOptionsRequest.SendConveyanceOptionsRequest(
                Location?.DataExchangeIdentifier, Patients.Select(p => p.NorveNexPatientID).ToList());
        }

        public async Task WaitForDownloadToFinish()
        {
            if (DownloadTask == null)
            {
                BeginDownload();
            }

            // A download that already finished while the user picked medications shows no loading
            // screen at all.
            if (!DownloadTask.IsCompleted)
            {
                await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(AppResources.LoadingMessage_PickupOptions);
                await DownloadTask;
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
            }
        }

        /// <summary>
        /// True when the options are there to go on with; otherwise tells the user and starts a new download for the next try.
        /// </summary>
        public async Task<bool> ResolveAnyErrors()
        {
            if (ConveyanceOptionsResponse != null && !ConveyanceOptionsResponse.IsError)
            {
                return true;
            }

            await ContentPageUtilities.GetCurrentContentPage().DisplayAlert(AppResources.Error, AppResources.RefillWorkflow_PharmacyInfo_Error, AppResources.StandardButtons_Ok);
            // Restarting here means the next WaitForDownloadToFinish awaits a fresh request rather
            // than the failed one.
            BeginDownload();
            return false;
        }

        private bool HasDisclaimer(PickupType pickupType, bool lastNote)
        {
            return Disclaimers(ConveyanceOptionsResponse, pickupType, lastNote).Any();
        }

        /// <summary>
        /// The pharmacy's disclaimer (or, with lastNote, its last note) for a way of getting the order, one paragraph per text.
        /// </summary>
        public static string GetDisclaimerText(ConveyanceOptionsResponse options, PickupType pickupType, bool lastNote)
        {
            var texts = Disclaimers(options, pickupType, lastNote).Select(d => d.Text).ToList();
            if (texts.Count == 0)
            {
                // Example: no usable pickup disclaimer returns the default resource text, while no
                // usable last note returns null, so a caller can tell that there is no last note
                // to show.
                return lastNote ? null : AppResources.RefillDisclaimerPage_Default_DisclaimerText;
            }

            // Texts "A" and "B" become "A<br><br>B", an HTML blank line between paragraphs.
            return string.Join("<br><br>", texts);
        }

        private static IEnumerable<RefillDisclaimer> Disclaimers(ConveyanceOptionsResponse options, PickupType pickupType, bool lastNote)
        {
            DisclaimerType type;
            switch (pickupType)
            {
                case PickupType.Delivery:
                    type = lastNote ? DisclaimerType.DeliveryLastNote : DisclaimerType.Delivery;
                    break;
                case PickupType.Mail:
                    type = lastNote ? DisclaimerType.MailLastNote : DisclaimerType.Mail;
                    break;
                // Every type other than Delivery and Mail, Pickup included, maps to the pickup
                // disclaimer types.
                default:
                    type = lastNote ? DisclaimerType.PickupLastNote : DisclaimerType.PickupDisclaimerMobile;
                    break;
            }

            // Entries whose text is empty or whitespace are dropped before Any() counts them, so
            // they never make a Has* property true; the rest keep their DisplaySequence order.
            return (options?.RefillDisclaimers ?? new List<RefillDisclaimer>())
                .Where(d => d.Type == type && !string.IsNullOrWhiteSpace(d.Text))
                .OrderBy(d => d.DisplaySequence);
        }
    }
}
