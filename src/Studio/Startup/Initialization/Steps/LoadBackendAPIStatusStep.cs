/*
 * Fetches the backend API status during initial startup and returns the response payload as this
 * step's result. The step is marked non-critical, declares no required optional feature and
 * reports no need for an internet connection.
 */
using System;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Startup.Initialization;

namespace Studio.Startup.Initialization.Steps
{
    public class LoadBackendAPIStatusStep : InitializationStepWithResult<APIStatusResponseDTO>
    {
        private readonly IStatusAPI _statusAPI;

        protected override bool ShouldWaitForResult => false;
        public override bool IsCritical => false;
        public override bool RequiresInternetConnection => false;
        public override Application.Configuration.OptionalFeature? RequiredFeature => default;
        public override InitializationType InitializationType => InitializationType.Initial;

        public LoadBackendAPIStatusStep(IStatusAPI statusAPI)
        {
            _statusAPI = statusAPI;
        }

        protected override async UniTask<APIStatusResponseDTO> ExecuteWithResultAsync(System.Threading.CancellationToken cancellationToken)
        {
            // EnsureSuccessStatusCode is called on the response before Data is read, so the
            // payload is only returned after the response status has been checked.
            var response = await _statusAPI.GetAPIStatusAsync(cancellationToken);
            response.EnsureSuccessStatusCode();
            return response.Data;
        }
    }
}
