/*
 * Holds session details from a relay service: id, host name, IP address, port and server time.
 */
using System;

namespace Script.Collaboration.RelayServiceResponse
{
    public class SessionInfoResponse
    {
        public string Id;
        public string HostName;
        public string IpAddress;
        public int PortNo;
        public DateTime ServerDateTime;
    }
}
