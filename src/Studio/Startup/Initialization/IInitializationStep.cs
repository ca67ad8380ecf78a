using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.DataModel.Info;

namespace Studio.Startup.Initialization
{
    public interface IInitializationStep
    {
        /// <summary>
        /// A failed critical step ends startup; a failed non-critical step is reported and the
        /// sequence goes on.
        /// </summary>
        bool IsCritical { get; }
        bool RequiresInternetConnection { get; }
        /// <summary>
        /// The step runs only when this feature flag is set; null runs it always.
        /// </summary>
        OptionalFeature? RequiredFeature { get; }
        InitializationType InitializationType { get; }

        UniTask ExecuteAsync(CancellationToken cancellationToken, IProgress<BasicProgressData> progress = null);
    }
}
