// Stand-in for Acr's network service, a device service: it reports this machine's network state,
// counting loopback, since the app's server stand-in runs on 127.0.0.1.
using System.Linq;
using System.Net.NetworkInformation;

namespace Acr.XamForms.Mobile.Net
{
    public interface INetworkService
    {
        bool IsConnected { get; }
    }

    public class NetworkService : INetworkService
    {
        /// <summary>
        /// True when a network is available, or, failing that, when a loopback interface is up
        /// (GetIsNetworkAvailable leaves loopback out).
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return NetworkInterface.GetIsNetworkAvailable()
                    || NetworkInterface.GetAllNetworkInterfaces().Any(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up);
            }
        }
    }
}
