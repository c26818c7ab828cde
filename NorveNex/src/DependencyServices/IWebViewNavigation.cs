/*
 * Contract to hand over a web view object and navigate it back.
 */
using System.Threading.Tasks;

namespace NorveNex.DependencyServices
{
    public interface IWebViewNavigation
    {
        Task NavigateBack();
        void SetWebView(object webView);
    }
}
