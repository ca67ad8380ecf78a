using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;
using Script.Supports;
using Studio.Application.Configuration;
using Studio.Application.Services.Backend;
using Studio.Application.Signals;
using Zenject;
using Studio.View.Overlay;
using Studio.UI;
using Studio.Application.Preferences;
using Studio.Application;
using Script.Services;
using Script.UI_Script.RecentWidget;
using Studio.View.Dialogs;
using UndoRedo;


#if UNITY_STANDALONE_OSX
	
public class MenubarForMac : MonoBehaviour
{
	public static MenubarForMac Current;
	private IBffAccessTokenService _tokenService;
	private IBasePlatePreferences _basePlatePreferences;
	private ICopyNPasteService _copyNPasteService;

	[DllImport("MenuBar", EntryPoint="initMenuBarForBuild")]
	private static extern void initMenuBarForBuild();

	[DllImport("MenuBar", EntryPoint="initMenuBarForIns")]
	private static extern void initMenuBarForIns();

	[DllImport("MenuBar", EntryPoint="getCommandSize")]
	private static extern int getCommandSize();

	[DllImport("MenuBar", EntryPoint="getCommand")]
	private static extern System.IntPtr getCommand();

	[DllImport("MenuBar", EntryPoint="removeCommand")]
	private static extern void removeCommand();

	[DllImport("MenuBar", EntryPoint="isInitialized")]
	private static extern bool isInitialized();

	[DllImport("MenuBar", EntryPoint="enable")]
	private static extern void enable(string target);

	[DllImport("MenuBar", EntryPoint="enableAction")]
	private static extern void enableAction(string target);

	[DllImport("MenuBar", EntryPoint="disable")]
	private static extern void disable(string target);

	[DllImport("MenuBar", EntryPoint="disableAction")]
	private static extern void disableAction(string target);

	[DllImport("MenuBar", EntryPoint="setCheck")]
	private static extern void setCheck(string target, bool state);

	[DllImport("MenuBar", EntryPoint="setName")]
	private static extern void setName(string target, string newName);

	[DllImport("MenuBar", EntryPoint="addMenuItem")]
	private static extern void addMenuItem(string target, string newMenuItemName, bool isRegisterToMap);

	[DllImport("MenuBar", EntryPoint="removeMenuItem")]
	private static extern void removeMenuItem(string menuItemName);

	[DllImport("MenuBar", EntryPoint="addSeparator")]
	private static extern void addSeparator(string target);

	[DllImport("MenuBar", EntryPoint="clearSubMenu")]
	private static extern void clearSubMenu(string target);

	[DllImport("MenuBar", EntryPoint="setVersion")]
	private static extern void setVersion(string target);

	private static void SetEnabled(string name, bool value) {
		if (value) {
			enable(name);
		} else {
			disable(name);
		}
	}

	private void ChangeFullScreenLabel(bool isFullScreen) {
		var item = "Enter Full Screen";
		var enteredFullScreen = item;
		var exitedFullScreen = "Exit Full Screen";

		if (isFullScreen) {
			setName(item, exitedFullScreen);
		}
		else {
			setName(item, enteredFullScreen);
		}
	}
	
	public bool PassUndoRedoForDialog;

	void Update()
	{
		if (Application.isEditor || Application.platform != RuntimePlatform.OSXPlayer) {
			return;
		}
			
		for (var i = getCommandSize(); i > 0; i = getCommandSize()) {
			var command = Marshal.PtrToStringAnsi(getCommand());
			removeCommand();
			handleCommand(command);
		}

		if(isNeedToUpdateMenuBySeletionState){
			isNeedToUpdateMenuBySeletionState = false;
			updateMenuItemBySelectionState();
		}
		
		updateMenuItemGeneral();
	}

	private void handleCommand(string command) {
		if (command == null) {
			return;
		}
		var parts = command.Split(':');
		
		if (parts.Length != 3) {
			return;
		}
		
		if (!parts[0].Equals("Select")) {
			return;
		}
		
		var sub = parts[1].Split('\n');
		var name = sub[sub.Length - 1];

		if (sub.Length > 1 && sub[sub.Length - 2].Equals("Open Recent")) {
			var list = Preferences.Instance.RecentlyOpenedModels;
			name = sub[sub.Length - 1];

			if (name.Equals("Clear Recent List")) {
				list.Clear();
				return;
			}

			// close HomeScreen if needed
			MenuHandler.Current.CloseHomeScreen();
			BelleMexWrapper.Instance.openModelByPath(name, false);
			return;
		}

		// Should be connected with MenuHandler's shortcut.
		if (MenuHandler.Current != null) {
			MenuHandler.Current.handleMenuSelection(name, null, true);
		}
	}

