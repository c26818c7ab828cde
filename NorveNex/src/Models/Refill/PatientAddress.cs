/*
 * Represents a patient address and turns it into display text, choosing between a no-address
 * message, a problem message or a two-line address.
 */
namespace NorveNex.Models.Refill
{
    public class PatientAddress
    {
        public string AddressID { get; set; }
        public string StreetAddress1 { get; set; }
        public string StreetAddress2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string ZipPlus4 { get; set; }
        public string GetPatientAddress()
        {
            // Any one of street, city, state or ZIP being null or empty counts as a problem;
            // StreetAddress2 and ZipPlus4 are never checked.
            if (ProblemWithAddress())
            {
                // All four missing gives the no-address message; only some missing, such as a
                // street with no ZIP, gives the problem message.
                if (IsAddressNullOrEmpty())
                {
                    return AppResources.PickUpInfoSubmitRefillPage_NoAddress;
                }
                else
                {
                    return AppResources.PickUpInfoSubmitRefillPage_ProblemWithAddress;
                }
            }
            else
            {
                // First line is StreetAddress1, second is city, state and ZIP separated by spaces;
                // StreetAddress2 and ZipPlus4 are left out.
                return StreetAddress1 + "\n" + City + " " + State + " " + ZipCode;
            }
        }
        public bool ProblemWithAddress()
        {
            if (string.IsNullOrEmpty(StreetAddress1) || string.IsNullOrEmpty(City) || string.IsNullOrEmpty(State) || string.IsNullOrEmpty(ZipCode))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public bool IsAddressNullOrEmpty()
        {
            if (string.IsNullOrEmpty(StreetAddress1) && string.IsNullOrEmpty(City) && string.IsNullOrEmpty(State) && string.IsNullOrEmpty(ZipCode))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
