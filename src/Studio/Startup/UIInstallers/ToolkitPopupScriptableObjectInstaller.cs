/*
 * Supplies the container with factories for UI Toolkit views, dialogs and presenters, built from
 * visual tree assets and a view root prefab assigned on this ScriptableObject asset. Dialog
 * factories take an initialization data type as their creation argument. Presenter factories are
 * registered next to the view factory they pair with. Helper services such as the screen rect
 * provider, HTML formatter, scroll settings and tween runner are added alongside, mostly only when
 * no binding exists yet.
 */
namespace Studio.Startup.UIInstallers
{
    using Beltarel.Core;
    using Studio.Presentation.UI.Presenters;
    using Studio.UI;
    using Studio.UI.Utility;
    using Studio.UI.Animation;
    using Studio.UI.Dropdown;
    using Studio.View.Dialogs;
    using Studio.View.Utility;
    using Studio.Startup.Utility;
    using UI_Script.Toolkit;
    using UI_Script.Toolkit.Views;
    using Zenject;
    using UnityEngine;
    using UnityEngine.UIElements;

    [CreateAssetMenu(fileName = "ToolkitPopupScriptableObjectInstaller", menuName = "Installers/ToolkitPopupScriptableObjectInstaller")]
    public class ToolkitPopupScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// Serialized references are set on the asset in the editor, and InstallBindings reads them
        /// each time the container is installed.
        /// </summary>
        [SerializeField, Expandable]
        private ViewRoot _viewRootPrefab;
        [SerializeField, Expandable]
        private VisualTreeAsset _unityAnalyticsConsentViewAsset;
        [SerializeField, Expandable]
        private VisualTreeAsset _dropdownUI;
        [SerializeField, Expandable]
        private VisualTreeAsset _tooltipUI;
        [SerializeField, Expandable]
        private VisualTreeAsset _okayDialogUI;
        [SerializeField, Expandable]
        private VisualTreeAsset _confirmationDialogUI;
        [SerializeField, Expandable]
        private VisualTreeAsset _okayDialogWithCheckboxUI;
        [SerializeField, Expandable]
        private VisualTreeAsset _yesNoDialogUI;
        [SerializeField, Expandable]
        private VisualTreeAsset _textInputDialogUI;
        [SerializeField, Expandable]
        private VisualTreeAsset _feedbackNotificationUI;
        [SerializeField, Expandable]
        private VisualTreeAsset _debugInfoDialogUI;
        [SerializeField, Expandable]
        private VisualTreeAsset _aboutDialogUI;
        [SerializeField, Expandable]
        private VisualTreeAsset _aboutPartnerDialogUI;
        [SerializeField, Expandable]
        private VisualTreeAsset _colorFinderOfficialColorsUI;
        /// <summary>
        /// This field is typed as a plain ScriptableObject; the binding below registers it by the
        /// interfaces of whatever concrete asset type is assigned.
        /// </summary>
        [SerializeField, Expandable(false, "Data", true, false, typeof(IScrollSettings))]
        private ScriptableObject _scrollSettings;        

