/*
 * String keys shared by the code that sends a message and the code that listens for it.
 */
namespace NorveNex.Models
{
    public class MessagingCenterConstants
    {
        public const string ON_RESUME = "OnResume";
        public const string MESSAGES_ADDED_OR_DELETED = "MessagesAddedOrDeleted";
        public const string RELOAD_TOOLBAR = "ReloadToolbar";
    }
}
