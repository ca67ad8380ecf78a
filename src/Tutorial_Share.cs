/*
 * Rebuilds the same eleven-part model with its own colour codes, re-enables viewport, keyboard and
 * search-box input, and blocks UI areas through Tutorial_EventGuard. A Tutorial_BlinkSprite is
 * attached to the ToolBar_UploadToMyStudio widget, and the step completes when
 * Toolbar_LogIntoPriviNex raises OnShow. Completion does not clean up by itself, so RestoreConfig
 * has to be called to destroy the blink sprite and unsubscribe the handler.
 */
using UnityEngine;

public class Tutorial_Share
{
	public delegate bool BoolDelegate ();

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

	Tutorial_BlinkSprite m_blinkSprite;

	bool m_isCompleted = false;

	public BoolDelegate onComplete;

	private readonly ViewportsManager _viewportsManager;

	/// <summary>
	/// Constructing the step calls ConfigureInitialState, so the parts, the subscription and the
	/// blink sprite exist as soon as the object does.
	/// </summary>
	public Tutorial_Share(ViewportsManager viewportsManager)
	{
		_viewportsManager = viewportsManager;

		ConfigureInitialState ();
	}

	public bool CheckMissionIsCompleted ()
	{
		return m_isCompleted;
	}

	public void ConfigureInitialState ()
	{
		foreach (var vp in _viewportsManager.ViewportList)
		{
            vp.ViewportBrickControl.IgnoreEvent = false;
        }
		KeyboardShortCutManager.current.IgnoreEvent = false;
		SearchBox.Current.transform.Find ("text").GetComponent<BoxCollider> ().enabled = true;
		SearchBox.Current.transform.Find ("Delete").GetComponent<BoxCollider> ().enabled = true;


		// This subscription lasts until RestoreConfig removes it, and each OnShow in that window
		// sets the completion flag.
		Toolbar_LogIntoPriviNex.Current.OnShow += OnHandleLoginToPrivinexShow;
		// The sprite is kept in a field so RestoreConfig can destroy its GameObject.
		m_blinkSprite = Tutorial_BlinkSprite.Instantiate (ToolBar_UploadToMyStudio.Current.GetComponent<UIWidget> ());


		LDrawPart p = null;
		m_1x2Brick_1 = p = new LDrawPart ("3004.dat");
		p.ColorCode = 15;
		p.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -32, 0),Quaternion.Euler(0,90, 0), Vector3.one);
		BelleMex.Instance.addBrick (p);

		m_2x3Plate = p = new LDrawPart ("3021.dat");
		p.ColorCode = 15;
		p.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -8, 0),Quaternion.identity, Vector3.one);
		BelleMex.Instance.addBrick (p);

		m_inverted2x2Brick = p = new LDrawPart ("3660.dat");
		p.ColorCode = 15;
		p.TransformMatrix = Matrix4x4.TRS(new Vector3(-70, -32, 0),Quaternion.Euler(0, -90, 0), Vector3.one);
		BelleMex.Instance.addBrick (p);

		m_1x3Slope_1 = p = new LDrawPart ("4286.dat");
		p.ColorCode = 15;
		p.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, -10),Quaternion.Euler(0, 90, 0), Vector3.one);
		BelleMex.Instance.addBrick (p);

		m_1x3Slope_2 = p = new LDrawPart ("4286.dat");
		p.ColorCode = 15;
		p.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, 10),Quaternion.Euler(0, 90, 0), Vector3.one);
		BelleMex.Instance.addBrick (p);

		m_1x2Brick_2 = p = new LDrawPart ("3004.dat");
		p.ColorCode = 15;
		p.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -56, 0),Quaternion.Euler(0, 90, 0), Vector3.one);
		BelleMex.Instance.addBrick (p);

		m_3x2Slope = p = new LDrawPart ("3298.dat");
		p.ColorCode = 4;
		p.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -56, 0),Quaternion.Euler(0, -90, 0), Vector3.one);
		BelleMex.Instance.addBrick (p);

		m_lever_Base_1 = p = new LDrawPart ("4592.dat");
		p.ColorCode = 0;
		p.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, -10),Quaternion.Euler(0, 0, 0), Vector3.one);
		BelleMex.Instance.addBrick (p);

		m_lever_Base_2 = p = new LDrawPart ("4592.dat");
		p.ColorCode = 0;
		p.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, 10),Quaternion.Euler(0, 0, 0), Vector3.one);
		BelleMex.Instance.addBrick (p);

		m_lever_Stick_1 = p = new LDrawPart ("4593.dat");
		p.ColorCode = 0;
		p.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, -10),Quaternion.Euler(0, 0, 0), Vector3.one);
		BelleMex.Instance.addBrick (p);

		m_lever_Stick_2 = p = new LDrawPart ("4593.dat");
		p.ColorCode = 0;
		// Only this stick is tilted, by -20 degrees about X, while its pair keeps Euler(0, 0, 0).
		p.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, 10),Quaternion.Euler(-20, 0, 0), Vector3.one);
		BelleMex.Instance.addBrick (p);

		// Here BlockToolBarWOLogIntoPriviNex is used where the selection step calls BlockToolBar.
		Tutorial_EventGuard.BlockToolBarWOLogIntoPriviNex ();
		Tutorial_EventGuard.BlockTabBar ();
		Tutorial_EventGuard.BlockStatusBar ();
		Tutorial_EventGuard.BlockRightPanel ();
		Tutorial_EventGuard.BlockBottomPanel ();
		Tutorial_EventGuard.BlockMenubarForWindow ();
	}
		
		
	/// <summary>
	/// Only the flag is set here; the handler stays subscribed and the blink sprite stays up.
	/// </summary>
	void OnHandleLoginToPrivinexShow ()
	{
		m_isCompleted = true;
	}

	public void RestoreConfig()
	{
		// When no blink sprite exists the destroy is skipped, so the unsubscribe below still runs.
		if (m_blinkSprite != null) {
			GameObject.Destroy (m_blinkSprite.gameObject);
		}

		Toolbar_LogIntoPriviNex.Current.OnShow -= OnHandleLoginToPrivinexShow;
	}
}
