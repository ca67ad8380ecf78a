// Stand-in for the UPnP NAT helper (class UPnP.NAT): a router is a device, and this machine answers as on
// a network without a UPnP router. Discover finds none; port rules cannot be changed without one.
using System;
using System.Net.Sockets;

namespace UPnP
{
    public class NAT
    {
        // Whether a UPnP router was found (never, here).
        public static bool Discover()
        {
            return false;
        }

        public static void DeleteForwardingRule(int port, ProtocolType protocol)
        {
            throw new InvalidOperationException("No UPnP router was discovered; call Discover first.");
        }
    }
}
