/*
 * Passes the banner video clip set on this asset to tutorial banner presenters and registers the
 * factory that creates them from a view component.
 */
using UnityEngine;
using UnityEngine.Video;
using Zenject;

namespace Studio.Startup.UIInstallers
{
    using Presentation.UI.Presenters.HomeScreen;
    using View.SubComponents.HomeScreen;

    [CreateAssetMenu(fileName = "TutorialBannerControllerScriptableObjectInstaller", menuName = "Installers/TutorialBannerControllerScriptableObjectInstaller")]
    public class TutorialBannerControllerScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField, Tooltip("Video displayed on banner")] 
        VideoClip _videoClip;
        public override void InstallBindings()
        {
            // This object is built once per install, so every presenter made by the factory
            // receives the same data object.
            var controllerOptions = new ITutorialBannerPresenter.InitializationData()
            {
                VideoClip = _videoClip
            };

            // The condition keeps this data from being injected anywhere except into
            // TutorialBannerPresenter.
            Container.Bind<ITutorialBannerPresenter.InitializationData>().FromInstance(controllerOptions).WhenInjectedInto<TutorialBannerPresenter>();
            Container.BindFactory<ITutorialBannerViewComponent, ITutorialBannerPresenter, ITutorialBannerPresenter.Factory>().To<TutorialBannerPresenter>().IfNotBound();

        }
    }
}
