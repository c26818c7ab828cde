/*
 * Contract for a three-button alert whose result is an int, awaited asynchronously.
 */
using System.Threading.Tasks;

namespace NorveNex.DependencyServices
{
    public interface ICustomAlert
    {
        Task<int> ShowCustomAlert(string title, string message, string btn1, string btn2, string btn3);
    }
}
