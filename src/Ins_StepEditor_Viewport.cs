/*
 * Drives the step editor's 3D viewport camera. It switches between free perspective and fixed
 * orthographic orientations, zooms, fits the active model into view and routes viewport popup-menu
 * commands. Start wires listeners to the orbit control, UI widgets, the Zenject signal bus, the
 * loaded-file service and active-model changes, and OnDestroy detaches most of them. Camera state
 * is saved per model when a file starts loading and restored when the active model changes. Models
 * with no saved state get a reset plus a deferred zoomToFit that Update runs once the model is
 * fully loaded. The orbit control taken from the camera rig is the shared state most methods read
 * and write, so getChildComponents must run before them.
 */
using System.Collections.Generic;
using UnityEngine;
using Studio.Application.Signals.FileState;
using Zenject;
using Script.StudioZenject.Signals.Model;
using Studio.DataModel.Camera;

public class Ins_StepEditor_Viewport : MonoBehaviour
{
	/// <summary>
	/// Assigned at the end of Start, so it stays null until this component has wired its listeners.
	/// </summary>
	public static Ins_StepEditor_Viewport Current;

	SignalBus _signalBus;

	public SBButton m_Button_ReturnToMainModel;
	public SBButton m_HighlightNewBricks;

	/// <summary>
	/// Remembers whether the last Free/Orthogonal choice was Free; OnChangeCameraRotation uses it
	/// to decide which of the two to return to when the user rotates the camera.
	/// </summary>
	private bool isPerspectiveDefault = true;

	public DropDownList m_dropdownListForCamera;

	private Ins_StepEditor_Viewport_BrickControl m_viewportBrickControl;
	/// <summary>
	/// Fetches the brick-control component from the same GameObject on first access and caches it
	/// for later calls.
	/// </summary>
	public Ins_StepEditor_Viewport_BrickControl ViewportBrickControl
	{
		get
		{
			if (m_viewportBrickControl == null)
			{
				m_viewportBrickControl = GetComponent<Ins_StepEditor_Viewport_BrickControl>();
			}
			return m_viewportBrickControl;
		}
	}

	private OrbitControl orbitControl;

	/// <summary>
	/// Set when a model with no saved camera state becomes active; Update clears it and runs
	/// zoomToFit once that model is fully loaded, so the fit uses the final geometry.
	/// </summary>
	private bool isNeedZoomToFit;

	private UIWidget viewport_Widget;

	[SerializeField]
	private ViewportCameraRig viewportCameraRig;

	/// <summary>
	/// Camera state keyed by model instance; entries are added by OnHandlePrepareOpenLDrawFile and
	/// read by OnHandleCompleteOpenModel, and this class never removes them.
	/// </summary>
	private Dictionary<LDrawModel,CameraControlInfo > modelToCameraControlInfoDic = new Dictionary<LDrawModel,CameraControlInfo >();

	/// <summary>
	/// Setting the property, unlike writing the backing field, immediately switches every rig
	/// camera between orthographic and perspective projection.
	/// </summary>
	public bool IsOrthogonalViewMode
	{
		get { return isOrthogonalViewMode; }
		set
		{
			isOrthogonalViewMode = value;
			updateViewportCamera();
		}
	}

	private bool isOrthogonalViewMode = false;

	public ViewportCameraRig ViewportCameraRig
	{
		get { return viewportCameraRig; }
	}

