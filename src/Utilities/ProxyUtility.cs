using System.Net;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.Utilities
{
    public static class ProxyUtility
    {
        /// <summary>
        /// The web proxy for a stored proxy: null when there is none or it is None; for Manual, the
        /// address and port, with credentials when a user name is set.
        /// </summary>
        public static WebProxy ConvertProxyToWebProxy(Proxy proxy)
        {
            if (proxy is null || proxy.ProxyOption == EProxyOption.None)
            {
                return null;
            }
            WebProxy webProxy = new WebProxy(proxy.Address, proxy.Port);
            if (!string.IsNullOrEmpty(proxy.UserName))
            {
                webProxy.Credentials = new NetworkCredential(proxy.UserName, proxy.Password);
            }
            return webProxy;
        }
    }
}
