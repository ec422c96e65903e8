/*
 * Answers connectivity questions with System.Net.NetworkInformation, using the plugin only for its
 * ConnectionType enum, and probes the server with a HEAD request through one shared HttpClient.
 * Change notifications go through a single stored handler, so each Stop removes the handler of the
 * latest Start.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;
using Zalraria.Services.Request;

namespace Zalraria.Services.Connectivity
{
    /// <summary>
    /// Network status from the device's network interfaces, and a probe of the app's server.
    /// </summary>
    public class ConnectivityService : IConnectivityService
    {
        /// <summary>
        /// Static, so every probe from every instance reuses one client.
        /// </summary>
        private static readonly HttpClient _httpClient = RequestHelper.GetHttpClient(10);
        private NetworkAvailabilityChangedEventHandler _handler;

        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();

        public ConnectionType GetConnectionType()
        {
            // Only the first interface that is up and not loopback decides the type, in the order
            // the system lists interfaces; with none, the null switch value falls to Other.
            var network = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

            switch (network?.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Wireless80211:
                    return ConnectionType.WiFi;
                case NetworkInterfaceType.Ethernet:
                    return ConnectionType.Desktop;
                case NetworkInterfaceType.Ppp:
                case NetworkInterfaceType.Wwanpp:
                case NetworkInterfaceType.Wwanpp2:
                    return ConnectionType.Cellular;
                default:
                    return ConnectionType.Other;
            }
        }

        public Task StartConnectivityUpdates(Action<bool> actionOnChange)
        {
            // Only the latest handler is remembered, and StopConnectivityUpdates removes that one.
            _handler = (sender, e) => actionOnChange(e.IsAvailable);
            NetworkChange.NetworkAvailabilityChanged += _handler;
            return Task.CompletedTask;
        }

        public Task StopConnectivityUpdates()
        {
            NetworkChange.NetworkAvailabilityChanged -= _handler;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Any answer of the app's server, even an error status, means it can be reached.
        /// </summary>
        public async Task<bool> IsHostReachable()
        {
            try
            {
                var request = RequestHelper.BuildRequest(HttpMethod.Head, RequestHelper.BuildPath(string.Empty));
                // The response is disposed at once because only getting an answer matters; network
                // errors and time-outs throw and give false.
                using (await _httpClient.SendAsync(request))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