	/// <summary>
	/// Applies a preset orientation to the orbit control, updates the dropdown icon to match and
	/// sets the projection: Free gives perspective, every other value orthographic. Only Free and
	/// Orthogonal also record the user's default for later rotations.
	/// </summary>
	public void SetCameraOrientation(Studio.Presentation.Camera.CameraOrientation orientation)
	{
		orbitControl.setFromPosByCameraOrientation(orientation);

		string menuToSelect = null;
		switch (orientation)
		{
			case Studio.Presentation.Camera.CameraOrientation.Front:
				menuToSelect = "viewport-front";
				break;
			case Studio.Presentation.Camera.CameraOrientation.Back:
				menuToSelect = "viewport-back";
				break;
			case Studio.Presentation.Camera.CameraOrientation.Left:
				menuToSelect = "viewport-left";
				break;
			case Studio.Presentation.Camera.CameraOrientation.Right:
				menuToSelect = "viewport-right";
				break;
			case Studio.Presentation.Camera.CameraOrientation.Bottom:
				menuToSelect = "viewport-bottom";
				break;
			case Studio.Presentation.Camera.CameraOrientation.Top:
				menuToSelect = "viewport-top";
				break;
			case Studio.Presentation.Camera.CameraOrientation.Free:
				menuToSelect = "viewport-camera";
				isPerspectiveDefault = true;
				break;
			case Studio.Presentation.Camera.CameraOrientation.Orthogonal:
				menuToSelect = "viewport-orthogonal";
				isPerspectiveDefault = false;
				break;
		}

		// Only orientations covered by the switch select an icon; any other value leaves the
		// sprite unchanged but still switches to orthographic mode below.
		if (menuToSelect != null)
		{
			m_dropdownListForCamera.SetSpriteByName(menuToSelect);
		}

		if (orientation == Studio.Presentation.Camera.CameraOrientation.Free)
		{
			IsOrthogonalViewMode = false;
		}
		else
		{
			IsOrthogonalViewMode = true;
		}
	}

	/// <summary>
	/// Maps the selected item's GameObject name to an orientation; only Free also resets the orbit
	/// control afterwards. Unmatched names change nothing, but the dropdown is still closed.
	/// </summary>
	void OnCameraOrientationSelected(SBMenuItem item)
	{
		switch(item.name)
		{
			case "Free":
				SetCameraOrientation(Studio.Presentation.Camera.CameraOrientation.Free);
				orbitControl.reset();
				break;
			case "Front":
				SetCameraOrientation(Studio.Presentation.Camera.CameraOrientation.Front);
				break;
			case "Back":
				SetCameraOrientation(Studio.Presentation.Camera.CameraOrientation.Back);
				break;
			case "Left":
				SetCameraOrientation(Studio.Presentation.Camera.CameraOrientation.Left);
				break;
			case "Right":
				SetCameraOrientation(Studio.Presentation.Camera.CameraOrientation.Right);
				break;
			case "Top":
				SetCameraOrientation(Studio.Presentation.Camera.CameraOrientation.Bottom);
				break;
			case "Bottom":
				SetCameraOrientation(Studio.Presentation.Camera.CameraOrientation.Top);
				break;
			case "Orthogonal":
				SetCameraOrientation(Studio.Presentation.Camera.CameraOrientation.Orthogonal);
				break;
		}

		OnPopUpMenuCanceled();
	}

	/// <summary>
	/// Raised by the orbit control when the rotation changes: a manual rotation leaves any fixed
	/// axis view and returns to Free or Orthogonal, depending on isPerspectiveDefault.
	/// </summary>
	void OnChangeCameraRotation()
	{
		if (isPerspectiveDefault)
		{
			SetCameraOrientation(Studio.Presentation.Camera.CameraOrientation.Free);
		}
		else
		{	
			SetCameraOrientation(Studio.Presentation.Camera.CameraOrientation.Orthogonal);
		}
	}

	void OnPopUpMenuCanceled()
	{
		if (m_dropdownListForCamera != null)
		{
			m_dropdownListForCamera.GetComponent<UIToggle>().value = false;
		}
	}

	/// <summary>
	/// Orthographic mode makes sure the rig references exist, makes every rig camera orthographic
	/// and sets the UI viewport's fullSize to a quarter of the zoom distance. For example,
	/// ZoomDistance 400 gives fullSize 100. Because this also runs on every zoom change, the
	/// orthographic size follows the zoom. Perspective mode only clears the flag on each camera.
	/// </summary>
	void updateViewportCamera()
	{
		if (isOrthogonalViewMode)
		{
			if (ViewportCameraRig == null)
			{
				getChildComponents();
			}
			var aryViewportCameras = ViewportCameraRig.Cameras;
			for (int i = 0; i < aryViewportCameras.Count; i++)
			{
				aryViewportCameras[i].orthographic = true;
			}

			ViewportCameraRig.UIViewport.fullSize = orbitControl.ZoomDistance / 4f;
		}
		else
		{
			var arys = ViewportCameraRig.Cameras;
			for (int i = 0; i < arys.Count; i++)
			{
				arys[i].orthographic = false;
			}
		}
	}

