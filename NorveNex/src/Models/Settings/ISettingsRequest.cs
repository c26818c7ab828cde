/*
 * Contract for requesting app settings as a cancellable settings response.
 */
using System.Threading;
using System.Threading.Tasks;

namespace NorveNex.Models.Settings
{
    public interface ISettingsRequest
    {
        Task<SettingsResponse> Settings(CancellationToken token = default);
    }
}
