/*
 * Contract that sets the notification badge to the given integer.
 */
namespace NorveNex.DependencyServices
{
    public interface INotificationBadgeManager
    {
        void SetBadgeNumber(int number);
    }
}