	/// <summary>
	/// Zoom steps are multiplicative: zoomIn shrinks the distance by 20% and zoomOut grows it by
	/// 20%, so 100 becomes 80 or 120. zoomIn followed by zoomOut gives 96, not 100.
	/// </summary>
	public void zoomIn()
	{
		orbitControl.ZoomDistance *= 0.8f;
	}

	public void zoomOut()
	{
		orbitControl.ZoomDistance *= 1.2f;
	}

	/// <summary>
	/// Runs each time ModelBoundsUpdatedSignal fires and fits the view a little per call. It pans
	/// the orbit target toward the bounds centre at up to 1000 units per second and zooms out by a
	/// factor of at most 1 + Time.deltaTime. It never zooms in.
	/// </summary>
	void ZoomToFitWithBounds(ModelBoundsUpdatedSignal signal)
	{
		var bounds = signal.Bounds;

		// Get cameras
		var uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();
		var raycastCamera = ViewportCameraRig.RaycastCamera;

		// Get UI space viewport rect
		var viewport = ViewportCameraRig.UIViewport;
		Vector3 CornerTL = uiCamera.WorldToScreenPoint(viewport.topLeft.position);
		Vector3 CornerBR = uiCamera.WorldToScreenPoint(viewport.bottomRight.position);
		Vector3 viewportCenter = new Vector3((CornerTL.x + CornerBR.x) / 2f, (CornerTL.y + CornerBR.y) / 2f, 0);
		Vector3 viewportSize = new Vector3(CornerBR.x - CornerTL.x, CornerTL.y - CornerBR.y, 0);

		// Recenter and repnahe model to fit
		Vector3 origTarget = orbitControl.TargetPos;
		Vector3 newTarget = bounds.center;
		Vector3 moveVector = newTarget - origTarget;

		// The step cap scales with frame time. At 60 fps deltaTime is about 0.0167, so the target
		// moves at most about 16.7 units per call and snaps to the centre once it is closer than
		// that.
		float maxMovementPerSecond = 1000f * Time.deltaTime;
		if (moveVector.magnitude < maxMovementPerSecond)
		{
			orbitControl.TargetPos = newTarget;
		}
		else
		{
			orbitControl.TargetPos = origTarget + moveVector.normalized * maxMovementPerSecond;
		}

		Vector3 screenPos;
		Vector3 boundsVertex;

		// The triple loop takes min or max independently on each axis, giving all eight corners of
		// the axis-aligned box.
		Vector3[] corners = new Vector3[2] { bounds.min, bounds.max };
		float deltaWidthInScreen = 0f;
		float deltaHeightInScreen = 0f;
		for (int i = 0; i < 2; i++)
		{
			for (int j = 0; j < 2; j++)
			{
				for (int k = 0; k < 2; k++)
				{
					boundsVertex.x = corners[i].x;
					boundsVertex.y = corners[j].y;
					boundsVertex.z = corners[k].z;

					// Screen space coordinate of the bounds vertex
					screenPos = raycastCamera.WorldToScreenPoint(boundsVertex);
					deltaWidthInScreen = Mathf.Max(deltaWidthInScreen, Mathf.Abs(screenPos.x - viewportCenter.x));
					deltaWidthInScreen = Mathf.Max(deltaWidthInScreen, Mathf.Abs(screenPos.x - viewportCenter.x));
					deltaHeightInScreen = Mathf.Max(deltaHeightInScreen, Mathf.Abs(screenPos.y - viewportCenter.y));
					deltaHeightInScreen = Mathf.Max(deltaHeightInScreen, Mathf.Abs(screenPos.y - viewportCenter.y));
				}
			}
		}

		// Each ratio compares the model's extent from the viewport centre with half the viewport.
		// A farthest corner 300 px from the centre of a 400 px wide viewport gives 2*300/400 =
		// 1.5, so the model overflows by 50%.
		float widthRatio = 2f * deltaWidthInScreen / viewportSize.x;
		float heightRatio = 2f * deltaHeightInScreen / viewportSize.y;
		float fullRatio = Mathf.Max(widthRatio, heightRatio);

		float maxScale = 1f * Time.deltaTime;


		// Smoothly move zoom closer to ratio
		if (fullRatio > 1f)
		{
			if (fullRatio > 1f + maxScale)
			{
				fullRatio = 1f + maxScale;
			}
			orbitControl.ZoomDistance *= fullRatio;
		}
	}

