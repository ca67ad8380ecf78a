/*
 * Sets up the hinge tutorial scene by adding eleven preset parts through
 * BelleMex.Instance.addBrick. It re-enables viewport, keyboard, search box and colour indicator
 * input, puts a blink sprite on the ToolBar_Hinge widget and calls the Tutorial_EventGuard
 * blockers. After that it waits for a cleared selection or a confirmed rotation, and each of these
 * events reruns checkMission. Once the check passes, m_isCompleted is set and RestoreConfig
 * removes the handlers. The constructor calls ConfigureInitialState straight away, so the
 * viewports and UI singletons must already exist when the object is built.
 */
using UnityEngine;
using System.Collections.Generic;
using Script.UI_Script.RotationTool;
using Script.UI_Script.Viewport;

public class Tutorial_Hinge
{
	public delegate bool BoolDelegate();
	
	/// <summary>
	/// Handles to the parts this class adds; checkMission reads their current transforms whenever a
	/// selection or rotation event fires.
	/// </summary>
	LDrawPart m_1x2Brick_1;
	LDrawPart m_1x2Brick_2;
	LDrawPart m_2x3Plate;
	LDrawPart m_inverted2x2Brick;
	LDrawPart m_1x3Slope_1;
	LDrawPart m_1x3Slope_2;
	
	LDrawPart m_3x2Slope;
	LDrawPart m_lever_Base_1;
	LDrawPart m_lever_Base_2;
	LDrawPart m_lever_Stick_1;
	LDrawPart m_lever_Stick_2;
	
	/// <summary>
	/// Created over the hinge toolbar in ConfigureInitialState and destroyed in RestoreConfig.
	/// </summary>
	Tutorial_BlinkSprite m_blinkSprite;
	
	
	/// <summary>
	/// Only set to true, and never reset, so completion is sticky for the lifetime of this object.
	/// </summary>
	bool m_isCompleted = false;
	public BoolDelegate onComplete;
        
    private readonly ViewportsManager _viewportsManager;

    public Tutorial_Hinge(ViewportsManager viewportsManager)
    {
        _viewportsManager = viewportsManager;
        ConfigureInitialState();
    }
	
	/// <summary>
	/// Returns the cached flag and does not run the geometry check, so it stays false until one of
	/// the subscribed events has seen a passing layout.
	/// </summary>
	public bool CheckMissionIsCompleted()
	{
		return m_isCompleted;
	}
	
	public void ConfigureInitialState()
	{
		foreach (var viewport in _viewportsManager.ViewportList)
		{
			viewport.ViewportBrickControl.IgnoreEvent = false;
		}
		KeyboardShortCutManager.current.IgnoreEvent = false;
		SearchBox.Current.transform.Find("text").GetComponent<BoxCollider>().enabled = true;
		SearchBox.Current.transform.Find("Delete").GetComponent<BoxCollider>().enabled = true;
		CP_ColorIndicator.Current.GetComponent<BoxCollider>().enabled = true;
		// RestoreConfig removes exactly these three subscriptions, so any handler added here needs
		// a matching removal there or it keeps firing after completion.
		EventDelegate.Add(SelectionManager.Instance.onCleared, new EventDelegate.Callback(OnHandleSelectionStateChanged));
		RotationTool.Confirmed += OnHandleSelectionStateChanged;
        RotationTool.Instantiated += HandleRotationToolInstantiated;
		
		// FindObjectOfType returns null when no ToolBar_Hinge exists, and the next line would then
		// throw.
		ToolBar_Hinge toolBar = GameObject.FindObjectOfType<ToolBar_Hinge>();
		toolBar.GetComponent<BoxCollider>().enabled = true;
		m_blinkSprite = Tutorial_BlinkSprite.Instantiate(toolBar.GetComponent<UIWidget>());

		
		// Each block below creates a part, keeps it in both its field and part, sets its colour
		// and TRS placement, then adds it to the scene. The y values form layers: the plate at -8,
		// the first layer at -32, the second at -56, the lever bases at -64 and the sticks at -66.
		LDrawPart part = null;
		
		m_1x2Brick_1 = part = new LDrawPart("3004.dat");
		part.ColorCode = ColorType.White;
		part.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -32, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);
		