	private void OnLoginStateChanged(LoginStateChangedSignal signal) {
		UpdateLoginState();
	}
	
	private void OnHomeScreenClosed(HomeScreenClosedSignal signal) {
		UpdateLoginState();
	}
	
	private void OnHomeScreenOpened(HomeScreenOpenSignal signal) {
		UpdateLoginState();
	}
	
	private void UpdateLoginState() {
		bool isHomeView =  _viewStack.GetView<IHomeScreenView>(out IHomeScreenView _);
        
		if (_tokenService.IsLoggedIn) {
			setName("Sign in...", _tokenService.LoggedInUser.Username);
			enable("Sign Out");
			disableAction("Sign in...");
			
			SetEnabled("Upload to My Studio...", !isHomeView);
			SetEnabled("Build Together", !isHomeView);
		} else {
			setName("Sign in...", "Sign in...");
			disable("Sign Out");
			enableAction("Sign in...");
			
			disable("Upload to My Studio...");
			disable("Build Together");
		}
	}
	
	private void updateOpenRecentMenu() {
		clearSubMenu("Open Recent");

		for (int i = Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count - 1; i >= 0; i--) {
			var name = Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList[i];
			addMenuItem("Open Recent", name, false);
		}
		
		if (Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count != 0) {
			addSeparator("Open Recent");
		}

		addMenuItem("Open Recent", "Clear Recent List", true);

		if (Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count == 0) {
			disable("Clear Recent List");
		}
	}
	
	private IUndoRedoService _undoRedoService;

	private void updateMenuItemByUndoRedo() {
		if (_undoRedoService.IsRedoStackEmpty) {
			disable("Redo");
		} else {
			enable("Redo");
		}

		if (_undoRedoService.IsUndoStackEmpty)
		{
			disable("Undo");
		}
		else
		{
			enable("Undo");
		}
	}

	private ILoadedFileService _loadedFileService;
	private SignalBus _signalBus;
	private IOverlayShadowRoot _shadowRoot;
	private IViewStack _viewStack;
	private IFeatureFlags _featureFlags;
	private ViewportsManager _viewportsManager;

