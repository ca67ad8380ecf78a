/*
 * Sets up a tutorial that adds seven parts. The first five use the same layout as the hinge
 * tutorial, and a second 1x2 brick and a 3x2 slope start off to the side. Input outside the scene
 * is blocked through Tutorial_EventGuard.BlockAllWOScene. Each change of dragging state runs
 * checkMission, and a pass sets m_isCompleted and removes the handler.
 */
using UnityEngine;
using Script.UI_Script.Viewport;

public class Tutorial_Place33_3x2
{
	
	public delegate bool BoolDelegate();
	
	LDrawPart m_1x2Brick_1;
	LDrawPart m_1x2Brick_2;
	LDrawPart m_2x3Plate;
	LDrawPart m_inverted2x2Brick;
	LDrawPart m_1x3Slope_1;
	LDrawPart m_1x3Slope_2;
	
	LDrawPart m_3x2Slope;
	
	bool m_isCompleted = false;
	public BoolDelegate onComplete;
        
    private readonly ViewportsManager _viewportsManager;

    public Tutorial_Place33_3x2(ViewportsManager viewportsManager)
    {
        _viewportsManager = viewportsManager;
        ConfigureInitialState();
    }
	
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
		
		m_1x3Slope_2 = part = new LDrawPart("4286.dat");
		part.ColorCode = ColorType.White;
		part.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, 10), Quaternion.Euler(0, 90, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);
		
		m_1x2Brick_2 = part = new LDrawPart("3004.dat");
		part.ColorCode = ColorType.White;
		part.TransformMatrix = Matrix4x4.TRS(new Vector3(10, -24, -50), Quaternion.Euler(0, 0, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);
		
		m_3x2Slope = part = new LDrawPart("3298.dat");
		part.ColorCode = ColorType.White;
		part.TransformMatrix = Matrix4x4.TRS(new Vector3(80, -24, 20), Quaternion.Euler(0, 0, 0), Vector3.one);
		BelleMex.Instance.addBrick(part);
		
		SelectionManager.Instance.onPostChangeDraggingState += OnHandleDraggingStateChanged;
		
		Tutorial_EventGuard.BlockAllWOScene();
	}
	
	/// <summary>
	/// Delegates the base assembly to Tutorial_PlaceInverted45_2x2.checkMission, accepting either
	/// 1x2 brick as the one already placed, and then checks the free brick and the 3x2 slope under
	/// the inverted brick. With the inverted brick at (-70,-32,0), the free brick must be at
	/// (-90,-56,0) and the slope at (-30,-56,0), which is the layout the hinge tutorial starts
	/// from.
	/// </summary>
	public static bool checkMission(LDrawPart m_1x2Brick_1, LDrawPart m_1x2Brick_2, LDrawPart m_2x3Plate, LDrawPart m_inverted2x2Brick,
					LDrawPart m_1x3Slope_1, LDrawPart m_1x3Slope_2, LDrawPart m_3x2Slope)
	{
		if(!Tutorial_PlaceInverted45_2x2.checkMission(m_1x2Brick_1, m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2))
		{
			if(!Tutorial_PlaceInverted45_2x2.checkMission(m_1x2Brick_2, m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2))
			return false;
		
			// Swaps only the local parameters, never the fields, so m_1x2Brick_2 means the free
			// brick from here on.
			LDrawPart trash = m_1x2Brick_1;
			m_1x2Brick_1 = m_1x2Brick_2;
			m_1x2Brick_2 = trash;
		}
		
		
		bool isComplete = true;
		if(!Vertex.isEqual(m_1x2Brick_2.Position+new Vector3(20, 24, 0), m_inverted2x2Brick.Position))
		{
			isComplete = false;
		}
		
		if(!isComplete)
			return false;
		
		if(!Vertex.isEqual(m_3x2Slope.Position+new Vector3(-40, 24, 0), m_inverted2x2Brick.Position))
		{
			isComplete = false;
		}
		
		if(!isComplete)
			return false;
		
		if(!Vertex.FastApproximately( Vector3.Dot( m_1x2Brick_2.TransformMatrix.MultiplyVector(Vector3.up),
							Vector3.up) , 1f) )
		{
			isComplete = false;
		}
		
		if(!isComplete)
			return false;
		
		if(!Vertex.FastApproximately( Vector3.Dot( m_3x2Slope.TransformMatrix.MultiplyVector(Vector3.up),
							Vector3.up) , 1f) )
		{
			isComplete = false;
		}
		
		if(!isComplete)
			return false;
		
		// The two bricks may face the same or opposite ways, so a dot product of 1 or -1 between
		// their forward axes is accepted.
		if(!Vertex.FastApproximately( Vector3.Dot( m_1x2Brick_2.TransformMatrix.MultiplyVector(Vector3.forward),
							m_1x2Brick_1.TransformMatrix.MultiplyVector(Vector3.forward) ) , 1f) )
		{
			if(!Vertex.FastApproximately( Vector3.Dot( m_1x2Brick_2.TransformMatrix.MultiplyVector(Vector3.forward),
								m_1x2Brick_1.TransformMatrix.MultiplyVector(Vector3.forward) ) , -1f) )
			{
				isComplete = false;
			}
		}
		
		if(!isComplete)
			return false;
		
		// The slope must face exactly like the inverted brick. Both at Euler(0,-90,0), as in the
		// hinge layout, give a dot product of 1.
		if(!Vertex.FastApproximately( Vector3.Dot( m_3x2Slope.TransformMatrix.MultiplyVector(Vector3.forward),
							m_inverted2x2Brick.TransformMatrix.MultiplyVector(Vector3.forward) ) , 1f) )
		{
			isComplete = false;
		}
		
		if(!isComplete)
			return false;
		
		return true;
	}
	
	/// <summary>
	/// Runs after every drag state change and, unlike the 2x3 tutorial handler, does not skip
	/// mid-drag states itself.
	/// </summary>
	public void OnHandleDraggingStateChanged()
	{
		if(!checkMission(m_1x2Brick_1, m_1x2Brick_2, m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2, m_3x2Slope) )
			return;
		
		m_isCompleted = true;
		
		RestoreConfig();
	}
	
	public void RestoreConfig()
	{
		SelectionManager.Instance.onPostChangeDraggingState -= OnHandleDraggingStateChanged;
	}
}