	/// <summary>
	/// Frames the whole active model by centring the orbit target on its bounds. It then repeatedly
	/// scales the zoom distance by the measured ratio until the projected bounds fill the viewport
	/// within 5%, or until ten passes have run.
	/// </summary>
	public void zoomToFit()
	{
		// Get cameras
		var uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();
		var raycastCamera = ViewportCameraRig.RaycastCamera;

		// Get UI space viewport rect
		var viewport = ViewportCameraRig.UIViewport;
		Vector3 CornerTL = uiCamera.WorldToScreenPoint(viewport.topLeft.position);
		Vector3 CornerBR = uiCamera.WorldToScreenPoint(viewport.bottomRight.position);
		Vector3 viewportCenter = new Vector3((CornerTL.x + CornerBR.x) / 2f, (CornerTL.y + CornerBR.y) / 2f, 0);
		Vector3 viewportSize = new Vector3(CornerBR.x - CornerTL.x, CornerTL.y - CornerBR.y, 0);

		// Get bounding box
		LDrawPart boundingPart = new LDrawPart();
		boundingPart.Model = Ins_StepEditor.Current.ActiveModel;

		Vector3 screenPos;
		Vector3[] vertices = boundingPart.GetBoundsVertices();

		Vector3 center = boundingPart.getCenter();
		orbitControl.TargetPos = center;

		// An empty model or missing bounds falls back to a fixed zoom distance of 400.
		if (vertices == null || boundingPart.AllSubBricks.Count == 0)
		{
			orbitControl.ZoomDistance = 400;
		}
		else
		{
			// Repeat zooming to fit LDrawPart in viewport 
			for (int n = 0; n < 10; n++)
			{
				float deltaWidthInScreen = 0f;
				float deltaHeightInScreen = 0f;
				foreach (var vertex in vertices)
				{
					// Screen space coordinate of the bounds vertex
					screenPos = raycastCamera.WorldToScreenPoint(vertex);
					deltaWidthInScreen = Mathf.Max(deltaWidthInScreen, Mathf.Abs(screenPos.x - viewportCenter.x));
					deltaWidthInScreen = Mathf.Max(deltaWidthInScreen, Mathf.Abs(screenPos.x - viewportCenter.x));
					deltaHeightInScreen = Mathf.Max(deltaHeightInScreen, Mathf.Abs(screenPos.y - viewportCenter.y));
					deltaHeightInScreen = Mathf.Max(deltaHeightInScreen, Mathf.Abs(screenPos.y - viewportCenter.y));
				}

				float widthRatio = 2f * deltaWidthInScreen / viewportSize.x;
				float heightRatio = 2f * deltaHeightInScreen / viewportSize.y;
				float fullRatio = Mathf.Max(widthRatio, heightRatio);

				// Zoom from full displayed size of the LDrawPart is only within
				// a small range (0.95f ~ 1.05f)
				if (fullRatio > 0.95f && fullRatio < 1.05f)
				{
					break;
				}

				// A ratio below 0.95 moves the camera closer and one above 1.05 moves it away.
				orbitControl.ZoomDistance *= fullRatio;
			}
		}

		boundingPart.Model = null;
	}

	public Color GetBackgroundColor()
	{
		return ViewportCameraRig.BackgroundCamera.backgroundColor;
	}

	public void reConfigureBackgroundColor()
	{
		// Reads the colour from user preferences; the overload below applies a given colour
		// instead.
		ViewportCameraRig.BackgroundCamera.backgroundColor = Preferences.Instance.Appearance.BackGroundColor.Value;
	}

	public void reConfigureBackgroundColor(Color color)
	{
		ViewportCameraRig.BackgroundCamera.backgroundColor = color;
	}

	/// <summary>
	/// Runs from Start and whenever the parent widget updates its anchors. It reapplies the
	/// background colour from preferences, anchors this widget to its parent and refreshes every
	/// child widget's anchors so the viewport follows resizes.
	/// </summary>
	public void reConfigure()
	{
		ViewportCameraRig.BackgroundCamera.backgroundColor = Preferences.Instance.Appearance.BackGroundColor.Value;


		// Resize viewport widget by influence from temporary viewport
		viewport_Widget.SetAnchor(transform.parent);
		viewport_Widget.updateAnchors = UIRect.AnchorUpdate.OnUpdateParentAnchors;

		var childViewportWidgets = GetComponentsInChildren<UIWidget>();
		foreach (var childViewportWidget in childViewportWidgets)
		{
			childViewportWidget.UpdateAnchors();
		}
	}

