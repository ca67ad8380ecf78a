/*
 * Registers view factories for the login dialog, the loading overlay and the LXFML export popup,
 * each built from its UI document asset and skipped if already bound. Two nested installer assets
 * run in between.
 */
using Studio.UI.Utility;
using Beltarel.Core;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using Script.UI_Script.Toolkit.Views;

namespace Script.StudioZenject.UIInstallers
{
    [CreateAssetMenu(fileName = "BuildModeToolkitPopupScriptableObjectInstaller", menuName = "Installers/BuildModeToolkitPopupScriptableObjectInstaller")]
    public class BuildModeToolkitPopupScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField][Expandable] private VisualTreeAsset _exportLXFMLPopup;
        [SerializeField][Expandable] private VisualTreeAsset _loginDialogUI;
        [SerializeField][Expandable] private VisualTreeAsset _loadingOverlayUI;
        [SerializeField][Expandable] private HomeScreenPopupScriptableObjectInstaller _homeScreenInstaller;
        [SerializeField][Expandable][Tooltip("Pop up for replacing missing parts from a LEGO Set Inport")] private PartReplacementPopupInstaller _partReplacementInstaller;
        public override void InstallBindings()
        {
            // The type arguments are the Create parameter, the view interface, the concrete view
            // and the factory type; the login factory takes LoginInfo and the overlay a string.
            UIInjectionUtility.BindViewFactoryIfNotBound<ILoginDialog.LoginInfo, ILoginDialog, Script.UI_Script.Toolkit.Views.LoginDialog, ILoginDialog.Factory>(Container, _loginDialogUI);
            
            UIInjectionUtility.BindViewFactoryIfNotBound<string, ILoadingOverlayView, LoadingOverlayView, ILoadingOverlayView.Factory>(Container, _loadingOverlayUI);
            
            // The nested installers are not in the container's installer list, so each one is
            // injected first, which gives it this Container, and then its InstallBindings is
            // called by hand.
            Container.Inject(_homeScreenInstaller);
            _homeScreenInstaller.InstallBindings();

            UIInjectionUtility.BindViewFactoryIfNotBound<ExportLxfmlPopupView, ExportLxfmlPopupView, ExportLxfmlPopupView.Factory>(Container, _exportLXFMLPopup);
            
            Container.Inject(_partReplacementInstaller);
            _partReplacementInstaller.InstallBindings();
        }
        
    }
}
