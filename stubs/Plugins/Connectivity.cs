// Stand-in for Xam.Plugin.Connectivity: reports this machine's network interfaces that are up.
// The loopback counts as a wired (Desktop) link, so a server on 127.0.0.1 is reached through
// the app's internal address.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType
    {
        Cellular,
        WiFi,
        Desktop,
        Wimax,
        Other,
        Bluetooth
    }

    /// <summary>
    /// This stub has only IsConnected and ConnectionTypes. The plug-in's interface also has the
    /// ConnectivityChanged event and reachability checks.
    /// </summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }
        IEnumerable<ConnectionType> ConnectionTypes { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new MachineConnectivity();
    }

    internal class MachineConnectivity : IConnectivity
    {
        private static IEnumerable<NetworkInterface> Up =>
            NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up
                || (n.NetworkInterfaceType == NetworkInterfaceType.Loopback && n.OperationalStatus != OperationalStatus.Down));

        public bool IsConnected => Up.Any();

        public IEnumerable<ConnectionType> ConnectionTypes => Up.Select(n =>
        {
            switch (n.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Wireless80211: return ConnectionType.WiFi;
                case NetworkInterfaceType.Wwanpp:
                case NetworkInterfaceType.Wwanpp2: return ConnectionType.Cellular;
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.GigabitEthernet:
                case NetworkInterfaceType.Loopback: return ConnectionType.Desktop;
                default: return ConnectionType.Other;
            }
        }).Distinct().ToList();
    }
}
