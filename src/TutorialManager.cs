/*
 * Runs the staged in-app tutorial. StartTutorial saves and overrides editor state: colliders,
 * input handlers, palette and layout preferences, and the recent-files widget. A prepare dialog
 * then advances m_stage to 1. GoToNextTutorial and GoToPreviousTutorial move m_stage by one, and
 * StartTutorialForState builds that stage's dialog or Tutorial_Mission, wiring a per-stage
 * helper's completion check and failure handler into it. Finish undoes the saved state and returns
 * to the home screen; other code can reach it through the static Instance and IsOnTutorialMode.
 */
using System.Collections.Generic;
using UnityEngine;
using Script.PriviNex.Analytics;
using Script.UI_Script.RecentWidget;
using Script.Services;
using Studio.Application.Preferences;
using Studio.Application.Signals.FileState;
using Zenject;

using Studio.Application.Tutorial;
using Studio.UI;
using Studio.View.Dialogs;
using Script.UI_Script.Viewport;
using Studio.Presentation.UI.Presenters.HomeScreen;

public class TutorialManager : ILateDisposable, ITutorialManager
{
    /// <summary>
    /// Clears the static Instance set in the constructor once the container late-disposes this
    /// object, so Instance is null rather than a disposed manager.
    /// </summary>
    public void LateDispose()
    {
        Instance = null; 
    }
    
    /// <summary>
    /// Static flag, set true at the end of StartTutorial and false in Finish; LateDispose does not
    /// reset it.
    /// </summary>
    public static bool IsOnTutorialMode { get; set; } = false;

    public static TutorialManager Instance { get; private set; }
	
	private readonly BelleMex _belleMex;
	
	private readonly PaletteDataBase _paletteDatabase;
	private readonly GameWorld _gameWorld;
	private readonly IHomeScreenPresenter.Factory _homeScreenFactory;
	private readonly IStudioAnalyticsService _studioAnalyticsService;
	private readonly RecentWidget_Factory _recentWidgetFactory;
	private readonly ILoadedFileService _loadedFileService;
	private readonly ITutorialState _tutorialState;
	private readonly IViewStack _viewStack;
	private readonly ViewportsManager _viewportsManager;
	private readonly SignalBus _signalBus;
	
	/// <summary>
	/// Set by StartTutorial when a recent widget was open, so Finish recreates one only in that
	/// case.
	/// </summary>
	private bool isNeedToShowRecentAtEnd = false;
    private List<BoxCollider> m_initialBoxColliders;
    private List<MeshCollider> m_initialMeshColliders;
    /// <summary>
    /// Model file captured from FileFullyLoadedSignal in stage 1; Finish closes its tab and nulls
    /// this field.
    /// </summary>
    private LDrawFile m_ldrawfileForTutorial = null;
    /// <summary>
    /// Current step: 0 until the prepare dialog completes, 1 for the start dialog, 2 to 18 for
    /// missions; any other value shows the finish dialog.
    /// </summary>
    private int m_stage = 0;
    /// <summary>
    /// Vertical building palette setting saved by StartTutorial and written back by Finish.
    /// </summary>
    private bool originalBuildingPaletteLayout;

    public TutorialManager(BelleMex belleMex, PaletteDataBase paletteDatabase, GameWorld gameWorld, IHomeScreenPresenter.Factory homeScreenFactory, IStudioAnalyticsService studioAnalyticsService, RecentWidget_Factory recentWidgetFactory, ILoadedFileService loadedFileService, ITutorialState tutorialState, IViewStack viewStack, ViewportsManager viewportsManager, SignalBus signalBus) {
	    _belleMex = belleMex;
	    _paletteDatabase = paletteDatabase;
	    _gameWorld = gameWorld;
	    _homeScreenFactory = homeScreenFactory;
	    _studioAnalyticsService = studioAnalyticsService;
	    _recentWidgetFactory = recentWidgetFactory;
	    _loadedFileService = loadedFileService;
	    _tutorialState = tutorialState;
	    _viewStack = viewStack;
	    _viewportsManager = viewportsManager;
	    _signalBus = signalBus;
	    // The most recently constructed manager becomes Instance.
	    Instance = this;
    }
    
