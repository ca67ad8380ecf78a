/*
 * Holds one action reply from a relay service: host id, payload and update time.
 */
using System;

namespace Script.Collaboration.RelayServiceResponse
{
    public class ActionResponse
    {
        public string HostId;
        public string Payload;
        public DateTime UpdatedAt;
    }
}
