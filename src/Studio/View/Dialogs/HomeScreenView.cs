/*
 * Builds the home screen popup on top of the element tree held by PopupView's VisualElement. The
 * constructor finds each named child element, wraps six tab containers in tab components made by
 * injected factories, and registers them with one TabViewComponent keyed by HomeScreenTab. Clicks
 * on the buttons and the logo are re-raised as plain C# events for a controller to handle. The
 * controller drives the screen back through the SignedInUser, BackButtonMode, IsFirstLaunch and
 * IsEarlyAccess setters, and each setter refreshes the affected elements at once. DisplayOnStart
 * is kept in two-way sync with its toggle, and the tab view is disposed when the view root is
 * destroyed.
 */
using System;
using Studio.Common.Observables;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Handler;
using Studio.UI.Utility;
using Studio.View.Data;
using Studio.View.Manipulators;
using Studio.View.Overlay;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using Label = UnityEngine.UIElements.Label;

namespace Studio.View.Dialogs
{
    public class HomeScreenView : PopupView, IHomeScreenView
    {
        /// <summary>
        /// Uses the same spacing on both axes, so the gap is 16 by 16.
        /// </summary>
        public static readonly Vector2 GalleryItemSpacingVector = new Vector2(GalleryItemSpacing, GalleryItemSpacing);
        /// <summary>
        /// Gallery item sizing shared by gallery lists, built from the 360 by 324 base item size
        /// declared in the constants region.
        /// </summary>
        public static readonly IListViewItemSizing GalleryItemSizing =
            new ResponsiveItemSizing(new Vector2(GalleryItemWidth, GalleryItemHeight), 270f);

        public VisualElement RootElement { get; }
        public VisualElement StudioLogoImage { get; }
        public Button SignInButton { get; }
        public Button SignOutButton { get; }
        public VisualElement SignedInElement { get; }
        public Label UsernameLabel { get; }
        public Button NewButton { get; }
        public Button OpenButton { get; }
        public Button HomeTabButton { get; }
        public Button GalleryTabButton { get; }
        public Button MyStudioTabButton { get; }
        public Button LEGOSetsTabButton { get; }
        public Button HelpButton { get; }
        public Button ForumButton { get; }
        public Button TutorialButton { get; }
        public Button FeedbackButton { get; }
        public Toggle DisplayOnStartToggle { get; }
        public Button BackButton { get; }
        public Label WelcomeLabel { get; }
        public Label BackButtonLabel { get; }
        public VisualElement AvatarImage { get; }
        public VisualElement BlockingOverlay { get; }
        /// <summary>
        /// These explicit interface members hand out the concrete tab components under their
        /// interface types. Callers through IHomeScreenView see only the interfaces, while the
        /// class keeps the concrete components public.
        /// </summary>
        IHomeScreenHomeTabViewComponent IHomeScreenView.HomeTab => HomeTab;
        public HomeScreenHomeTabViewComponent HomeTab { get; }
        IHomeScreenGalleryTabViewComponent IHomeScreenView.GalleryTab => GalleryTab;
        public HomeScreenGalleryTabViewComponent GalleryTab { get; }
        IHomeScreenMyStudioAndMyLikesTabViewComponent IHomeScreenView.MyStudioAndMyLikesTab => MyStudioAndMyLikesTab;
        public HomeScreenMyStudioAndMyLikesTabViewComponent MyStudioAndMyLikesTab { get; }
        IHomeScreenModelDetailsTabViewComponent IHomeScreenView.ModelDetailsTab => ModelDetailsTab;
        public HomeScreenModelDetailsTabViewComponent ModelDetailsTab { get; }
        IHomeScreenLEGOSetDetailsTabViewComponent IHomeScreenView.LEGOSetDetailsTab => LEGOSetDetailsTab;
        public HomeScreenLEGOSetDetailsTabViewComponent LEGOSetDetailsTab { get; }
        IHomeScreenLEGOSetsTabViewComponent IHomeScreenView.LEGOSetsTab => LEGOSetsTab;
        public HomeScreenLEGOSetsTabViewComponent LEGOSetsTab { get; }
        ITabViewComponent<HomeScreenTab> IHomeScreenView.TabView => TabView;
        /// <summary>
        /// Holds the "display on start" setting. HandleDisplayOnStartOnValueChanged and
        /// HandleDisplayOnStartToggleValueChanged keep it mirrored with DisplayOnStartToggle in
        /// both directions.
        /// </summary>
        public IObservableValue<bool> DisplayOnStart { get; }
        public TabViewComponent<HomeScreenTab> TabView { get; }