    public void StartTutorial()
    {
        // Reset so the prepare dialog's completion, through GoToNextTutorial, always lands on
        // stage 1.
        m_stage = 0;
        //Destroy unneeded gameobject for [enter lobby from tutorial] scenario
        GameObject unneededOverlayObj = GameObject.Find("PanelForOverlay");
        if(unneededOverlayObj != null)
        {
            // Children are removed walking backward from the last index, so destroying one does
            // not shift the children that are still to be checked.
            for (int i = unneededOverlayObj.transform.childCount - 1; i >= 0; i--)
            {
                // Every child except one named Shadow is destroyed; DestroyImmediate removes it
                // during this loop rather than at the end of the frame.
                if(!unneededOverlayObj.transform.GetChild(i).gameObject.name.Equals("Shadow"))
                    Object.DestroyImmediate(unneededOverlayObj.transform.GetChild(i).gameObject); //some objects make screen as gray
            }
        }

        // Only the BoxColliders that were enabled get recorded, so Finish re-enables just those.
        // MeshColliders that were enabled are recorded separately and re-enabled in Finish too.
        m_initialBoxColliders = disableAllColliders();
        KeyboardShortCutManager.current.IsTutorialModeOn = true;

        Preferences.Instance.BelleMexConfig.UseSnapIn = true;
        Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Rotate;

        //Change to MainPalette for temporarily for tutorial
        if(_paletteDatabase.ActiveBuildingPalette != _paletteDatabase.MainPalette) {
            Preferences.Instance.BelleMexConfig.DefaultPalette = _paletteDatabase.MainPalette.Name;
        }

        if(RecentWidget.Current != null)
        {
            isNeedToShowRecentAtEnd = true;
            RecentWidget.Current.Close();
        }
        else
        {
            isNeedToShowRecentAtEnd = false;
        }

        // Saved before being forced off, so Finish can put back the user's layout.
        originalBuildingPaletteLayout = Preferences.Instance.LayoutInfo.IsUseVerticalBuildingPalette;
        Preferences.Instance.LayoutInfo.IsUseVerticalBuildingPalette = false;
        
        // Keyboard shortcuts, the menu and the current viewport's brick control ignore events
        // until Finish clears the same three flags.
        disableAllEventForTutorial();
        
        IsOnTutorialMode = true;
        // Completing the prepare dialog calls GoToNextTutorial, moving from stage 0 to 1 and
        // showing the start dialog.
        Tutorial_PrepareTutorial.Instantiate().onComplete = GoToNextTutorial;
    }
	
	public void Finish()
	{
		// Closes the stage 1 model's tab if the tab bar still holds it; when the tutorial was
		// skipped before any load, the field is null and this is passed over.
		if(m_ldrawfileForTutorial != null && Tabbar.Current.OpenedTabMap.TryGetValue(m_ldrawfileForTutorial, out Tabbar_TabItem tab)) {
			tab.close(true);
			m_ldrawfileForTutorial = null;
		}
		// Re-enables only the colliders that StartTutorial found enabled; the null checks skip any
		// destroyed since then.
		restoreColliders(m_initialBoxColliders);
		if(m_initialMeshColliders != null) {
			foreach (MeshCollider col in m_initialMeshColliders) {
				if(col != null) {
					col.enabled = true;
				}
			}
		}

		// The home screen is created only if it is not already on the view stack and the app is
		// not on its exit routine.
		if(!_viewStack.GetView<IHomeScreenView>(out _) &&
            !_gameWorld.IsOnExitRoutine)
        {
			_homeScreenFactory.Create();
		}
		
		KeyboardShortCutManager.current.IsTutorialModeOn = false;
		KeyboardShortCutManager.current.IgnoreEvent = false;
        MenuHandler.Current.IgnoreEvent = false;
        _viewportsManager.CurrentViewport.ViewportBrickControl.IgnoreEvent = false;

        Preferences.Instance.LayoutInfo.IsUseVerticalBuildingPalette = originalBuildingPaletteLayout;

        // Empties the search box, which stage 11 has the user type into.
        SearchBox.Current.Search("");

		if(isNeedToShowRecentAtEnd) {
            _recentWidgetFactory.Create();
		}

        IsOnTutorialMode = false;
        // Removes blink sprites and event guards and clears the selection, but keeps the model's
        // bricks.
        ClearScene(destroyAllBricks: false);
    }
	
