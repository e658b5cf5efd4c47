/*
 * Lists an IPv4 broadcast address for every interface that is up, one per IPv4 unicast address, by
 * setting each host bit of that address.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

public static class IPAddressUtility {
    /// <summary>
    /// The IPv4 broadcast address (address | ~mask) of each network interface that is up.
    /// </summary>
    public static List<IPAddress> GetBroadcastAdresses () {
        List<IPAddress> broadcastAddresses = new List<IPAddress>();
        foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces()) {
            if (networkInterface.OperationalStatus != OperationalStatus.Up) {
                continue;
            }

            foreach (UnicastIPAddressInformation unicast in networkInterface.GetIPProperties().UnicastAddresses) {
                // IPv6 has no broadcast, so only IPv4 addresses are used.
                if (unicast.Address.AddressFamily != AddressFamily.InterNetwork) {
                    continue;
                }

                byte[] address = unicast.Address.GetAddressBytes();
                byte[] mask = unicast.IPv4Mask.GetAddressBytes();
                for (int i = 0; i < address.Length; i++) {
                    address[i] |= (byte) ~mask[i];
                }
                broadcastAddresses.Add(new IPAddress(address));
            }
        }
        return broadcastAddresses;
    }
}
