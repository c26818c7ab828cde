/*
 * Contract for an asynchronous authentication attempt whose Task yields a bool.
 */
using System.Threading.Tasks;

namespace NorveNex.Models.Security
{
    public interface IBioAuthManager
    {
        Task<bool> Authenticate();
    }
}