	/// <summary>
	/// From stage 1 this reaches 0, which falls to the default case and shows the finish dialog.
	/// </summary>
	public void GoToPreviousTutorial()
	{
		m_stage--;
		StartTutorialForState();
	}
	
	/// <summary>
	/// Example: from stage 18 this gives 19, which falls to the default case and shows the finish
	/// dialog.
	/// </summary>
	public void GoToNextTutorial()
	{
		m_stage++;
		StartTutorialForState();
	}
	
	/// <summary>
	/// Handler for FileFullyLoadedSignal subscribed in stage 1: it records the loaded file for
	/// Finish, unsubscribes so later loads do not advance the tutorial, and moves to stage 2.
	/// </summary>
	private void OnHandleOpenModel()
	{
		m_ldrawfileForTutorial = _loadedFileService.LoadedFile;
		_signalBus.TryUnsubscribe<FileFullyLoadedSignal>(OnHandleOpenModel);
		GoToNextTutorial();
	}

    public void StartTutorialForState()
	{
		// From stage 3 on, the previous step's sprites, guards, selection and bricks are cleared
		// before the new step; stages 1 and 2 skip this, so going back from 3 to 2 clears nothing.
		if(m_stage > 2) {
			ClearScene();
		}
		switch (m_stage)
		{
		   //Start tutorial message
		case 1: {
			Tutorial_Start tutorial = Tutorial_Start.Instantiate();
			// true starts the tutorial; false finishes at once and reports a skip analytics event.
			tutorial.onSubmit += (isStart) => {
				if (isStart) {

					// Subscribing before CreateEmptyModel means the signal is still caught if it
					// is raised during that call.
					_signalBus.Subscribe<FileFullyLoadedSignal>(OnHandleOpenModel);

                    _belleMex.CreateEmptyModel();
					Object.DestroyImmediate(tutorial.gameObject);
				} else {
				    Finish();
				    _studioAnalyticsService.ReportAnalyticsEvent(new SkipTutorialAnalyticsEvent());
				}
			};
		}
			break;


		//complete 'Zoom in & out of the camera'
		case 2: {
			// Each mission gets a fresh helper whose constructor sets up the scene; the mission
			// uses CheckMissionIsCompleted as its completion check and RestoreConfig as its
			// failure handler, a pattern repeated through stage 18.
			var mission = Tutorial_Mission.Instantiate(0.1f, "camera-control-zoom", "Zoom in & out", "Using the mouse wheel, try zooming in and out.", false, 0, false);
			Tutorial_CameraZoom cameraZoomTutorial = new Tutorial_CameraZoom(_viewportsManager);
            mission.CheckCompleteConditionMethod = cameraZoomTutorial.CheckMissionIsCompleted;
            mission.OnHandleMissionFail = cameraZoomTutorial.RestoreConfig;
			
		}
			break;

		//complete 'Orbit the camera'
		case 3: {
			var mission = Tutorial_Mission.Instantiate(0.13f, "camera-control-rotation", "Camera Rotation", "Now, right click and \ndrag to rotate the camera.", false, 0, true);
			Tutorial_CameraRotate cameraRotationTutorial = new Tutorial_CameraRotate(_viewportsManager);
            mission.CheckCompleteConditionMethod = cameraRotationTutorial.CheckMissionIsCompleted;
            mission.OnHandleMissionFail = cameraRotationTutorial.RestoreConfig;
		}
			break;

		//complete 'Pan the camera'
		case 4: {
			var mission = Tutorial_Mission.Instantiate(0.16f, "camera-control-panning", "Camera Panning", "Holding down spacebar, \nclick and drag to pan the camera.", false, 0, true);
			Tutorial_CameraPan cameraPanTutorial = new Tutorial_CameraPan(_viewportsManager);
            mission.CheckCompleteConditionMethod = cameraPanTutorial.CheckMissionIsCompleted;
            mission.OnHandleMissionFail = cameraPanTutorial.RestoreConfig;
		}
			break;

		//start tutorial
		case 5: {
			// Stage 5 has no helper: it re-enables every viewport's BoxCollider, resets each
			// camera orbit, blinks the Next button and blocks input outside the scene.
			foreach(var viewport in _viewportsManager.ViewportList)
			{
				viewport.GetComponent<BoxCollider>().enabled = true;
				viewport.ViewportCameraRig.OrbitControl.reset(false);
			}

			var mission = Tutorial_Mission.Instantiate(0.2f, "snail", "", "Next, learn basic features while \nbuilding a snail", true, 0, true);
            mission.BlinkNextButton = true;

			Tutorial_EventGuard.BlockAllWOScene();
			
		}
			break;

		//complete 'Select a Brick 1 x 2'
		case 6: {
			var mission = Tutorial_Mission.Instantiate(0.25f, "select-1x2", "", "Click the Brick 1 x 2 to select.", true, 2, true);
			Tutorial_SelectABrick selectABrickTutorial = new Tutorial_SelectABrick(_viewportsManager);
            mission.CheckCompleteConditionMethod = selectABrickTutorial.CheckMissionIsCompleted;
            mission.OnHandleMissionFail = selectABrickTutorial.RestoreConfig;
		}
			break;

		//complete 'Rotate a Brick 1 x 2'
		case 7: {
			var mission = Tutorial_Mission.Instantiate(0.3f, "rotate-1x2", "", "Using arrow keys, rotate \nBrick 1 x 2.", true, 1, true);
			Tutorial_RotateABrick rotateABrickTutorial = new Tutorial_RotateABrick(_viewportsManager);
            mission.CheckCompleteConditionMethod = rotateABrickTutorial.CheckMissionIsCompleted;
            mission.OnHandleMissionFail = rotateABrickTutorial.RestoreConfig;
		}
			break;

		//complete 'Place a Brick 1 x 2 on its position at Plate 2 x 3'
		case 8: {
			var mission = Tutorial_Mission.Instantiate(0.35f, "place-1x2", "", "Select and drag the Brick 1 x 2\nto place on the Plate 2 x 3.", true, 2, true);
			Tutorial_Place2x3Brick place2x3BrickTutorial = new Tutorial_Place2x3Brick(_viewportsManager);
            mission.CheckCompleteConditionMethod = place2x3BrickTutorial.CheckMissionIsCompleted;
            mission.OnHandleMissionFail = place2x3BrickTutorial.RestoreConfig;
		}
			break;

		//complete 'Place (4,4,20) & (4,4,12) & (-4,4,12)  on its position at Brick 2 x 2 rbbtm corner'
		case 9: {
			var mission = Tutorial_Mission.Instantiate(0.4f, "place-an-inverted45", "", "Now, place an inverted 45 2 x 2 \nand two 1 x 3 bricks.", true, 2, true);
			Tutorial_PlaceInverted45_2x2 placeInverted45_2x2Tutorial = new Tutorial_PlaceInverted45_2x2(_viewportsManager);
            mission.CheckCompleteConditionMethod = placeInverted45_2x2Tutorial.CheckMissionIsCompleted;
            mission.OnHandleMissionFail = placeInverted45_2x2Tutorial.RestoreConfig;
		}
			break;

		//complete 'Place 33 3 x 2 on its position at Plate 2 x 3'
		case 10: {
			var mission = Tutorial_Mission.Instantiate(0.45f, "place-a-brick1x2", "", "Place the Brick 1 x 2 \nand the Slope 33 3 x 2.", true, 2, true);
			Tutorial_Place33_3x2 place33_3x2Tutorial = new Tutorial_Place33_3x2(_viewportsManager);
            mission.CheckCompleteConditionMethod = place33_3x2Tutorial.CheckMissionIsCompleted;
            mission.OnHandleMissionFail = place33_3x2Tutorial.RestoreConfig;
		}
			break;

		//complete 'Searching antenna on the palette'
		case 11: {
			var mission = Tutorial_Mission.Instantiate(0.51f, "search", "", "Type in 'antenna small' \nin the search field.", true, 2, true);
			Tutorial_Feelers_Search feelersTutorial_search = new Tutorial_Feelers_Search(BuildingPalettePanel_Insert.Current, _viewportsManager);
            mission.CheckCompleteConditionMethod = feelersTutorial_search.CheckMissionIsCompleted;
            mission.OnHandleMissionFail = feelersTutorial_search.RestoreConfig;
		}
			break;

		//complete 'Place antenna on the top of the snail'
		case 12: {
			var mission = Tutorial_Mission.Instantiate(0.53f, "drag-and-drop", "", "Drag and drop the parts \nto create feelers.", true, 0, true);
			Tutorial_PlaceFeelers placeFeelerTutorial = new Tutorial_PlaceFeelers(_viewportsManager);
            mission.CheckCompleteConditionMethod = placeFeelerTutorial.CheckMissionIsCompleted;
            mission.OnHandleMissionFail = placeFeelerTutorial.RestoreConfig;
		}
			break;

		//complete 'Select feeler parts'
		case 13: {
			Tutorial_Mission mission = null;
			// The text says Cmd on the macOS editor or player and Ctrl elsewhere; both use the
			// same helper.
			if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXEditor || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXPlayer)
				mission = Tutorial_Mission.Instantiate(0.6f, "multi-select-cmd", "", "Holding down Cmd, \nselect all the feeler parts.", true, 2, true);
			else
                    mission = Tutorial_Mission.Instantiate(0.6f, "multi-select-ctrl", "", "Holding down Ctrl, \nselect all the feeler parts.", true, 2, true);
			Tutorial_SelectFeelers selectFeelersTutorial = new Tutorial_SelectFeelers(_viewportsManager);
            mission.CheckCompleteConditionMethod = selectFeelersTutorial.CheckMissionIsCompleted;
            mission.OnHandleMissionFail = selectFeelersTutorial.RestoreConfig;
		}
			break;

		//complete 'Change colors of feeler parts into Black'
		case 14: {
			var mission = Tutorial_Mission.Instantiate(0.7f, "choose-black", "", "Choose Black \nfrom the Color Palette.", true, 2, true);
			Tutorial_ChangeColors_Feelers changeFeelersTutoral = new Tutorial_ChangeColors_Feelers(_viewportsManager);
            mission.CheckCompleteConditionMethod = changeFeelersTutoral.CheckMissionIsCompleted;
            mission.OnHandleMissionFail = changeFeelersTutoral.RestoreConfig;
		}
			break;

		//complete 'change color of shell'
		case 15: {
			var mission = Tutorial_Mission.Instantiate(0.75f, "shell-color-change", "", "Change the color of the shell \ninto Red.", true, 2, true);
			Tutorial_ChangeColors_Shell changeColors_ShellTutoral = new Tutorial_ChangeColors_Shell(_viewportsManager);
            mission.CheckCompleteConditionMethod = changeColors_ShellTutoral.CheckMissionIsCompleted;
            mission.OnHandleMissionFail = changeColors_ShellTutoral.RestoreConfig;
		}
			break;

		//complete 'Using Hinge tool'
		case 16: {
			var mission = Tutorial_Mission.Instantiate(0.8f, "hinge", "", "Select a feeler, click Hinge, then drag the green arrow to angle it.", true, 0, true);
			Tutorial_Hinge hingeTutoral = new Tutorial_Hinge(_viewportsManager);
            mission.CheckCompleteConditionMethod = hingeTutoral.CheckMissionIsCompleted;
            mission.OnHandleMissionFail = hingeTutoral.RestoreConfig;
		}
			break;

		//complete 'Congratulations about creating a snail'
		case 17: {
            // The snail tutorial is marked complete as soon as stage 17 is shown, before the share
            // step.
            _tutorialState.CompletedSnailTutorial.Value = true;

            var mission = Tutorial_Mission.Instantiate(0.9f, null, "", "Congrats! You just finished building a snail using Studio.", true, 0, true);
            mission.BlinkNextButton = true;
			Tutorial_Congrat congraturationTutorial = new Tutorial_Congrat(_viewportsManager);
            mission.CheckCompleteConditionMethod = congraturationTutorial.CheckMissionIsCompleted;
            mission.OnHandleMissionFail = congraturationTutorial.RestoreConfig;
		}
			break;

		//complete 'Share'
		case 18: {
			var mission = Tutorial_Mission.Instantiate(0.95f, "brickhead", "", "Share designs on My Studio or Wanted List on PriviNex.", true, 0, true);
            mission.BlinkNextButton = true;
			Tutorial_Share shareTutorial = new Tutorial_Share(_viewportsManager);
            mission.CheckCompleteConditionMethod = shareTutorial.CheckMissionIsCompleted;
            mission.OnHandleMissionFail = shareTutorial.RestoreConfig;
		}
			break;

		//finish
		default: {
				// Shown for any stage outside 1 to 18; submitting destroys the dialog, then calls
				// Finish.
				Tutorial_Finish tutorial = Tutorial_Finish.Instantiate();
				tutorial.onSubmit += () => {
					Object.DestroyImmediate(tutorial.gameObject);
					Finish();
				};
		}
			break;
		}
	}

	/// <summary>
	/// Sets the three IgnoreEvent flags that Finish resets; only the viewport current at this call
	/// is affected.
	/// </summary>
	public void disableAllEventForTutorial()
	{
		KeyboardShortCutManager.current.IgnoreEvent = true;
		MenuHandler.Current.IgnoreEvent = true;
        _viewportsManager.CurrentViewport.ViewportBrickControl.IgnoreEvent = true;
	}


	/// <summary>
	/// Returns the enabled BoxColliders it disabled and, as a side effect, replaces
	/// m_initialMeshColliders with the enabled MeshColliders it disabled. FindObjectsOfType returns
	/// only active objects, so colliders on inactive objects are neither disabled nor recorded.
	/// </summary>
	public List<BoxCollider> disableAllColliders()
	{
		var list = new List<BoxCollider>();
		foreach (BoxCollider col in Object.FindObjectsOfType<BoxCollider>()) {
			if(col.enabled) {
				list.Add(col);
				col.enabled = false;
			}
		}
		m_initialMeshColliders = new List<MeshCollider>();
		foreach (MeshCollider col in Object.FindObjectsOfType<MeshCollider>()) {
			if(col.enabled) {
				m_initialMeshColliders.Add(col);
				col.enabled = false;
			}
		}
		return list;
	}
	
	/// <summary>
	/// A null list, as when Finish runs before StartTutorial, returns at once; destroyed colliders
	/// compare equal to null in Unity and are skipped.
	/// </summary>
	public void restoreColliders(List<BoxCollider> boxCollidersBackup)
	{
		if(boxCollidersBackup == null)
			return;

		foreach (BoxCollider col in boxCollidersBackup) {
			if(col != null) {
				col.enabled = true;
			}
		}
	}


	/// <summary>
	/// Called between stages with bricks removed and by Finish with destroyAllBricks false; bricks
	/// are removed only when a loaded file, its active model and its part list all exist.
	/// </summary>
	public void ClearScene(bool destroyAllBricks = true)
	{
		Tutorial_BlinkSprite.DestroyAll();
		Tutorial_EventGuard.DestroyAll();
		SelectionManager.Instance.clearSelection();
		if(destroyAllBricks && _loadedFileService.LoadedFile != null && _loadedFileService.LoadedFile.ActiveModel != null && _loadedFileService.LoadedFile.ActiveModel.SubLDrawPartsList != null)
        {
			_belleMex.removeBricks(_loadedFileService.LoadedFile.ActiveModel.SubLDrawPartsList);
		}
	}
}
