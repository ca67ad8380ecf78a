/*
 * Generic step that fires a signal of type T through the signal bus. It runs for every
 * initialization type and completes synchronously.
 */
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.DataModel.Info;
using System;
using System.Threading;
using Zenject;

namespace Studio.Startup.Initialization.Steps
{
    /// <summary>
    /// The new() constraint matches the parameterless Fire&lt;T&gt;() call, which is given no
    /// signal instance. The step is marked critical.
    /// </summary>
    public class FireSignalStep<T> : IInitializationStep where T : new()
    {
        private readonly SignalBus _signalBus;

        public bool IsCritical => true;
        public bool RequiresInternetConnection => false;
        public OptionalFeature? RequiredFeature => null;
        public InitializationType InitializationType => InitializationType.All;

        public FireSignalStep(SignalBus signalBus)
        {
            _signalBus = signalBus;
        }

        public UniTask ExecuteAsync(CancellationToken cancellationToken,
            IProgress<BasicProgressData> progress = null)
        {
            _signalBus.Fire<T>();
            return UniTask.CompletedTask;
        }
    }
}
