/*
 * Console helper that finds IPv4 addresses of network interfaces that are up, filtered by
 * interface type. GetLocalIPv4 gives a single address and GetAllLocalIPv4 gives every match. Main
 * prints the single address for Ethernet and for wireless, then every Ethernet address, and waits
 * for Enter.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace Dorvorio.IO.Update {
    public class MyIpAddress {
        public static void Main(string[] args) {
            Console.WriteLine(GetLocalIPv4(NetworkInterfaceType.Ethernet));
            Console.WriteLine(GetLocalIPv4(NetworkInterfaceType.Wireless80211));
            Console.WriteLine("List of all IPv4s:");
            foreach (var s in GetAllLocalIPv4(NetworkInterfaceType.Ethernet)) {
                Console.WriteLine(s);
            }
            Console.WriteLine("Press enter to exit.");
            Console.ReadLine();
        }

        public static string GetLocalIPv4(NetworkInterfaceType _type) {
            // Stays "" when no interface of the type is up or none of them has an IPv4 address.
            var output = "";
            foreach (var item in NetworkInterface.GetAllNetworkInterfaces()) {
                if (item.NetworkInterfaceType == _type && item.OperationalStatus == OperationalStatus.Up) {
                    foreach (var ip in item.GetIPProperties().UnicastAddresses) {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork) {
                            // Overwritten on each match, so with several IPv4 addresses the last
                            // one enumerated is returned.
                            output = ip.Address.ToString();
                        }
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Gets a list of string containing all ipv4 connected to current machine. If more than one network card is available, then
        /// more than one ipv4 is returned.
        /// </summary>
        public static string[] GetAllLocalIPv4(NetworkInterfaceType _type) {
            // Addresses appear in interface enumeration order. IPv6 addresses are skipped, and the
            // result is an empty array rather than null when nothing matches.
            var ipAddrList = new List<string>();
            foreach (var item in NetworkInterface.GetAllNetworkInterfaces()) {
                if (item.NetworkInterfaceType == _type && item.OperationalStatus == OperationalStatus.Up) {
                    foreach (var ip in item.GetIPProperties().UnicastAddresses) {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork) {
                            ipAddrList.Add(ip.Address.ToString());
                        }
                    }
                }
            }
            return ipAddrList.ToArray();
        }
    }
}