		m_2x3Plate = part = new LDrawPart("3021.dat");
		part.ColorCode = ColorType.White;
		part.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -8, 0), Quaternion.identity, Vector3.one);
		BelleMex.Instance.addBrick(part);
			
		m_inverted2x2Brick = part = new LDrawPart("3660.dat");
		part.ColorCode = ColorType.White;
		part.TransformMatrix = Matrix4x4.TRS(new Vector3(-70, -32, 0), Quaternion.Euler(0, -90, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);
		
		m_1x3Slope_1 = part = new LDrawPart("4286.dat");
		part.ColorCode = ColorType.White;
		part.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, -10), Quaternion.Euler(0, 90, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);
		
		// Mirrors the first slope across z, at +10 instead of -10.
		m_1x3Slope_2 = part = new LDrawPart("4286.dat");
		part.ColorCode = ColorType.White;
		part.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, 10), Quaternion.Euler(0, 90, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);
		
		m_1x2Brick_2 = part = new LDrawPart("3004.dat");
		part.ColorCode = ColorType.White;
		part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -56, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);
		
		m_3x2Slope = part = new LDrawPart("3298.dat");
		part.ColorCode = ColorType.Red;
		part.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -56, 0), Quaternion.Euler(0, -90, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);
		
		// Lever bases and sticks pair up by z (-10 and +10), and each stick sits 2 units beyond
		// its base in y.
		m_lever_Base_1 = part = new LDrawPart("4592.dat");
		part.ColorCode = ColorType.Black;
		part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, -10), Quaternion.Euler(0, 0, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);
		
		m_lever_Base_2 = part = new LDrawPart("4592.dat");
		part.ColorCode = ColorType.Black;
		part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, 10), Quaternion.Euler(0, 0, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);
		
		m_lever_Stick_1 = part = new LDrawPart("4593.dat");
		part.ColorCode = ColorType.Black;
		part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -66, -10), Quaternion.Euler(0, 0, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);
		
		m_lever_Stick_2 = part = new LDrawPart("4593.dat");
		part.ColorCode = ColorType.Black;
		part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -66, 10), Quaternion.Euler(0, 0, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);
		
		
		Tutorial_EventGuard.BlockToolBarWOHinge();
		Tutorial_EventGuard.BlockTabBar();
		Tutorial_EventGuard.BlockStatusBar();
		Tutorial_EventGuard.BlockRightPanel();
		Tutorial_EventGuard.BlockBottomPanel();
		Tutorial_EventGuard.BlockMenubarForWindow();
	}
	
	/// <summary>
	/// Static so it can be called with any set of parts. It first requires
	/// Tutorial_ChangeColors_Shell.checkMission to pass for the same eleven parts, then adds the
	/// lever test below.
	/// </summary>
	public static bool checkMission (LDrawPart m_1x2Brick_1, LDrawPart m_1x2Brick_2, LDrawPart m_2x3Plate, LDrawPart m_inverted2x2Brick,
					LDrawPart m_1x3Slope_1, LDrawPart m_1x3Slope_2, LDrawPart m_3x2Slope, LDrawPart m_lever_Base_1, LDrawPart m_lever_Base_2,
					LDrawPart m_lever_Stick_1, LDrawPart m_lever_Stick_2)
	{
		if(!Tutorial_ChangeColors_Shell.checkMission(m_1x2Brick_1, m_1x2Brick_2, m_2x3Plate, m_inverted2x2Brick,
					m_1x3Slope_1, m_1x3Slope_2, m_3x2Slope, m_lever_Base_1, m_lever_Base_2, m_lever_Stick_1, m_lever_Stick_2))
			return false;
		
		// The two nested ifs act as a logical AND. If stick 1's up axis is turned perpendicular to
		// the plate's (dot 0), the outer if fails and the method returns true even when stick 2 is
		// still upright.
		if(Vertex.FastApproximately( Vector3.Dot( m_lever_Stick_1.TransformMatrix.MultiplyVector(Vector3.up), m_2x3Plate.TransformMatrix.MultiplyVector(Vector3.up) ) , 1f) )
		if(Vertex.FastApproximately( Vector3.Dot( m_lever_Stick_2.TransformMatrix.MultiplyVector(Vector3.up), m_2x3Plate.TransformMatrix.MultiplyVector(Vector3.up) ) , 1f) )
			return false; //양쪽 lever 모두 plate 방향으로 똑바로 서 있으면 안됨!
		
		return true;
	}
	
	/// <summary>
	/// Mid-drag states are ignored so that a brick passing through a valid pose does not count.
	/// </summary>
	void OnHandleSelectionStateChanged()
	{
		if(SelectionManager.Instance.IsOnDraggingBrick)
			return;
		
		if(!checkMission(m_1x2Brick_1, m_1x2Brick_2, m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2, m_3x2Slope,
						m_lever_Base_1, m_lever_Base_2, m_lever_Stick_1, m_lever_Stick_2))
			return;
		
		// RestoreConfig runs right after the flag is set, so this handler does not run again.
		m_isCompleted = true;
		
		RestoreConfig();
	}
    
    /// <summary>
    /// Only subscribed while the tutorial is active. It enlarges and blinks the arrows of every
    /// rotation tool created in that time.
    /// </summary>
    private void HandleRotationToolInstantiated(Script.UI_Script.RotationTool.RotationTool obj)
    {
        obj.ArrowScaleFactor = 2f;
        obj.BlinkArrows();
    }
	
	/// <summary>
	/// Resets the tool mode to Select, removes the blink sprite if one exists, and detaches the
	/// three handlers added in ConfigureInitialState.
	/// </summary>
	public void RestoreConfig()
	{
        Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
        if(m_blinkSprite!=null)
		{
			GameObject.Destroy(m_blinkSprite.gameObject);
		}

        EventDelegate.Remove(SelectionManager.Instance.onCleared, new EventDelegate.Callback(OnHandleSelectionStateChanged));
		RotationTool.Confirmed -= OnHandleSelectionStateChanged;
		RotationTool.Instantiated -= HandleRotationToolInstantiated;
	}
}
