/*
 * Answers whether the PriviNex service is online. It queries the status API at most once every 60
 * seconds and otherwise returns the last stored answer; a missing status payload counts as
 * unavailable.
 */
using System;
using System.Threading.Tasks;
using PriviNex.Studio.BFF;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;

namespace Studio.Application.Services.Backend
{
    public class ThirdPartyServicesStatusService: IThirdPartyServicesStatusService
    {
        private const int k_UpdateIntervalSeconds = 60;
        private readonly IThirdPartyServicesStatusAPI _thirdPartyServicesStatusAPI;
        /// <summary>
        /// Starting at MinValue makes the first call always query the API.
        /// </summary>
        private DateTime _lastUpdate = DateTime.MinValue;
        private bool _isPriviNexServiceAvailable;

        public async UniTask<bool> IsPriviNexServiceAvailableAsync()
        {
            await UpdateThirdPartyServicesStatus();
            return _isPriviNexServiceAvailable;
        }

        private async Task UpdateThirdPartyServicesStatus()
        {
            // Local time is used. For example, a call 30 seconds after the last query returns the
            // stored flag without a request.
            if (DateTime.Now - _lastUpdate < TimeSpan.FromSeconds(k_UpdateIntervalSeconds))
            {
                return;
            }

            // The time is recorded before the await, so calls made while a query is running return
            // the previous flag. If the call throws, the next query still waits the full interval.
            _lastUpdate = DateTime.Now;
            var status = (await _thirdPartyServicesStatusAPI.GetServicesStatusAsync()).Data;
            
            if (status == null)
            {
                _isPriviNexServiceAvailable = false;
                return;
            }
        
            _isPriviNexServiceAvailable = status.IsPriviNexOnline;
        }

        public ThirdPartyServicesStatusService(IThirdPartyServicesStatusAPI thirdPartyServicesStatusAPI)
        {
            _thirdPartyServicesStatusAPI = thirdPartyServicesStatusAPI;
        }
    }
}
