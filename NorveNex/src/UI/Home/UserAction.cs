/*
 * Home screen actions numbered from 0, starting with Refill.
 */
namespace NorveNex.UI.Home
{
    public enum UserAction
    {
        Refill = 0,
        Profile,
        Medications,
        Insurance,
        Allergies,
        HealthcareTeam
    }
}
