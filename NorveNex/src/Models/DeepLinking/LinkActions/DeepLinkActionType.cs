/*
 * Enumerates the kinds of action a deep link can be classified as.
 */
namespace NorveNex.Models.DeepLinking.LinkActions
{
    public enum DeepLinkActionType
    {
        Registration,
        Messaging,
        Refill,
        Profile,
        Reminder,
        Validate,
        Unknown,
        Login
    }
}