	private void updateMenuItemGeneral()
	{
		bool isActiveAnyDialog = _viewStack.GetViewAtTop() is IHomeScreenView;
		
		var isBLExportEnabled = _featureFlags.GetFlag(OptionalFeature.PriviNexExport); 
		var isStepListEnabled = _featureFlags.GetFlag(OptionalFeature.StepList); 
		
		if (!isActiveAnyDialog && (UICamera.filterEventNotifyByTag.Count != 0 || _shadowRoot.HasAtLeastOneOverlayShadowPanel)) {
			disable("File");
			disable("Edit");
			disable("Model");
			disable("View");
			disable("Tools");
			if (isBLExportEnabled) {
				disable("PriviNex");
			}
			else {
				removeMenuItem("PriviNex");
			}
			SetStepListMenuItems(isStepListEnabled);
			disable("Help");

			if (PassUndoRedoForDialog) {
				enable("Edit");
			}
			return;
		}
		
		enable("File");
		SetEnabled("Edit", !isActiveAnyDialog);
		SetEnabled("Model", !isActiveAnyDialog);
		enable("View");
		enable("Tools");
 		if (isBLExportEnabled) {
			enable("PriviNex");
		}
		else {
			removeMenuItem("PriviNex");
		}
		SetStepListMenuItems(isStepListEnabled);
		enable("Help");


		if (_copyNPasteService.IsEmpty) {
			disable("Paste");
		}
		// Should check first not to prevent shortcut of MenuHandler.
		else if (KeyboardShortCutManager.IsFocusInTextBox()) {
			disable("Paste");
			disable("Copy");
			disable("Cut");
		}
		else {
			enable("Paste");

			if (SelectionManager.Instance.SelectingCount != 0) {
				enable("Copy");
				enable("Cut");
			}
		}

		if (TabbarManager.Instance.getNumberOfHiddenParts() != 0) {
			enable("Show All");
		} else {
			disable("Show All");
		}
		
		if (_basePlatePreferences.IsHidden.Value) {
			setName("Hide Ground", "Show Ground");
		} else {
			setName("Hide Ground", "Hide Ground");
		}

		if (isInitialized()) {
			SetEnabled("Save", !isActiveAnyDialog && _loadedFileService.LoadedFile != null && _loadedFileService.LoadedFile.IsModified);
			SetEnabled("Save As", !isActiveAnyDialog && _loadedFileService.LoadedFile != null);
			SetEnabled("Export As", !isActiveAnyDialog && _loadedFileService.LoadedFile != null);
		} 		

		SetEnabled("Render Image", !isActiveAnyDialog);
		if (StepList.current == null || StepList.current.SelectedStepItemSetCount() == 0) {
			disable("Remove Step(s)");
		} else {
			enable("Remove Step(s)");
		}
		SetEnabled("Zoom In", !isActiveAnyDialog);
		SetEnabled("Zoom Out", !isActiveAnyDialog);
		SetEnabled("Zoom to Fit", !isActiveAnyDialog);
		SetEnabled("Viewport", !isActiveAnyDialog);
 		SetEnabled("Orientation", !isActiveAnyDialog);
		SetEnabled("Hide Ground", !isActiveAnyDialog);
		SetEnabled("Viewport\nAdd Viewport", _viewportsManager.IsPossibleToAddNewViewport());
		SetEnabled("Viewport\nDelete Viewport", _viewportsManager.IsPossibleToRemoveViewport());
		
		if (RecentWidget.Current == null) {
			setName("Show Recently Used Parts", "Show Recently Used Parts");
		} else {
			setName("Show Recently Used Parts", "Hide Recently Used Parts");
		}

        SetEnabled("Show Recently Used Parts", !isActiveAnyDialog);
        
        if (BuildingPalettePanel.Current != null) {
			if (BuildingPalettePanel.Current.IsExpanding == false) {
				setName("Expand Building Palette", "Expand Building Palette");
			} else {
				setName("Expand Building Palette", "Collapse Building Palette");
			}
		}
		SetEnabled("Expand Building Palette", !isActiveAnyDialog);

		if (Preferences.Instance.LayoutInfo.IsRightPanelMinimized && Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized) {
			setName("Hide All Panels", "Show All Panels");
		} else {
			setName("Hide All Panels", "Hide All Panels");
		}
		SetEnabled("Hide All Panels", !isActiveAnyDialog);

		if (Preferences.Instance.LayoutInfo.IsRightPanelMinimized) {
			setName("Hide Side Panel", "Show Side Panel");
		} else {
			setName("Hide Side Panel", "Hide Side Panel");
		}
		SetEnabled("Hide Side Panel", !isActiveAnyDialog);

		ChangeFullScreenLabel(Screen.fullScreen);

		if (_featureFlags.GetFlag(OptionalFeature.InstructionMakerTest)) {
			SetEnabled("Instruction Maker", !isActiveAnyDialog);
		} else {
			removeMenuItem("Instruction Maker");
		}

		SetEnabled("Welcome to Studio", !isActiveAnyDialog);

		removeMenuItem("Debug Info");
		SetEnabled("Preferences", !isActiveAnyDialog);
	}

	private bool isNeedToUpdateMenuBySeletionState;

