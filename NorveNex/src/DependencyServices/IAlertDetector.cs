/*
 * Contract reporting through a bool whether an alert is currently showing.
 */
namespace NorveNex.DependencyServices
{
    public interface IAlertDetector
    {
        bool IsAlertShowing();
    }
}
