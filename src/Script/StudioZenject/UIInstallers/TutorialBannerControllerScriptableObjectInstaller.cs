/*
 * Gives the tutorial banner controller the serialized video clip and binds the controller's
 * factory. The InitializationData object is built once at install time and bound with
 * WhenInjectedInto, so only TutorialBannerController receives it. The factory maps a banner view
 * component to TutorialBannerController and is skipped by IfNotBound when that factory type is
 * already bound.
 */
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using UnityEngine;
using UnityEngine.Video;
using Zenject;

namespace Script.StudioZenject.UIInstallers
{
    [CreateAssetMenu(fileName = "TutorialBannerControllerScriptableObjectInstaller", menuName = "Installers/TutorialBannerControllerScriptableObjectInstaller")]
    public class TutorialBannerControllerScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField, Tooltip("Video displayed on banner")] VideoClip _videoClip = default!;

        public override void InstallBindings()
        {
            // Shared instance: every controller the factory creates gets this same object.
            var initializationDataInstance = new ITutorialBannerController.InitializationData
            {
                VideoClip = _videoClip
            };

            Container.Bind<ITutorialBannerController.InitializationData>()
                .FromInstance(initializationDataInstance)
                .WhenInjectedInto<TutorialBannerController>();

            Container
                .BindFactory<ITutorialBannerViewComponent, ITutorialBannerController,
                    ITutorialBannerController.Factory>()
                .To<TutorialBannerController>().IfNotBound();
        }
    }
}
