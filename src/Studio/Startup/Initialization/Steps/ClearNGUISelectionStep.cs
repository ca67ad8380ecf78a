/*
 * Clears the NGUI selected object on every initialization type and completes synchronously.
 */
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.DataModel.Info;
using System;
using System.Threading;
using UnityEngine;

namespace Studio.Startup.Initialization.Steps
{
    public class ClearNGUISelectionStep : IInitializationStep
    {
        public bool IsCritical => false;
        public bool RequiresInternetConnection => false;
        public OptionalFeature? RequiredFeature => null;
        public InitializationType InitializationType => InitializationType.All;
        
        public UniTask ExecuteAsync(CancellationToken cancellationToken,
            IProgress<BasicProgressData> progress = null)
        {
            // Setting the field to null leaves no UI object selected after initialization.
            UICamera.selectedObject = null;
            return UniTask.CompletedTask;
        }
    }
}
