/*
 * Sets up one tutorial step. It re-enables viewport, keyboard and search-box input, places eleven
 * fixed parts in the scene and blocks the surrounding UI areas through Tutorial_EventGuard.
 * Completion is driven by selection changes: OnHandleDraggingStateChanged listens on
 * SelectionManager.onChanged, and once checkMission passes it sets m_isCompleted and detaches
 * itself through RestoreConfig. Callers read the result through CheckMissionIsCompleted.
 */
using System.Collections.Generic;
using UnityEngine;

public class Tutorial_SelectFeelers
{
	public delegate bool BoolDelegate ();

	/// <summary>
	/// These part references are kept so checkMission can test the same parts later.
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

	bool m_isCompleted = false;

	public BoolDelegate onComplete;

	private readonly ViewportsManager _viewportsManager;

	/// <summary>
	/// Construction has side effects, because ConfigureInitialState adds the parts and registers
	/// the selection handler right away.
	/// </summary>
	public Tutorial_SelectFeelers(ViewportsManager viewportsManager)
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
		// Until RestoreConfig removes it, every selection change re-runs the mission check.
		EventDelegate.Add (SelectionManager.Instance.onChanged, OnHandleDraggingStateChanged);

		{
			LDrawPart p = null;
			SearchBox.Current.Search ("antenna small");
			// Each block builds a part from its .dat name, sets ColorCode, places it with
			// Matrix4x4.TRS (translation, rotation, unit scale) and hands it to
			// BelleMex.Instance.addBrick. Here Euler(0, 90, 0) turns the part a quarter turn about
			// Y at (-50, -32, 0).
			m_1x2Brick_1 = p = new LDrawPart ("3004.dat");
			p.ColorCode = 15;
			p.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -32, 0),Quaternion.Euler(0, 90, 0), Vector3.one);
			BelleMex.Instance.addBrick (p);
		}
		{
			LDrawPart p = null;
			m_2x3Plate = p = new LDrawPart ("3021.dat");
			p.ColorCode = 15;
			p.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -8, 0),Quaternion.identity, Vector3.one);
			BelleMex.Instance.addBrick (p);
		}
		{
			LDrawPart p = null;
			m_inverted2x2Brick = p = new LDrawPart ("3660.dat");
			p.ColorCode = 15;
			p.TransformMatrix = Matrix4x4.TRS(new Vector3(-70, -32, 0),Quaternion.Euler(0, -90, 0), Vector3.one);
			BelleMex.Instance.addBrick (p);
		}
		{
			LDrawPart p = null;
			m_1x3Slope_1 = p = new LDrawPart ("4286.dat");
			p.ColorCode = 15;
			p.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, -10),Quaternion.Euler(0, 90, 0), Vector3.one);
			BelleMex.Instance.addBrick (p);

			// The second slope matches the first except for Z = +10 instead of -10, so the pair
			// mirrors across Z = 0. The lever bases and sticks below follow the same ±10 pattern.
			m_1x3Slope_2 = p = new LDrawPart ("4286.dat");
			p.ColorCode = 15;
			p.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, 10),Quaternion.Euler(0, 90, 0), Vector3.one);
			BelleMex.Instance.addBrick (p);
		}
		{
			LDrawPart p = null;
			m_1x2Brick_2 = p = new LDrawPart ("3004.dat");
			p.ColorCode = 15;
			p.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -56, 0),Quaternion.Euler(0, 90, 0), Vector3.one);
			BelleMex.Instance.addBrick (p);
		}
		{
			LDrawPart p = null;
			m_3x2Slope = p = new LDrawPart ("3298.dat");
			p.ColorCode = 15;
			p.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -56, 0),Quaternion.Euler(0, -90, 0), Vector3.one);
			BelleMex.Instance.addBrick (p);
		}
		{
			LDrawPart p = null;
			m_lever_Base_1 = p = new LDrawPart ("4592.dat");
			p.ColorCode = 15;
			p.TransformMatrix = Matrix4x4.TRS (new Vector3 (-90, -64, -10), Quaternion.Euler (0, 0, 0), Vector3.one);
			BelleMex.Instance.addBrick (p);

			m_lever_Base_2 = p = new LDrawPart ("4592.dat");
			p.ColorCode = 15;
			p.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, 10),Quaternion.Euler(0, 0, 0), Vector3.one);
			BelleMex.Instance.addBrick (p);
		}
		{
			LDrawPart p = null;
			m_lever_Stick_1 = p = new LDrawPart ("4593.dat");
			p.ColorCode = 15;
			p.TransformMatrix = Matrix4x4.TRS (new Vector3 (-90, -66, -10), Quaternion.Euler (0, 0, 0), Vector3.one);
			BelleMex.Instance.addBrick (p);

			m_lever_Stick_2 = p = new LDrawPart ("4593.dat");
			p.ColorCode = 15;
			p.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -66, 10),Quaternion.Euler(0, 0, 0), Vector3.one);
			BelleMex.Instance.addBrick (p);
		}

		// RestoreConfig in this class does not undo these six blocks.
		Tutorial_EventGuard.BlockToolBar ();
		Tutorial_EventGuard.BlockTabBar ();
		Tutorial_EventGuard.BlockRightPanel ();
		Tutorial_EventGuard.BlockStatusBar ();
		Tutorial_EventGuard.BlockBottomPanel ();
		Tutorial_EventGuard.BlockMenubarForWindow ();
	}

	/// <summary>
	/// Passes only if Tutorial_PlaceFeelers.checkMission accepts the same eleven parts and the
	/// selection holds exactly four items that include both lever bases and both sticks. With five
	/// parts selected, for example, the count test fails even if all four levers are among them.
	/// </summary>
	public static bool checkMission(LDrawPart m_1x2Brick_1, LDrawPart m_1x2Brick_2, LDrawPart m_2x3Plate, LDrawPart m_inverted2x2Brick,LDrawPart m_1x3Slope_1, LDrawPart m_1x3Slope_2,
		LDrawPart m_3x2Slope, LDrawPart m_lever_Base_1, LDrawPart m_lever_Base_2, LDrawPart m_lever_Stick_1, LDrawPart m_lever_Stick_2
	)
	{
		if(!Tutorial_PlaceFeelers.checkMission(m_1x2Brick_1, m_1x2Brick_2, m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2, m_3x2Slope, m_lever_Base_1, m_lever_Base_2, m_lever_Stick_1, m_lever_Stick_2))
			return false;

		if(SelectionManager.Instance.SelectingCount != 4)
			return false;
		if(!SelectionManager.Instance.isAlreadySelecting(m_lever_Base_1))
			return false;
		if(!SelectionManager.Instance.isAlreadySelecting(m_lever_Base_2))
			return false;
		if(!SelectionManager.Instance.isAlreadySelecting(m_lever_Stick_1))
			return false;
		if(!SelectionManager.Instance.isAlreadySelecting(m_lever_Stick_2))
			return false;

		return true;
	}

	void OnHandleDraggingStateChanged ()
	{
		// While a drag is in progress the check is skipped, so a drag that only passes through a
		// valid arrangement does not count.
		if (SelectionManager.Instance.IsOnDraggingBrick)
			return;

		if(!checkMission(m_1x2Brick_1, m_1x2Brick_2, m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2, m_3x2Slope, m_lever_Base_1, m_lever_Base_2, m_lever_Stick_1, m_lever_Stick_2))
			return;

		// RestoreConfig unhooks this handler, so only the first success runs past this point.
		m_isCompleted = true;
		RestoreConfig ();
	}

	public void RestoreConfig()
	{
		EventDelegate.Remove (SelectionManager.Instance.onChanged, OnHandleDraggingStateChanged);
	}
}