        public event Action SignInButtonPressed;
        public event Action SignOutButtonPressed;
        public event Action NewButtonPressed;
        public event Action OpenButtonPressed;
        public event Action HelpButtonPressed;
        public event Action ForumButtonPressed;
        public event Action FeedbackButtonPressed;
        public event Action TutorialButtonPressed;
        public event Action BackButtonPressed;
        public event Action ForwardButtonPressed;
        public event Action CloseButtonPressed;
        public event Action StudioLogoImagePressed;

        /// <summary>
        /// A null value means nobody is signed in. Each assignment stores the value and then
        /// re-renders the account area right away.
        /// </summary>
        public IHomeScreenView.AccountInfo? SignedInUser
        {
            get => _signedInUser;
            set
            {
                _signedInUser = value;
                UpdateSignedInElement();
            }
        }

        /// <summary>
        /// None hides the back button and shows the welcome label instead. Any other mode shows the
        /// back button and picks its caption.
        /// </summary>
        public HomeScreenBackButtonMode BackButtonMode
        {
            get => _backButtonMode;
            set
            {
                _backButtonMode = value;
                UpdateBackButtonElement();
            }
        }

        /// <summary>
        /// Only changes the welcome text. That text is rewritten only while BackButtonMode is None,
        /// so this setter re-runs the whole back-button update.
        /// </summary>
        public bool IsFirstLaunch
        {
            get => _isFirstLaunch;
            set
            {
                _isFirstLaunch = value;
                UpdateBackButtonElement();
            }
        }

        /// <summary>
        /// Early access shows the feedback button and adds the early-access class to the logo. Both
        /// are updated on every assignment.
        /// </summary>
        public bool IsEarlyAccess
        {
            get => _isEarlyAccess;
            set
            {
                _isEarlyAccess = value;
                UpdateFeedbackButtonElement();
                UpdateLogo();
            }
        }

        /// <summary>
        /// The getter reads back the inline display value that the setter writes, not the resolved
        /// style.
        /// </summary>
        public bool ShowBlockingOverlay
        {
            get => BlockingOverlay.style.display.value == DisplayStyle.Flex;
            set => BlockingOverlay.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
        }

        private IHomeScreenView.AccountInfo? _signedInUser;
        private HomeScreenBackButtonMode _backButtonMode;
        /// <summary>
        /// The default avatar picture, taken from the element's resolved style before any user
        /// avatar is set. UpdateSignedInElement falls back to it when a user has no avatar.
        /// </summary>
        private Texture2D _originalAvatarTexture;
        private bool _isFirstLaunch;
        private bool _isEarlyAccess;
        /// <summary>
        /// Kept as a field so that UpdateBackButtonElement can switch this tooltip on only in
        /// CloseScreen mode.
        /// </summary>
        private readonly StudioTooltipManipulator _backButtonTooltip;