	void OnPopUpMenuItemSelected(SBMenuItem menuItem)
	{
		string strMenu = menuItem.OriginalText;

		switch(strMenu)
		{
			case "Pan to cursor":
				if (SelectionManager.Instance.PointingBrickInfo.PointingBrick != null)
				{
					orbitControl.TargetPos = SelectionManager.Instance.PointingBrickInfo.PointingBrick.Position;
				}
				else
				{
					orbitControl.TargetPos = SelectionManager.Instance.HeaderBrick.Position;
				}
				orbitControl.IsNeedToSetTransform = true;
				break;
			case "Reset camera origin":
				zoomToFit();
				break;
		}

	}

	/// <summary>
	/// Receives the clicked item with its chain of parent menus: index 0 is the clicked leaf and
	/// the last entry is the top-level menu, so Submodel &gt; View arrives as [View, Submodel]. The
	/// top-level text picks the command group and the leaf text picks the action within it. A null
	/// or empty list does nothing.
	/// </summary>
	void OnPopUpMenuItemWithHistorySelected(List<SBMenuItem> menuItemList)
	{
		if (menuItemList == null || menuItemList.Count == 0)
		{
			return;
		}

		SBMenuItem item        = menuItemList[0];
		string     strMenu     = item.OriginalText;
		string     strTopMenu = menuItemList[menuItemList.Count - 1].OriginalText;

		switch(strTopMenu)
		{
			case "Pan to cursor":
				if (Ins_MenuHandler.Current != null)
				{
					Ins_MenuHandler.Current.HandleSetAsOrigin(orbitControl, ViewportBrickControl.HittedPosForPopUpMenu);
				}
				break;
			case "Frame Selection":
				if (Ins_MenuHandler.Current != null)
				{
					Ins_MenuHandler.Current.HandleSetAsOrigin(orbitControl, SelectionManager.Instance.CenterOfSelectingList);
				}
				break;
			case "Reset camera origin":
				zoomToFit();
				break;
			case "Submodel":
				switch(strMenu)
				{
					case "View":
						if (Ins_StepEditor.Current != null)
						{
							// Needs at least one selected brick; the model of the first selected
							// brick becomes active.
							Ins_StepEditor.Current.ActiveModel = SelectionManager.Instance.SelectingList[0].Model;
						}
						break;
					case "Create":
						if (Ins_StepEditor_Viewport_UI.Current != null)
						{
							Ins_StepEditor_Viewport_UI.Current.HandleCreateASubModel();
						}
						break;
					case "Release":
						if (Ins_StepEditor_Viewport_UI.Current != null)
						{
							Ins_StepEditor_Viewport_UI.Current.HandlePartsOutASubModel();
						}
						break;
					case "Unlink":
						BelleMexWrapper.Instance.unlinkSubModel(SelectionManager.Instance.SelectingList[0]);
						break;
					case "Link":
						if (Ins_StepEditor_Viewport_UI.Current != null)
						{
							Ins_StepEditor_Viewport_UI.Current.HandleLinkSubmodels();
						}
						break;
				}
				break;
			case "Orientation":
				switch (strMenu)
				{
					// Each rotation entry maps to an arrow key and lets the shortcut manager
					// resolve the rotation axis relative to the current raycast camera's
					// transform.
					case "Rotate CW":
						BelleMexWrapper.Instance.RotateModelOrientation(
							KeyboardShortCutManager.getRelativeAxisForRotation(
								KeyCode.LeftArrow,
								ViewportCameraRig.RaycastCamera.transform), 
								true
						);
						break;
					case "Rotate CCW":
						BelleMexWrapper.Instance.RotateModelOrientation(
							KeyboardShortCutManager.getRelativeAxisForRotation(
								KeyCode.RightArrow,
								ViewportCameraRig.RaycastCamera.transform), 
								true
						);
						break;
					case "Flip 90'":
						BelleMexWrapper.Instance.RotateModelOrientation(
							KeyboardShortCutManager.getRelativeAxisForRotation(
								KeyCode.UpArrow,
								ViewportCameraRig.RaycastCamera.transform), 
								true
						);
						break;
					case "Flip -90'":
						BelleMexWrapper.Instance.RotateModelOrientation(
							KeyboardShortCutManager.getRelativeAxisForRotation(
								KeyCode.DownArrow,
								ViewportCameraRig.RaycastCamera.transform), 
								true
						);
						break;
				}
				break;
				
				case "Move To":
					switch (strMenu)
					{
					case "New Step Before":
						Ins_StepEditor_Viewport_UI.MoveSelectingBrickToPrevStep(true);
						break;
					case "New Step After":
						Ins_StepEditor_Viewport_UI.MoveSelectingBrickToNextStep(true);
						break;
					case "Step Before":
						Ins_StepEditor_Viewport_UI.MoveSelectingBrickToPrevStep(false);
						break;
					case "Step After":
						Ins_StepEditor_Viewport_UI.MoveSelectingBrickToNextStep(false);
						break;
					case "First Step":
						if (Ins_StepEditor.Current != null)
						{
							Ins_StepEditor_Viewport_UI.MoveSelectedBricksToStep(Ins_StepEditor.Current.ActiveModel.Steps[0]);
						}
						break;
					case "Last Step":
						if (Ins_StepEditor.Current != null)
						{
							Ins_StepEditor_Viewport_UI.MoveSelectedBricksToStep(Ins_StepEditor.Current.ActiveModel.Steps[Ins_StepEditor.Current.ActiveModel.Steps.Count - 1]);
						}
						break;
					// Any other Move To item is parsed from its text. The second space-separated
					// word is read as a 1-based step number, so a text such as "Step 3" targets
					// Steps[2] of the loaded file's active model. int.Parse throws on non-numeric
					// text.
					default:
						if (menuItemList.Count > 1)
						{
							int step = int.Parse(item.OriginalText.Split(new char[] { ' ', }, System.StringSplitOptions.None)[1]) - 1;
							LDrawStep destStep = Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel.Steps[step]; 
							if (Ins_StepEditor.Current != null)
							{
								Ins_StepEditor_Viewport_UI.MoveSelectedBricksToStep(destStep);
							}
						}
						break;

				}
				break;
		}
	}

