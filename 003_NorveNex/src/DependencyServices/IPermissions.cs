using System.Threading.Tasks;
using Mobile.XamarinLib.DevicePermissions;

namespace NorveNex.DependencyServices
{
    public interface IPermissions
    {
        int LocationStatus { get; }
        int CameraStatus { get; }
        int PhotoStatus { get; }
        int ContactsStatus { get; }
        Task<bool> RequestNotificationPermission();
        Task<PermissionStatus> GetNotificationStatus();
    }
}