        public HomeScreenView(IViewRoot viewRoot,
            IOverlayShadowRoot shadowRoot,
            HomeScreenHomeTabViewComponent.Factory homeTabFactory,
            HomeScreenGalleryTabViewComponent.Factory galleryTabFactory,
            HomeScreenMyStudioAndMyLikesTabViewComponent.Factory myStudioAndLikesTabFactory,
            HomeScreenModelDetailsTabViewComponent.Factory modelDetailsTabFactory,
            HomeScreenLEGOSetDetailsTabViewComponent.Factory setDetailsTabFactory,
            HomeScreenLEGOSetsTabViewComponent.Factory setsTabFactory,
            ITooltipHandler<TooltipViewData> tooltipHandler,
            ICursorHandler<CursorState> cursorHandler
        ) : base(viewRoot, shadowRoot)
        {
            // Elements are looked up by the names in the constants region. Q returns null when a
            // name is not found, and the setup below would then fail on that element.
            RootElement = VisualElement;
            StudioLogoImage = VisualElement.Q<VisualElement>(k_StudioLogoElementName);
            SignInButton = VisualElement.Q<Button>(k_SignInButtonName);
            SignOutButton = VisualElement.Q<Button>(k_SignOutButtonName);
            SignedInElement = VisualElement.Q<VisualElement>(k_SignedInElementName);
            UsernameLabel = VisualElement.Q<Label>(k_UsernameLabelName);
            NewButton = VisualElement.Q<Button>(k_NewButtonName);
            OpenButton = VisualElement.Q<Button>(k_OpenButtonName);
            HomeTabButton = VisualElement.Q<Button>(k_HomeTabButtonName);
            GalleryTabButton = VisualElement.Q<Button>(k_GalleryTabButtonName);
            MyStudioTabButton = VisualElement.Q<Button>(k_MyStudioTabButtonName);
            LEGOSetsTabButton = VisualElement.Q<Button>(k_LEGOSetsTabButtonName);
            HelpButton = VisualElement.Q<Button>(k_HelpButtonName);
            ForumButton = VisualElement.Q<Button>(k_ForumButtonName);
            TutorialButton = VisualElement.Q<Button>(k_TutorialButtonName);
            FeedbackButton = VisualElement.Q<Button>(k_FeedbackTabButtonName);
            DisplayOnStartToggle = VisualElement.Q<Toggle>(k_DisplayOnStartToggleName);
            BackButton = VisualElement.Q<Button>(k_BackButtonName);
            WelcomeLabel = VisualElement.Q<Label>(k_WelcomeLabelName);
            BackButtonLabel = VisualElement.Q<Label>(k_BackButtonLabelName);
            AvatarImage = VisualElement.Q<VisualElement>(k_AvatarImageName);
            BlockingOverlay = VisualElement.Q<VisualElement>(k_BlockingOverlayName);
            // The tab containers stay local because each one is handed twice: once to its factory
            // and once to TabView.AddTab.
            var homeTabElement = VisualElement.Q<VisualElement>(k_HomeTabElementName);
            var galleryTabElement = VisualElement.Q<VisualElement>(k_GalleryTabElementName);
            var modelDetailsElement = VisualElement.Q<VisualElement>(k_ModelDetailsTabElementName);
            var myStudioTabElement = VisualElement.Q<VisualElement>(k_MyStudioTabElementName);
            var setDetailsElement = VisualElement.Q<VisualElement>(k_LEGOSetDetailsElementName);
            var setsTabElement = VisualElement.Q<VisualElement>(k_LEGOSetsTabElementName);

            // Must run before any user avatar is assigned; otherwise the captured fallback would
            // be a user's picture instead of the default.
            _originalAvatarTexture = AvatarImage.resolvedStyle.backgroundImage.texture;

            HomeTab = homeTabFactory.Create(homeTabElement);
            GalleryTab = galleryTabFactory.Create(galleryTabElement);
            MyStudioAndMyLikesTab = myStudioAndLikesTabFactory.Create(myStudioTabElement);
            ModelDetailsTab = modelDetailsTabFactory.Create(modelDetailsElement);
            LEGOSetDetailsTab = setDetailsTabFactory.Create(setDetailsElement);
            LEGOSetsTab = setsTabFactory.Create(setsTabElement);
            DisplayOnStart = new ObservableValue<bool>();

            // Seeds the toggle without raising a ChangeEvent, so
            // HandleDisplayOnStartToggleValueChanged does not write the same value straight back.
            DisplayOnStartToggle.SetValueWithoutNotify(DisplayOnStart.Value);
            DisplayOnStart.ValueChanged += HandleDisplayOnStartOnValueChanged;

            // The two class names passed here are the tab-state classes declared in the constants
            // region.
            TabView = new TabViewComponent<HomeScreenTab>(null, InactiveTabClass, ActiveTabButtonClass, null);

            // Home is the only tab registered with the trailing true argument.
            TabView.AddTab(
                HomeScreenTab.Home,
                HomeTabButton,
                homeTabElement,
                true
            );

            TabView.AddTab(
                HomeScreenTab.Gallery,
                GalleryTabButton,
                galleryTabElement
            );

            TabView.AddTab(
                HomeScreenTab.MyStudioAndMyLikes,
                MyStudioTabButton,
                myStudioTabElement
            );

            // The model-details tab and the set-details tab are registered without a button. No
            // tab button can select them, so only code that picks the tab can show them.
            TabView.AddTab(
                HomeScreenTab.ModelDetails,
                null,
                modelDetailsElement
            );
            
            TabView.AddTab(
                HomeScreenTab.LEGOSetDetails,
                null,
                setDetailsElement
            );
            
            TabView.AddTab(
                HomeScreenTab.LEGOSets,
                LEGOSetsTabButton,
                setsTabElement
            );

            // Each handler below only re-raises the matching public event. This keeps UI Toolkit
            // types out of the controller.
            SignInButton.clicked += OnPressSignInButton;
            SignOutButton.clicked += OnPressSignOuButton;
            NewButton.clicked += OnPressNewButton;
            OpenButton.clicked += OnPressOpenButton;
            HelpButton.clicked += OnPressHelpButton;
            ForumButton.clicked += OnPressForumButton;
            TutorialButton.clicked += OnPressTutorialButton;
            BackButton.clicked += OnPressBackButton;
            FeedbackButton.clicked += OnFeedbackButtonPressed;

            // Listens for user changes to the toggle and copies them into DisplayOnStart.
            DisplayOnStartToggle.RegisterCallback<ChangeEvent<bool>>(HandleDisplayOnStartToggleValueChanged);

            StudioLogoImage.RegisterCallback<ClickEvent>(OnPressStudioLogoImage);
            // Shows the link cursor while the pointer is over the logo, since the logo is
            // clickable.
            StudioLogoImage.AddManipulator(new StudioCursorManipulator(cursorHandler, CursorState.Link));

            // Only the New, Open and back buttons pass a tooltipKey. The other buttons omit it, so
            // that parameter keeps its declared default. All of them wait half a second before
            // showing.
            NewButton.AddManipulator(new StudioTooltipManipulator(tooltipHandler, 
                tooltipKey: TooltipKey.NewFile, 
                delaySeconds: 0.5f));

            OpenButton.AddManipulator(new StudioTooltipManipulator(tooltipHandler, 
                tooltipKey: TooltipKey.OpenFile, 
                delaySeconds: 0.5f));

            GalleryTabButton.AddManipulator(new StudioTooltipManipulator(tooltipHandler, 
                delaySeconds: 0.5f));

            MyStudioTabButton.AddManipulator(new StudioTooltipManipulator(tooltipHandler, 
                delaySeconds: 0.5f));

            LEGOSetsTabButton.AddManipulator(new StudioTooltipManipulator(tooltipHandler, 
                delaySeconds: 0.5f));

            HelpButton.AddManipulator(new StudioTooltipManipulator(tooltipHandler, 
                delaySeconds: 0.5f));

            ForumButton.AddManipulator(new StudioTooltipManipulator(tooltipHandler, 
                delaySeconds: 0.5f)); 

            TutorialButton.AddManipulator(new StudioTooltipManipulator(tooltipHandler, 
                delaySeconds: 0.5f));

            SignInButton.AddManipulator(new StudioTooltipManipulator(tooltipHandler, 
                delaySeconds: 0.5f));

            SignOutButton.AddManipulator(new StudioTooltipManipulator(tooltipHandler, 
                delaySeconds: 0.5f));

            FeedbackButton.AddManipulator(new StudioTooltipManipulator(tooltipHandler, 
                delaySeconds: 0.5f));
            
            // Unlike the other tooltips, this one is stored in a field so it can be enabled or
            // disabled later.
            _backButtonTooltip = new StudioTooltipManipulator(tooltipHandler,
                tooltipKey: TooltipKey.CloseTab,
                delaySeconds: 0.5f);
            BackButton.AddManipulator(_backButtonTooltip);

            // Applies the initial state once everything exists. UpdateSignedInElement needs
            // HomeTab, and UpdateBackButtonElement needs _backButtonTooltip, so these calls must
            // stay after the setup above.
            UpdateFeedbackButtonElement();
            UpdateSignedInElement();
            UpdateBackButtonElement();
        }

