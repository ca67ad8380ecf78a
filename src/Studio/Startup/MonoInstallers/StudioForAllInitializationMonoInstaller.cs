/*
 * Registers the services for initialization mode in the Zenject container, after checking that
 * both configured path fields are set. Most registrations are skipped when a binding already
 * exists, so an earlier or parent registration wins. The contest palette service gets the two
 * resolved paths as constructor arguments. The cursor manager placed in the scene and a
 * StudioCursorHandler are registered together only when no cursor handler is bound yet.
 */
using System.ComponentModel;
using System.Text;
using Studio.Application.Services.DataManagement;
using Studio.Common.Path;
using Studio.Startup.Initialization;
using Studio.Startup.Services;
using Studio.Startup.Utility;
using Studio.UI.Handler;
using Studio.View.Data;
using UI_Script.Toolkit;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Studio.Startup.MonoInstallers
{
    /// <summary>
    /// Initialization-mode installer; most bindings use IfNotBound so a parent container's services
    /// take precedence.
    /// </summary>
    public class StudioForAllInitializationMonoInstaller : MonoInstaller
    {
        #region Inspector Fields

        [Tooltip("URL to the Contest Info. Server")]
        public DynamicPathBase contestInfoServerURL;
        [Tooltip("Path to the cached Contest Info. folder")]
        public DynamicPathBase localContestInfoFolderPath;

        [SerializeField]
        private Manager.InitializationMouseCursorManager _mouseCursorManager;

        #endregion

        public override void InstallBindings()
        {
            // Must precede the binding below, which reads .Path from both fields.
            Validate();

            // NonLazy makes the container create this service while it starts up instead of on
            // first request.
            Container
                .BindInterfacesAndSelfTo<ContestPaletteUpdateService>()
                .AsSingle()
                .WithArguments(contestInfoServerURL.Path, localContestInfoFolderPath.Path)
                .NonLazy()
                .IfNotBound();

            Container
                .BindInterfacesAndSelfTo<PartsUpdateService>()
                .AsSingle()
                .IfNotBound();

            Container
                .BindInterfacesAndSelfTo<ReplaceInfoUpdateService>()
                .AsSingle()
                .IfNotBound();

            // Registered without an IfNotBound guard, so this container always gets its own
            // binding.
            Container
                .BindInterfacesTo<Script.ActivityTracking.General.ReportShowHomeScreenSettingOnce>()
                .AsSingle();

            // The ?. means a null result from the helper skips the rest of the chain, including
            // AsSingle and any later WithArguments.
            Container
                .BindInterfacesToIfNotBound<Studio.Application.Services.Backend.ICriticalNotificationService, Studio.Application.Services.Backend.CriticalNotificationService>()
                ?.AsSingle();

            Container
                .BindInterfacesToIfNotBound<Studio.Application.Services.Backend.IWebCache<Texture2D>, Studio.Application.Services.Backend.WebTextureCache>()
                ?.AsSingle();

            Container
                .BindInterfacesToIfNotBound<IPatcherService, PatcherService>()
                ?.AsSingle();

            Container
                .BindInterfacesToIfNotBound<IStartupCriticalNotificationUIService, StartupCriticalNotificationUIService>()
                ?.AsSingle();

            // The step order list decides the sequence the initialization steps run in.
            Container
                .BindInterfacesToIfNotBound<IInitializationSequence, InjectingInitializationSequence>()
                ?.AsSingle()
                .WithArguments(DefaultAppInitializationOrder.StepInitializationOrder);

            // Bound unconditionally and eagerly, so the initialization sequence service exists as
            // soon as the container is built.
            Container
                .BindInterfacesTo<InitializationSequenceServiceForInitializationMode>()
                .AsSingle()
                .NonLazy();

            // The initialization cursor manager and handler are bound together only when no cursor
            // handler exists yet, keeping the pair consistent.
            if (!Container.HasBinding<ICursorHandler<CursorState>>())
            {
                // Binds the instance assigned in the inspector, so every resolve returns that
                // scene object rather than a new one.
                Container.BindInterfacesAndSelfTo<Manager.InitializationMouseCursorManager>()
                    .FromInstance(_mouseCursorManager)
                    .AsSingle();


                Container
                    .BindInterfacesTo<StudioCursorHandler>()
                    .AsSingle();
            }
        }

        private void Validate()
        {
            // The flag is combined with |=, so both fields are always checked and every missing
            // one is listed, not only the first.
            var isMissingReference = false;

            var sb = new StringBuilder();
            // Only nulls are detected here; an empty path passes, unlike the render installer. The
            // message names the type, so both entries read "DynamicPathBase".
            isMissingReference |= IsMissingReference(contestInfoServerURL, typeof(DynamicPathBase), sb);
            isMissingReference |= IsMissingReference(localContestInfoFolderPath, typeof(DynamicPathBase), sb);

            // Throwing here stops the installer before any binding is made, and the message names
            // the active scene.
            if (isMissingReference)
                throw new ZenjectException(
                    $"The following settings have not been configured in the MonoInstaller. \n Scene: {SceneManager.GetActiveScene().name} \n Missing Settings: {sb}");
        }

        private bool IsMissingReference(object fieldReference, System.Type type, StringBuilder sb)
        {
            // For Unity objects the overloaded != also treats destroyed objects as null; other
            // values get a plain reference check.
            if (fieldReference is UnityEngine.Object unityObject ? unityObject != null : fieldReference != null)
                return false;

            // Entries keep a trailing ", ", so one missing field gives "DynamicPathBase, " in the
            // message.
            sb.Append($"{type.Name}, ");

            return true;
        }
    }
}
