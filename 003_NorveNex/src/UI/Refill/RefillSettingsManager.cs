using System.Collections.Generic;
using NorveNex.Framework.Model.Refill;
using NorveNex.Models.Locations;
using NorveNex.Models.Patients;
using NorveNex.Models.Refill;

namespace NorveNex.UI.Refill
{
    // Declared for the refill workflow; its members are written with the refill jobs.
    public class RefillSettingsManager
    {
        public ConveyanceOptionsResponse ConveyanceOptionsResponse { get; private set; }

        public RefillSettingsManager(List<Patient> patients, Location location)
        {
        }

        public static string GetDisclaimerText(ConveyanceOptionsResponse options, PickupType pickupType, bool lastNote)
        {
            return null;
        }
    }
}