        /// <summary>
        /// Shows the feedback button only when _isEarlyAccess is true and removes it from layout
        /// otherwise.
        /// </summary>
        private void UpdateFeedbackButtonElement()
        {
            FeedbackButton.style.display = _isEarlyAccess ? DisplayStyle.Flex : DisplayStyle.None;
        }

        protected override void HandleViewRootDestroyed()
        {
            // Disposes the tab view before the base teardown runs.
            TabView.Dispose();

            base.HandleViewRootDestroyed();
        }

        /// <summary>
        /// The null-conditional invoke makes a click with no subscribers do nothing instead of
        /// throwing.
        /// </summary>
        private void OnPressSignInButton()
        {
            SignInButtonPressed?.Invoke();
        }

        private void OnPressSignOuButton()
        {
            SignOutButtonPressed?.Invoke();
        }

        private void OnPressNewButton()
        {
            NewButtonPressed?.Invoke();
        }

        private void OnPressOpenButton()
        {
            OpenButtonPressed?.Invoke();
        }

        private void OnPressHelpButton()
        {
            HelpButtonPressed?.Invoke();
        }

        private void OnPressForumButton()
        {
            ForumButtonPressed?.Invoke();
        }
        
        private void OnPressTutorialButton()
        {
            TutorialButtonPressed?.Invoke();
        }

