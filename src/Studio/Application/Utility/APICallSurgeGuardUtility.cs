using System;
using System.Collections.Generic;

namespace Studio.Application.Utility
{
    /// <summary>
    /// Keeps a web API from being called again and again for the same key: a call for a key is
    /// allowed only when the last allowed call for that key is at least the given number of
    /// seconds ago.
    /// </summary>
    public class APICallSurgeGuardUtility
    {
        private readonly TimeSpan _minimumInterval;
        private readonly Dictionary<string, DateTime> _lastCallTimeByKey = new Dictionary<string, DateTime>();
        private readonly object _syncRoot = new object();

        public APICallSurgeGuardUtility(int minimumIntervalInSeconds)
        {
            _minimumInterval = TimeSpan.FromSeconds(minimumIntervalInSeconds);
        }

        /// <summary>
        /// True when the key may be called now; the call is then recorded, so asking again within
        /// the interval gives false.
        /// </summary>
        public bool IsReadyToCall(string key)
        {
            var now = DateTime.UtcNow;
            lock (_syncRoot)
            {
                if (_lastCallTimeByKey.TryGetValue(key, out var lastCallTime) && now - lastCallTime < _minimumInterval)
                {
                    return false;
                }

                _lastCallTimeByKey[key] = now;
                return true;
            }
        }
    }
}