	private void updateMenuItemBySelectionState(){
		     
		if (SelectionManager.Instance.SelectingCount == 0) {
			disable ("Copy");
			disable ("Cut");
			disable ("Delete");
		} else {
			enable ("Copy");
			enable ("Cut");
			enable ("Delete");
		}

		// Hide
		if (SelectionManager.Instance.SelectingCount == 0) {
			if (StepList.current == null || StepList.current.SelectedStepItemSetCount () == 0) {
				disable ("Hide");
				disable ("Show Only Selected Bricks");
			} else {
				enable ("Hide");
				bool allHided = true;
				foreach (LDrawPart p in SelectionManager.Instance.SelectingList) {
					if (p.IsHided == false) {
						allHided = false;
						break;
					}
				}
				if (allHided) {
					setName ("Hide", "Show");
				} else {
					setName ("Hide", "Hide");
				}
				enable ("Show Only Selected Bricks");
			}

		} else {
			enable ("Hide");
			bool allHided = true;
			foreach (LDrawPart p in SelectionManager.Instance.SelectingList) {
				if (p.IsHided == false) {
					allHided = false;
					break;
				}
			}
			if (allHided) {
				setName ("Hide", "Show");
			} else {
				setName ("Hide", "Hide");
			}
			enable ("Show Only Selected Bricks");
		}

		// Release Submodel
		if (SelectionManager.Instance.SelectingCount == 1) {			
			if (SelectionManager.Instance.HeaderBrick.Model.IsUserLevelSubModelOrAssembly ()) {
				enable ("Release Submodel");
				if (SelectionManager.Instance.HeaderBrick.Model.IsUserLevelSubModel) {
					enable ("Edit Submodel");
				} else {
					disable ("Edit Submodel");
				}
			} else {
				disable ("Release Submodel");
				disable ("Edit Submodel");
			}	
		}  else {
			disable ("Release Submodel");
			disable ("Edit Submodel");
		}

		// Create into Submodel
		if (SelectionManager.Instance.SelectingCount > 1) {
			enable ("Create into Submodel");	
		} else {
			disable ("Create into Submodel");
		}
	}

	private void HandleSelectingBrickChanged()
	{
		isNeedToUpdateMenuBySeletionState = true;
	}

	void Start()
	{

		if (Application.platform != RuntimePlatform.OSXPlayer) {
			return;
		}
		initMenuBarForBuild();

		var v = Studio.Application.Services.LocalRepository.Instance.getVersionInfo(); 
		if (v is { } versionInfo) {
			setVersion("Version " + versionInfo.version.ToStringForDisplay());
		}

		updateOpenRecentMenu();
		Preferences.Instance.RecentlyOpenedModels.Changed += updateOpenRecentMenu;
		
		_signalBus.Subscribe<LoginStateChangedSignal>(OnLoginStateChanged);
		_signalBus.Subscribe<HomeScreenClosedSignal>(OnHomeScreenClosed);
		_signalBus.Subscribe<HomeScreenOpenSignal>(OnHomeScreenOpened);
		EventDelegate.Add(SelectionManager.Instance.onChanged, HandleSelectingBrickChanged);
		_undoRedoService.OnChanged += updateMenuItemByUndoRedo;
		UpdateLoginState();

		Current = this;
	}

	private void SetStepListMenuItems(bool stepListIsEnabled) {
		if (!stepListIsEnabled) {
			removeMenuItem("Add Step");
			removeMenuItem("Remove Step(s)");
			removeMenuItem("StepListSeparator");
		}
	}

	void OnDestroy()
	{
		_undoRedoService.OnChanged -= updateMenuItemByUndoRedo;
		Preferences.Instance.RecentlyOpenedModels.Changed -= updateOpenRecentMenu;
		_signalBus.TryUnsubscribe<LoginStateChangedSignal>(OnLoginStateChanged);
		_signalBus.TryUnsubscribe<HomeScreenClosedSignal>(OnHomeScreenClosed);
		_signalBus.TryUnsubscribe<HomeScreenOpenSignal>(OnHomeScreenOpened);
		EventDelegate.Remove(SelectionManager.Instance.onChanged, HandleSelectingBrickChanged);
		Current = null;
	}

	[Inject]
	public void Init(
		IBffAccessTokenService tokenService,
		IBasePlatePreferences basePlatePreferences,
		ILoadedFileService loadedFileService,
		SignalBus signalBus,
		IOverlayShadowRoot shadowRoot,
		IViewStack viewStack,
		IFeatureFlags featureFlags,
		ViewportsManager viewportsManager,
		IUndoRedoService undoRedoService,
		ICopyNPasteService copyNPasteService
	) {
		_tokenService = tokenService;
		_basePlatePreferences = basePlatePreferences;
		_loadedFileService = loadedFileService;
		_signalBus = signalBus;
		_shadowRoot = shadowRoot;
		_viewStack = viewStack;
		_featureFlags = featureFlags;
		_viewportsManager = viewportsManager;
		_undoRedoService = undoRedoService;
		_copyNPasteService = copyNPasteService;
	}
}
#endif
