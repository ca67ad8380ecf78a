/*
 * Sets up a tutorial mission by turning brick editing and keyboard shortcuts back on for the
 * current viewport and placing seven parts, all with colour code 15, at fixed positions through
 * BelleMex.Instance.addBrick. The constructor runs this setup at once, so creating the object
 * changes the scene, and each placed part is also kept in its own field.
 */
using Script.UI_Script.Viewport;
using UnityEngine;

/// <summary>
/// Mission mode
/// </summary>

public class Tutorial_Feelers
{
    public delegate bool BoolDelegate();

    public BoolDelegate onComplete;

    #region Private Properties
        private readonly ViewportsManager _viewportsManager;
        private readonly bool m_isCompleted = false;
        private LDrawPart m_1x2Brick_1;
        private LDrawPart m_1x2Brick_2;
        private LDrawPart m_2x3Plate;
        private LDrawPart m_inverted2x2Brick;
        private LDrawPart m_1x3Slope_1;
        private LDrawPart m_1x3Slope_2;
        private LDrawPart m_3x2Slope;
    #endregion

    #region Construction and Destruction
    public Tutorial_Feelers(ViewportsManager viewportsManager)
    {
        _viewportsManager = viewportsManager;
        ConfigureInitialState();
    }
    #endregion

    #region Public Interface

    public bool CheckMissionIsCompleted()
    {
        return m_isCompleted;
    }

    public void ConfigureInitialState()
    {
        // Only the current viewport is enabled here, both its collider and its brick control; any
        // other viewports are not touched.
        _viewportsManager.CurrentViewport.GetComponent<BoxCollider>().enabled = true;
        _viewportsManager.CurrentViewport.ViewportBrickControl.IgnoreEvent = false;
        KeyboardShortCutManager.current.IgnoreEvent = false;

        LDrawPart part;

        // Each part goes through the same steps: create it from a part file, store it in its
        // field, set colour 15, give it a transform with no scaling, then hand it to addBrick.
        part = new LDrawPart("3004.dat");
        m_1x2Brick_1 = part;
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
            new Vector3(-50, -32, 0),
            Quaternion.Euler(0, 90, 0),
            Vector3.one);

        BelleMex.Instance.addBrick(part);

        part = new LDrawPart("3021.dat");
        m_2x3Plate = part;
        part.ColorCode = 15;
        // This is the only part with no rotation; every other part is turned 90 or -90 degrees
        // about the y axis.
        part.TransformMatrix = Matrix4x4.TRS(
            new Vector3(-50, -8, 0),
            Quaternion.identity,
            Vector3.one);

        BelleMex.Instance.addBrick(part);

        part = new LDrawPart("3660.dat");
        m_inverted2x2Brick = part;
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
            new Vector3(-70, -32, 0),
            Quaternion.Euler(0, -90, 0),
            Vector3.one);

        BelleMex.Instance.addBrick(part);

        part = new LDrawPart("4286.dat");
        m_1x3Slope_1 = part;
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
            new Vector3(-30, -32, -10),
            Quaternion.Euler(0, 90, 0),
            Vector3.one);

        BelleMex.Instance.addBrick(part);

        // The two copies of this part differ only in z, at -10 and +10, so they sit side by side
        // on the same y = -32 level.
        part = new LDrawPart("4286.dat");
        m_1x3Slope_2 = part;
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
            new Vector3(-30, -32, 10),
            Quaternion.Euler(0, 90, 0),
            Vector3.one);

        BelleMex.Instance.addBrick(part);

        part = new LDrawPart("3004.dat");
        m_1x2Brick_2 = part;
        part.ColorCode = 15;
        // The parts sit on three y levels, -8, -32 and -56, each 24 apart; this brick and the last
        // part make up the -56 level.
        part.TransformMatrix = Matrix4x4.TRS(
            new Vector3(-90, -56, 0),
            Quaternion.Euler(0, 90, 0),
            Vector3.one);

        BelleMex.Instance.addBrick(part);

        part = new LDrawPart("3298.dat");
        m_3x2Slope = part;
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(
            new Vector3(-30, -56, 0),
            Quaternion.Euler(0, -90, 0),
            Vector3.one);

        BelleMex.Instance.addBrick(part);
    }

    public void RestoreConfig()
    {
    }
    #endregion
}