        public override void InstallBindings()
        {
            // Every Create instantiates a new copy of the view root prefab and returns its
            // IViewRoot component.
            Container.BindFactory<UI.IViewRoot, UI.IViewRoot.Factory>().FromComponentInNewPrefab(_viewRootPrefab).AsSingle();
            Container.BindViewFactoryIfNotBound<IUnityAnalyticsConsentView, UnityAnalyticsConsentView, IUnityAnalyticsConsentView.Factory>(_unityAnalyticsConsentViewAsset);
            // The presenter factory names the view factory type registered just above, pairing the
            // consent presenter with that view's factory.
            Container.BindPresenterFactoryIfNotBound<IUnityAnalyticsConsentView, IUnityAnalyticsConsentPresenter, UnityAnalyticsConsentPresenter, IUnityAnalyticsConsentView.Factory, IUnityAnalyticsConsentPresenter.Factory>();
            Container.BindViewFactoryIfNotBound<TooltipPanel, TooltipPanel, TooltipPanel.Factory>(_tooltipUI, 100);
            Container.BindViewFactoryIfNotBound<CustomDropdownContainer, CustomDropdownContainer, CustomDropdownContainer.Factory>(_dropdownUI, 50);
            // Dropdown menus have no visual tree asset here; their factories construct the
            // concrete menu types directly.
            Container.BindFactory<ICustomDropdownMenu, ICustomDropdownMenu.Factory>().To<CustomDropdownMenu>().AsSingle();
            Container.BindFactory<ISearchableDropdownMenu, ISearchableDropdownMenu.Factory>().To<SearchableDropdownMenu>().AsSingle();
            // Each dialog factory takes the dialog's InitializationData as its creation argument,
            // so every dialog is created from a data object supplied by the caller.
            Container.BindViewFactoryIfNotBound<IOkayDialog.InitializationData, IOkayDialog, OkayDialog, IOkayDialog.Factory>(_okayDialogUI);
            Container.BindViewFactoryIfNotBound<IConfirmationDialog.InitializationData, IConfirmationDialog, ConfirmationDialog, IConfirmationDialog.Factory>(_confirmationDialogUI);
            Container.BindViewFactoryIfNotBound<IOkayDialogWithCheckbox.InitializationData, IOkayDialogWithCheckbox, OkayDialogWithCheckbox, IOkayDialogWithCheckbox.Factory>(_okayDialogWithCheckboxUI);
            Container.BindViewFactoryIfNotBound<IYesNoDialog.InitializationData, IYesNoDialog, YesNoDialog, IYesNoDialog.Factory>(_yesNoDialogUI);
            Container.BindViewFactoryIfNotBound<ITextInputDialog.InitializationData, ITextInputDialog, TextInputDialog, ITextInputDialog.Factory>(_textInputDialogUI);
            Container.BindInterfacesToIfNotBound<IScreenRectProviderForViewportArea, ScreenRectProviderForViewportArea>()?.AsSingle();
            Container.BindViewFactoryIfNotBound<IFeedbackNotificationView.InitializationData, IFeedbackNotificationView, FeedbackNotificationView, IFeedbackNotificationView.Factory>(_feedbackNotificationUI);
            Container.BindViewFactoryIfNotBound<IDebugInfoDialogView.InitializationData, IDebugInfoDialogView, DebugInfoDialogView, IDebugInfoDialogView.Factory>(_debugInfoDialogUI);
            // The about dialog uses the community view and presenter pair; the presenter factory
            // again references the view factory type.
            Container.BindViewFactoryIfNotBound<IAboutDialogViewCommunity, AboutDialogViewCommunity, AboutDialogViewCommunity.Factory>(_aboutDialogUI);            
            Container.BindPresenterFactoryIfNotBound<IAboutDialogViewCommunity, IAboutDialogPresenter, AboutDialogPresenterCommunity, AboutDialogViewCommunity.Factory, IAboutDialogPresenter.Factory>();
            Container.BindInterfacesToIfNotBound<IHTMLToVisualElementFormatter, StudioHTMLFormatter>()?.AsSingle();
            // The asset is bound only when no IScrollSettings binding exists yet, so an earlier
            // binding takes precedence. The field has to be assigned, since GetType is called on
            // it.
            if (!Container.HasBinding<IScrollSettings>())
            {
                // GetType yields the asset's concrete type, so BindInterfacesTo registers all of
                // its interfaces, not only IScrollSettings, and each of them resolves to this one
                // instance.
                Container.BindInterfacesTo(_scrollSettings.GetType()).FromInstance(_scrollSettings).AsSingle();
            }
            // The tween runner is created as a component on a fresh GameObject; the creation
            // method and scope apply only when the extension returns a binding.
            Container.BindInterfacesToIfNotBound<ITweenRunner, TweenRunner>()?.FromNewComponentOnNewGameObject().AsSingle();
            Container.BindViewFactoryIfNotBound<IColorFinderOfficialColorsView, ColorFinderOfficialColorsView, IColorFinderOfficialColorsView.Factory>(_colorFinderOfficialColorsUI);
            // Every Create ignores the injection context and calls the window's static
            // Instantiate, so the container does not construct this view itself.
            Container.BindFactory<IErrorTroubleshootingView, IErrorTroubleshootingView.Factory>()
                .FromMethod(_ => FailedToInitializeTroubleShootWindow.Instantiate());
            // The factory takes InitializationData as its argument and builds an
            // ErrorTroubleshootingPresenter.
            Container.BindFactory<IErrorTroubleshootingPresenter.InitializationData, IErrorTroubleshootingPresenter,
                    IErrorTroubleshootingPresenter.Factory>()
                .To<ErrorTroubleshootingPresenter>()
                .AsSingle();
        }
    }
}
