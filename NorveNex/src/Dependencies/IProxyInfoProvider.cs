/*
 * Contract returning a WebProxy from GetProxySettings, with no arguments taken.
 */
using System.Net;

namespace NorveNex.Dependencies
{
    public interface IProxyInfoProvider
    {
        WebProxy GetProxySettings();
    }
}
