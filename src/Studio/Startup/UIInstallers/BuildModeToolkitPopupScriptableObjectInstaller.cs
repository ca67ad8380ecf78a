/*
 * Registers the build-mode popup and overlay UI in the Zenject container. It binds the loading
 * overlay view factory and its presenter, the export popup view factory, and then runs two nested
 * installer assets against this same container. Each nested installer is injected with this
 * container before its InstallBindings is called, so its bindings land beside the ones made here.
 */
using Beltarel.Core;
using Studio.UI.Utility;
using Studio.View.Dialogs;
using Studio.View.Overlay;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.Startup.UIInstallers
{
    [CreateAssetMenu(fileName = "BuildModeToolkitPopupScriptableObjectInstaller", menuName = "Installers/BuildModeToolkitPopupScriptableObjectInstaller")]
    public class BuildModeToolkitPopupScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField, Expandable] private VisualTreeAsset _exportLXFMLPopup = default;
        [SerializeField, Expandable] private VisualTreeAsset _loadingOverlayUI = default;
        [SerializeField, Expandable] private HomeScreenPopupScriptableObjectInstaller _homeScreenInstaller = default;
        [Tooltip("Pop up for replacing missing parts from a LEGO Set Inport")]
        [SerializeField, Expandable] private PartReplacementPopupInstaller _partReplacementInstaller = default;

        public override void InstallBindings()
        {
            // Loading Overlay
            UIInjectionUtility.BindViewFactoryIfNotBound<string, ILoadingOverlayView, Script.UI_Script.Toolkit.Views.LoadingOverlayView, ILoadingOverlayView.Factory>(Container, _loadingOverlayUI);
            // The presenter is bound to all of its interfaces as a single shared instance. This
            // binding has no not-bound check, unlike the view factory bindings around it.
            Container.BindInterfacesTo<Presentation.UI.Presenters.DelayedLoadingOverlayPresenter>().AsSingle();
            
            // Home Screen Popup + Menu Permissions
            Container.Inject(_homeScreenInstaller);
            // Container.Inject on the line above supplies the nested installer's Container. It has
            // to run first, because InstallBindings writes through that field.
            _homeScreenInstaller.InstallBindings();
            
            // Export LXFML Popup
            UIInjectionUtility.BindViewFactoryIfNotBound<IExportLxfmlPopupView.InitializationData, IExportLxfmlPopupView, ExportLxfmlPopupView, IExportLxfmlPopupView.Factory>(Container, _exportLXFMLPopup);
            
            // Replace Parts Popup
            Container.Inject(_partReplacementInstaller);
            _partReplacementInstaller.InstallBindings();
        }
    }
}
