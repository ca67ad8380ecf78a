/*
 * Sets up the first placement tutorial by adding a white 1x2 brick and a 2x3 plate, re-enabling
 * viewport and keyboard input, and subscribing to SelectionManager's post-dragging-state event.
 * Each change of dragging state runs checkMission. Once the check passes, isCompleted is set and
 * the handler is removed, and callers read the result through CheckMissionIsCompleted.
 */
using UnityEngine;
using Script.UI_Script.Viewport;

public class Tutorial_Place2x3Brick
{
	public delegate bool BoolDelegate();
	
	bool isCompleted = false;
	LDrawPart m_brick1x2;
	LDrawPart m_plate2x3;
	public BoolDelegate onComplete;

    private readonly ViewportsManager _viewportsManager;

    public Tutorial_Place2x3Brick(ViewportsManager viewportsManager)
    {
        _viewportsManager = viewportsManager;
	    ConfigureInitialState();
    }

	public bool CheckMissionIsCompleted()
	{
		return isCompleted;
	}

	public void ConfigureInitialState()
	{
		LDrawPart m_part = null;
		m_brick1x2 = m_part = new LDrawPart("3004.dat");
		m_part.ColorCode = ColorType.White;
		m_part.TransformMatrix = Matrix4x4.TRS(new Vector3(10, -24, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
		BelleMex.Instance.addBrick(m_part);


		m_plate2x3 = m_part = new LDrawPart("3021.dat");
		m_part.ColorCode = ColorType.White;
		m_part.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -8, 0), Quaternion.identity, Vector3.one);
		BelleMex.Instance.addBrick(m_part);

        foreach (var viewport in _viewportsManager.ViewportList)
        {
            viewport.ViewportBrickControl.IgnoreEvent = false;
        }
		KeyboardShortCutManager.current.IgnoreEvent = false;

		SelectionManager.Instance.onPostChangeDraggingState += OnHandleDraggingStateChanged;
	}

	/// <summary>
	/// Requires that no drag is in progress and that the brick sits exactly 24 below the plate in y
	/// with equal x and z. The brick's up axis must match both world up and the plate's up, and its
	/// forward must point along the plate's right. With the plate at (-50,-8,0), the brick must
	/// reach (-50,-32,0). Its starting Euler(0,90,0) already turns forward onto +x, so only its
	/// position has to change.
	/// </summary>
	public static bool checkMission(LDrawPart m_1x2Brick, LDrawPart m_2x3Plate)
	{
		if(SelectionManager.Instance.IsOnDraggingBrick)//blockError
			return false;

		bool isComplete = true;
		if(!Vertex.isEqual(m_2x3Plate.Position+new Vector3(0, -24, 0), m_1x2Brick.Position))
		{
			isComplete = false;
		}
		
		// Every failed step returns at once, so later checks assume the earlier ones held.
		if(!isComplete)
			return false;
		
		if(!Vertex.FastApproximately( Vector3.Dot( m_1x2Brick.TransformMatrix.MultiplyVector(Vector3.up),
							Vector3.up) , 1f) )
		{
			isComplete = false;
		}
		
		if(!isComplete)
			return false;
		
		if(!Vertex.FastApproximately( Vector3.Dot( m_1x2Brick.TransformMatrix.MultiplyVector(Vector3.up),
							m_2x3Plate.TransformMatrix.MultiplyVector(Vector3.up) ) , 1f) )
		{
			isComplete = false;
		}
		
		if(!isComplete)
			return false;
		
		if(( Vertex.FastApproximately( Vector3.Dot( m_1x2Brick.TransformMatrix.MultiplyVector(Vector3.forward),
							m_2x3Plate.TransformMatrix.MultiplyVector(Vector3.left) ) , 1f) )
		||(!Vertex.FastApproximately( Vector3.Dot( m_1x2Brick.TransformMatrix.MultiplyVector(Vector3.forward),
							m_2x3Plate.TransformMatrix.MultiplyVector(Vector3.right) ) , 1f) ))
		{
			isComplete = false;
		}
		
		if(!isComplete)
			return false;
		
		return true;
	}


	private void OnHandleDraggingStateChanged()
	{
		if(!checkMission(m_brick1x2, m_plate2x3))
			return;
		
		isCompleted = true;
		// Unsubscribing here means later drags cannot reset or recheck the result.
		RestoreConfig();
	}

	public void RestoreConfig()
	{
		SelectionManager.Instance.onPostChangeDraggingState -= OnHandleDraggingStateChanged;
	}
}
