/*
 * Mirrors Xamarin.Essentials SecureStorage: async string get and set by key, plus single and full
 * removal.
 */
using System.Threading.Tasks;

namespace NorveNex.Models.XamarinEssentials
{
    public interface ISecureStorage
    {
        Task<string> GetAsync(string key);

        Task SetAsync(string key, string value);

        bool Remove(string key);

        void RemoveAll();
    }
}