        private void OnFeedbackButtonPressed()
        {
            FeedbackButtonPressed?.Invoke();
        }

        private void OnPressBackButton()
        {
            BackButtonPressed?.Invoke();
        }

        /// <summary>
        /// The ClickEvent is ignored; only the fact that a click happened is passed on.
        /// </summary>
        private void OnPressStudioLogoImage(ClickEvent evt)
        {
            StudioLogoImagePressed?.Invoke();
        }

        /// <summary>
        /// Copies a model change into the toggle without notify, so the toggle's ChangeEvent does
        /// not fire and no update loop forms.
        /// </summary>
        private void HandleDisplayOnStartOnValueChanged(bool oldValue, bool newValue)
        {
            DisplayOnStartToggle.SetValueWithoutNotify(newValue);
        }

        /// <summary>
        /// Setting DisplayOnStart.Value raises ValueChanged, which writes back to the toggle with
        /// SetValueWithoutNotify. That write raises no new ChangeEvent, so the round trip stops
        /// there.
        /// </summary>
        private void HandleDisplayOnStartToggleValueChanged(ChangeEvent<bool> evt)
        {
            DisplayOnStart.Value = DisplayOnStartToggle.value;
        }

        /// <summary>
        /// Swaps between the sign-in button and the signed-in area and tells HomeTab whether a user
        /// is signed in. For a user with a null avatar, the result is: SignedInElement is Flex,
        /// SignInButton is None, the username is filled in, and the default picture is restored.
        /// </summary>
        private void UpdateSignedInElement()
        {
            var hasSignedInUser = SignedInUser.HasValue;

            SignedInElement.style.display = hasSignedInUser ? DisplayStyle.Flex : DisplayStyle.None;
            SignInButton.style.display = hasSignedInUser ? DisplayStyle.None : DisplayStyle.Flex;

            HomeTab.IsLoggedIn = hasSignedInUser;

            // When signed out, the username label and avatar keep their last values but stay
            // hidden inside SignedInElement.
            if (hasSignedInUser == false) return;

            UsernameLabel.text = SignedInUser.Value.Username;

            var avatar = SignedInUser.Value.Avatar;

            // Unity's object-to-bool conversion treats both a null texture and a destroyed texture
            // as false here.
            if (!avatar)
            {
                avatar = _originalAvatarTexture;
            }

            AvatarImage.style.backgroundImage = new StyleBackground(avatar);
        }

        private void UpdateLogo()
        {
            // Adds the early-access logo class when early access is on and removes it when it is
            // off.
            StudioLogoImage.SetContainsClass(StudioEarlyAccessLogoClassName, _isEarlyAccess);
        }

