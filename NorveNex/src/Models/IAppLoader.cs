/*
 * Contract for loading startup data. Both settings methods return the settings response: one loads
 * patients and locations, the other loads patients only. A separate call loads locations for one
 * group owner, and every call accepts a cancellation token.
 */
using NorveNex.Models.Settings;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorveNex.Models
{
    public interface IAppLoader
    {
        Task<SettingsResponse> SettingsPatientsAndLocations(CancellationToken token = default);
        Task<SettingsResponse> SettingsAndPatients(CancellationToken token = default);
        Task Locations(Guid groupOwnerID, CancellationToken token = default);
    }
}
