/*
 * Keeps a map from host names to replacement host names, which RequestClient uses to rewrite
 * request URIs. Entries are added or overwritten, removed, and looked up by exact key.
 */
using System.Collections.Generic;

namespace Studio.NorveVik
{
    public class HostResolver
    {
        private readonly Dictionary<string, string> _mappedHosts;

        public HostResolver()
        {
            _mappedHosts = new Dictionary<string, string>();
        }

        public HostResolver(Dictionary<string, string> hosts)
        {
            // The given dictionary is stored by reference, so the caller's later changes to it
            // show up in lookups.
            _mappedHosts = hosts;
        }

        public void MapHost(string host, string dest)
        {
            // Mapping a host that is already present replaces its destination instead of throwing.
            _mappedHosts[host] = dest;
        }

        public bool TryResolve(string host, out string dest)
        {
            return _mappedHosts.TryGetValue(host, out dest);
        }

        public void RemoveHost(string originalHost)
        {
            // Removing a host that is not mapped does nothing.
            _mappedHosts.Remove(originalHost);
        }
    }
}