        /// <summary>
        /// Example with mode LastTab: the back button is shown, the welcome label is hidden, the
        /// tooltip is disabled and the caption becomes "Back". With CloseScreen, the caption reads
        /// "Back to Building" and the tooltip is enabled.
        /// </summary>
        private void UpdateBackButtonElement()
        {
            var showBackButton = _backButtonMode != HomeScreenBackButtonMode.None;

            BackButton.style.display = showBackButton ? DisplayStyle.Flex : DisplayStyle.None;
            WelcomeLabel.style.display = showBackButton ? DisplayStyle.None : DisplayStyle.Flex;
            _backButtonTooltip.Enabled = _backButtonMode == HomeScreenBackButtonMode.CloseScreen;

            if (showBackButton)
            {
                BackButtonLabel.text = _backButtonMode == HomeScreenBackButtonMode.CloseScreen
                    ? BackButtonTextCloseScreen
                    : BackButtonTextLastTab;
            }
            else
            {
                // The welcome text is only refreshed here, while the label is visible. A change to
                // IsFirstLaunch while the back button is showing takes effect the next time the
                // mode returns to None.
                WelcomeLabel.text = _isFirstLaunch ? WelcomeTextFirstLaunch : WelcomeText;
            }
        }
        
        #region Constants
        
        /// <summary>
        /// Public, so that code outside this class can refer to the early-access logo class by
        /// name.
        /// </summary>
        public const string StudioEarlyAccessLogoClassName = "logo--early-access";
        
        /// <summary>
        /// Each name must match an element name in the view's tree, or the lookup in the
        /// constructor returns null.
        /// </summary>
        private const string k_StudioLogoElementName = "StudioLogo";
        private const string k_SignInButtonName = "SignInButton";
        private const string k_SignOutButtonName = "SignOutButton";
        private const string k_SignedInElementName = "SignedInElement";
        private const string k_UsernameLabelName = "UsernameLabel";
        private const string k_NewButtonName = "NewButton";
        private const string k_OpenButtonName = "OpenButton";
        private const string k_HomeTabButtonName = "HomeTabButton";
        private const string k_GalleryTabButtonName = "GalleryTabButton";
        private const string k_MyStudioTabButtonName = "MyStudioTabButton";
        private const string k_LEGOSetsTabButtonName = "LEGOSetsTabButton";
        private const string k_HelpButtonName = "HelpTabButton";
        private const string k_ForumButtonName = "ForumTabButton";
        private const string k_TutorialButtonName = "TutorialTabButton";
        private const string k_FeedbackTabButtonName = "FeedbackTabButton";
        private const string k_DisplayOnStartToggleName = "DisplayOnStartToggle";
        private const string k_BackButtonName = "BackButton";
        private const string k_WelcomeLabelName = "WelcomeLabel";
        private const string k_BackButtonLabelName = "BackButtonLabel";
        private const string k_AvatarImageName = "AvatarImage";
        private const string k_BlockingOverlayName = "BlockingOverlay";
        
        /// <summary>
        /// These names locate the tab container elements that the tab factories and TabView share.
        /// </summary>
        private const string k_HomeTabElementName = "HomeScreen_HomeTab";
        private const string k_GalleryTabElementName = "HomeScreen_GalleryTab";
        private const string k_ModelDetailsTabElementName = "HomeScreen_ModelDetailsTab";
        private const string k_MyStudioTabElementName = "HomeScreen_MyStudioAndMyLikesTab";
        private const string k_LEGOSetDetailsElementName = "HomeScreen_LEGOSetDetailsTab";
        private const string k_LEGOSetsTabElementName = "HomeScreen_LEGOSetsTab";
        
        public const string BackButtonTextCloseScreen = "Back to Building";
        public const string BackButtonTextLastTab = "Back";
        public const string WelcomeTextFirstLaunch = "Welcome to Studio!";
        public const string WelcomeText = "Welcome back to Studio!";
        public const string InactiveTabClass = "tab--inactive";
        public const string ActiveTabButtonClass = "tab-list__button--current";
        
        /// <summary>
        /// Base gallery item size in pixels, 360 wide and 324 high, used by GalleryItemSizing.
        /// </summary>
        public const int GalleryItemWidth = 360;
        public const int GalleryItemHeight = 324;
        public const int GalleryItemSpacing = 16;
        
        #endregion
    }
}