	/// <summary>
	/// On FileLoadingSignal, saves the orbit state for the model that is active before it is
	/// replaced, creating the dictionary entry the first time.
	/// </summary>
	void OnHandlePrepareOpenLDrawFile()
	{
		LDrawModel model = null;
		if (Ins_StepEditor.Current != null)
		{
			model = Ins_StepEditor.Current.ActiveModel;
		}

		if (model != null)
		{
			CameraControlInfo camInfo;
			if (!modelToCameraControlInfoDic.TryGetValue(model, out camInfo))
			{
				camInfo = new CameraControlInfo();
				modelToCameraControlInfoDic.Add(model, camInfo);
			}
			orbitControl.exportTo(camInfo);
		}
	}

	/// <summary>
	/// Runs on every active-model change. Saved camera state for the model is restored; an unseen
	/// model gets a reset and a scheduled zoom-to-fit. The return button is shown only while the
	/// active model is not the file's first submodel.
	/// </summary>
	void OnHandleCompleteOpenModel()
	{
		LDrawModel newModel = Ins_StepEditor.Current.ActiveModel;
		CameraControlInfo camInfo;
		if (!modelToCameraControlInfoDic.TryGetValue(newModel, out camInfo))
		{
			isNeedZoomToFit = true;
			orbitControl.reset(false);
		}
		else
		{
			orbitControl.apply(camInfo, false, false);
		}

		m_Button_ReturnToMainModel.gameObject.SetActive(newModel != Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[0]);
	}

	void OnHandleCloseAll()
	{
		orbitControl.reset(false);
	}

	void OnFileChanged()
	{
		orbitControl.reset(false);
	}

	void getChildComponents()
	{
		// Caches the orbit control from the serialized rig and this object's UI widget; this must
		// run before any method that touches orbitControl.
		orbitControl = ViewportCameraRig.OrbitControl;

		viewport_Widget = GetComponent<UIWidget>();
	}

