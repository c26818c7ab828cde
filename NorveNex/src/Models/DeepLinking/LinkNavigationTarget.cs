/*
 * Enumerates where navigation goes for a deep link, from login and location selection to error
 * outcomes.
 */
namespace NorveNex.Models.DeepLinking
{
    public enum LinkNavigationTarget
    {
        NotLoggedIn,
        AddLocation,
        SinglePatient,
        MultiplePatients,
        UnknownError,
        NoParameters,
        LocationSelection,
        NoPatientDataFound
    }
}
