/*
 * Three levels of network reachability: none, carrier data, or Wi-Fi.
 */
using ServiceTimesheet.App.Native.Models;

namespace ServiceTimesheet.App.Native.Services
{
    public enum NetworkStatus
    {
        NotReachable, ReachableViaCarrierDataNetwork, ReachableViaWiFiNetwork
    }
}