	void Start()
	{
		getChildComponents();

		// Add event listener for dynamically resizing viewport FOV
		var parentWidget = transform.parent.GetComponent<UIWidget>();
		parentWidget.onUpdateParentAnchors += reConfigure;

		// Set event listener for popup menu selection
		var popupList = GetComponent<SBPopupListRoot>();
		popupList.onSelectMenuItemWithHistory += OnPopUpMenuItemWithHistorySelected;

		orbitControl.onChangeRotation += OnChangeCameraRotation;

		orbitControl.onChangeZoom += () =>
		{
			updateViewportCamera();
		};

		m_dropdownListForCamera.onItemSelect = OnCameraOrientationSelected;

		EventDelegate.Add(m_Button_ReturnToMainModel.onClick, ()=>
		{
		  	if (Ins_StepEditor_SubModelSelectionDropDown.Current != null)
			{
				Ins_StepEditor_SubModelSelectionDropDown.Current.ReturnToParent();
			}
		});
		
		EventDelegate.Add(m_HighlightNewBricks.onClick, HandleHighlightNewBricks);

		// The button's pressed state is the inverse of ghost mode, so pressed means ghost mode is
		// off.
		if (InstructionModeUIManager.Current != null && !InstructionModeUIManager.Current.UseGhostModeInBuildingSteps)
		{
			m_HighlightNewBricks.IsChecked = true;
			m_HighlightNewBricks.SetState(SBButtonColor.State.Pressed, false);
		}

		Script.Services.LoadedFileService.Instance.FileChanged += OnFileChanged;

		_signalBus = ProjectContext.Instance.Container.Resolve<SignalBus>();
		_signalBus.Subscribe<AllFilesClosedSignal>(OnHandleCloseAll);
		_signalBus.Subscribe<FileLoadingSignal>(OnHandlePrepareOpenLDrawFile);
		_signalBus.Subscribe<ModelBoundsUpdatedSignal>(ZoomToFitWithBounds);

		EventDelegate.Add(Ins_StepEditor.onActiveModelChanged, OnHandleCompleteOpenModel);

		reConfigure();

		Current = this;
	}

	/// <summary>
	/// Toggles ghost mode, asks the step editor to refresh the current step and syncs the button to
	/// the new value: pressed when ghost mode is off, normal when it is on.
	/// </summary>
	void HandleHighlightNewBricks()
	{
		InstructionModeUIManager.Current.UseGhostModeInBuildingSteps = !InstructionModeUIManager.Current.UseGhostModeInBuildingSteps;
		Ins_StepEditor.Current.NotifyCurrentStepModified();

		if (!InstructionModeUIManager.Current.UseGhostModeInBuildingSteps)
		{
			m_HighlightNewBricks.IsChecked = true;
			m_HighlightNewBricks.SetState(SBButtonColor.State.Pressed, false);
		}
		else
		{
			m_HighlightNewBricks.IsChecked = false;
			m_HighlightNewBricks.SetState(SBButtonColor.State.Normal, false);
		}
	}

	/// <summary>
	/// Deferred fit: waits until a file is loaded and the active model reports fully loaded, then
	/// clears the flag first so the fit runs only once.
	/// </summary>
	void Update()
	{
		if (Script.Services.LoadedFileService.Instance.LoadedFile == null)
		{
			return;
		}

		if (isNeedZoomToFit && Ins_StepEditor.Current != null && Ins_StepEditor.Current.ActiveModel.IsFullyLoaded)
		{
			isNeedZoomToFit = false;
			zoomToFit();
		}
	}

	/// <summary>
	/// Detaches the handlers Start added; TryUnsubscribe does not throw if a signal subscription is
	/// already gone.
	/// </summary>
	void OnDestroy()
	{
		EventDelegate.Remove(m_HighlightNewBricks.onClick, HandleHighlightNewBricks);

		var parentWidget = transform.parent.GetComponent<UIWidget>();
		parentWidget.onUpdateParentAnchors -= reConfigure;

		if (BelleMex.Instance != null)
		{
			Script.Services.LoadedFileService.Instance.FileChanged -= OnFileChanged;
		}

		_signalBus.TryUnsubscribe<FileLoadingSignal>(OnHandlePrepareOpenLDrawFile);
		_signalBus.TryUnsubscribe<AllFilesClosedSignal>(OnHandleCloseAll);
		_signalBus.TryUnsubscribe<ModelBoundsUpdatedSignal>(ZoomToFitWithBounds);

		EventDelegate.Remove(Ins_StepEditor.onActiveModelChanged, OnHandleCompleteOpenModel);
	}
}
