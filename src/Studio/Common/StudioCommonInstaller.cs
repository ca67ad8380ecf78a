/*
 * Zenject installer for the shared job queues. A single PlayModeMainThreadJobQueue component on
 * its own new GameObject serves IMainThreadJobQueue, and an AsyncJobQueueFactory produces the
 * IJobQueue<Action> instances.
 */
using System;
using Studio.Common.Jobs;
using UnityEngine;
using Zenject;

namespace Studio.Common
{
    public class StudioCommonInstaller : Installer<StudioCommonInstaller>
    {
        public override void InstallBindings()
        {
            BindMainThreadJobQueue(Container);
            BindWorkerThreadJobQueueFactory(Container);
        }
        
        private void BindWorkerThreadJobQueueFactory(DiContainer container)
        {
            // On WebGL players the factory resolves the existing IMainThreadJobQueue binding
            // instead of creating a WorkerThreadJobQueue.
            if (UnityEngine.Application.platform == RuntimePlatform.WebGLPlayer)
            {
                container.BindFactory<IJobQueue<Action>, AsyncJobQueueFactory>().To<IMainThreadJobQueue>().FromResolve();
                return;
            }

            container.BindFactory<IJobQueue<Action>, AsyncJobQueueFactory>().To<WorkerThreadJobQueue>().AsSingle();
        }
        
        private void BindMainThreadJobQueue(DiContainer container)
        {
            Container.Bind<IMainThreadJobQueue>().To<PlayModeMainThreadJobQueue>().FromNewComponentOnNewGameObject().AsSingle();
        }
    }
}
