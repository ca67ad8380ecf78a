/*
 * Zenject installer for shared UI Toolkit popup infrastructure: a view root factory from a prefab,
 * the analytics consent view and controller, the tooltip panel, the dropdown container and menus,
 * the okay dialog, the feedback notification, an HTML formatter, scroll settings and a tween
 * runner. Most views are bound through UIInjectionUtility helpers with a VisualTreeAsset, some
 * with an extra integer argument. Scroll settings are bound only when the container has no
 * IScrollSettings binding yet. The formatter and tween runner use IfNotBound variants whose result
 * is null-checked before scoping.
 */
using Beltarel.Core;
using Script.Supports;
using Script.UI_Script.Toolkit;
using Script.UI_Script.Toolkit.Controllers;
using Script.UI_Script.Toolkit.Controllers.LEGOSetImporter;
using Script.UI_Script.Toolkit.Internal;
using Script.UI_Script.Toolkit.Navigation;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreenWorkSpace;
using Script.UI_Script.Toolkit.Views.LEGOSetImporter;
using Script.UI_Script.Tutorial;
using Studio.UI;
using Studio.UI.Animation;
using Studio.UI.Dropdown;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.StudioZenject.UIInstallers
{
    [CreateAssetMenu(fileName = "ToolkitPopupScriptableObjectInstaller", menuName = "Installers/ToolkitPopupScriptableObjectInstaller")]
    public class ToolkitPopupScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// Prefab whose ViewRoot component the IViewRoot factory creates.
        /// </summary>
        [SerializeField]
        [Expandable] private ViewRoot _viewRootPrefab = default!;

        [SerializeField]
        [Expandable] private VisualTreeAsset _unityAnalyticsConsentViewAsset = default!;

        [SerializeField]
        [Expandable] private VisualTreeAsset _dropdownUI = default!;
        
        [SerializeField]
        [Expandable] private VisualTreeAsset _tooltipUI = default!;
        
        [SerializeField]
        [Expandable] private VisualTreeAsset _okayDialogUI = default!;

        [SerializeField]
        [Expandable] private VisualTreeAsset _feedbackNotificationUI = default!;

        /// <summary>
        /// Typed as ScriptableObject; the Expandable filter lists IScrollSettings, and
        /// BindScrollBar binds the interfaces of whatever runtime type is assigned.
        /// </summary>
        [SerializeField]
        [Expandable(false, "Data", true, false, new[] { typeof(IScrollSettings) })] private ScriptableObject _scrollSettings = default!;

        public override void InstallBindings()
        {
			BindViewRootPrefab();
            BindUnityAnalyticsConsentView();
            BindTooltipView();

            BindDropdowns();
            BindOtherPopups();
            BindScrollBar();
        }

        private void BindViewRootPrefab()
        {
            // The factory builds the IViewRoot from a new instance of _viewRootPrefab.
            Container.BindFactory<IViewRoot, IViewRoot.Factory>()
                .FromComponentInNewPrefab(_viewRootPrefab)
                .AsSingle();
        }

        private void BindUnityAnalyticsConsentView()
        {
            // View and controller factories for the analytics consent view, both through the
            // IfNotBound helpers.
            UIInjectionUtility
                .BindViewFactoryIfNotBound<IUnityAnalyticsConsentView, UnityAnalyticsConsentView,
                    IUnityAnalyticsConsentView.Factory>( Container, _unityAnalyticsConsentViewAsset);

            UIInjectionUtility
                .BindControllerFactoryIfNotBound<IUnityAnalyticsConsentView, IUnityAnalyticsConsentController,
                    UnityAnalyticsConsentController, IUnityAnalyticsConsentView.Factory,
                    IUnityAnalyticsConsentController.Factory>(Container);
        }
		
        private void BindTooltipView()
        {
            // TooltipPanel is both the bound type and the concrete type.
            UIInjectionUtility.BindViewFactoryIfNotBound<TooltipPanel, TooltipPanel, TooltipPanel.Factory>(Container, _tooltipUI, 100);
        }

        private void BindDropdowns()
        {
            // The same layout builds every CustomDropdownContainer.
            UIInjectionUtility.BindViewFactoryIfNotBound<CustomDropdownContainer, CustomDropdownContainer,
                CustomDropdownContainer.Factory>(Container, _dropdownUI, 50);

            // Menus are plain classes bound with To, with no layout asset in their own bindings.
            Container.BindFactory<ICustomDropdownMenu, ICustomDropdownMenu.Factory>()
                .To<CustomDropdownMenu>()
                .AsSingle();

            Container.BindFactory<ISearchableDropdownMenu, ISearchableDropdownMenu.Factory>()
                .To<SearchableDropdownMenu>()
                .AsSingle();
        }

        private void BindOtherPopups()
        {
            // Unlike the three-type-argument calls above, these dialog bindings name an
            // InitializationData type first.
            UIInjectionUtility.BindViewFactoryIfNotBound<IOkayDialog.InitializationData, IOkayDialog, OkayDialog, IOkayDialog.Factory>(Container, _okayDialogUI, 0);
            
            UIInjectionUtility.BindViewFactoryIfNotBound<IFeedbackNotificationView.InitializationData, IFeedbackNotificationView, FeedbackNotificationView, IFeedbackNotificationView.Factory>(Container, _feedbackNotificationUI, 0);
            
            // ?. means AsSingle is applied only when the IfNotBound call returns a binding instead
            // of null.
            Container.BindInterfacesToIfNotBound<IHTMLToVisualElementFormatter, StudioHTMLFormatter>()?.AsSingle();
        }

        private void BindScrollBar()
        {
            // Cannot use conditional bind command since IScrollSettings is an interface
            if (!Container.HasBinding(typeof(IScrollSettings)))
            {
                // Binds every interface of the asset's runtime type to this one instance; a null
                // _scrollSettings would throw at GetType.
                Container.BindInterfacesTo(_scrollSettings.GetType())
                    .FromInstance(_scrollSettings)
                    .AsSingle();
            }

            // With AsSingle, one TweenRunner component on its own new GameObject serves every
            // ITweenRunner request from this container.
            Container.BindInterfacesToIfNotBound<ITweenRunner, TweenRunner>()
                ?.FromNewComponentOnNewGameObject()
                .AsSingle();
        }
    }
}
