/*
 * Sets up and checks a tutorial step in which the user arranges a brick, a plate, an inverted
 * brick and two slopes placed by the constructor. ConfigureInitialState adds the five parts,
 * subscribes OnHandleDraggingStateChanged and blocks every UI area but the scene. Each
 * dragging-state change runs the static checkMission on the stored parts. Once it passes, the flag
 * read by CheckMissionIsCompleted is set and RestoreConfig unsubscribes the handler.
 */
using UnityEngine;
using Studio.BFF;
using UTJData;
using Script.UI_Script.Viewport;

public class Tutorial_PlaceInverted45_2x2 {
    public delegate bool BoolDelegate();

    LDrawPart m_1x2Brick;
    LDrawPart m_2x3Plate;
    LDrawPart m_inverted2x2Brick;
    LDrawPart m_1x3Slope_1;
    LDrawPart m_1x3Slope_2;

    private bool m_isCompleted = false;

    public BoolDelegate onComplete;
    
    private readonly ViewportsManager _viewportsManager;

    public Tutorial_PlaceInverted45_2x2(ViewportsManager viewportsManager) {
        _viewportsManager = viewportsManager;
        ConfigureInitialState();
    }

    public bool        CheckMissionIsCompleted()
    {
        return m_isCompleted;
    }

    public void ConfigureInitialState() {
        foreach (Viewport viewport in _viewportsManager.ViewportList)
        {
            viewport.ViewportBrickControl.IgnoreEvent = false;
        }
        KeyboardShortCutManager.current.IgnoreEvent = false;

        LDrawPart lDrawPart = null;
        m_1x2Brick = lDrawPart = new LDrawPart("3004.dat");
        lDrawPart.ColorCode = 15;
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -32, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);
        m_2x3Plate = lDrawPart = new LDrawPart("3021.dat");
        lDrawPart.ColorCode = 15;
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -8, 0), Quaternion.identity, Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);
        m_inverted2x2Brick = lDrawPart = new LDrawPart("3660.dat");
        lDrawPart.ColorCode = 15;
        // The inverted brick and the slopes start away from their target spots (x -120 and x 20),
        // so the user has to move them.
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-120, -24, 0), Quaternion.identity, Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);
        m_1x3Slope_1 = lDrawPart = new LDrawPart("4286.dat");
        lDrawPart.ColorCode = 15;
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(20, -24, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);
        m_1x3Slope_2 = lDrawPart = new LDrawPart("4286.dat");
        lDrawPart.ColorCode = 15;
        // The second slope also starts tilted by -10 degrees about z. That makes the upright test
        // in checkMission fail until it is straightened: its up axis dots with world up to about
        // cos 10° ≈ 0.985, not 1.
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(20, -24, 30), Quaternion.Euler(0, 90, -10), Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);

        SelectionManager.Instance.onPostChangeDraggingState += OnHandleDraggingStateChanged;

        Tutorial_EventGuard.BlockAllWOScene();
    }

    /// <summary>
    /// Starts with Tutorial_Place2x3Brick's check of the brick and plate. It then tests positions
    /// relative to m_1x2Brick and the orientations of all parts, with a 0.001 tolerance, and
    /// returns false at the first failure.
    /// </summary>
    public static bool checkMission(LDrawPart m_1x2Brick,
                                    LDrawPart m_2x3Plate,
                                    LDrawPart m_inverted2x2Brick,
                                    LDrawPart m_1x3Slope_1,
                                    LDrawPart m_1x3Slope_2) {
        if (Tutorial_Place2x3Brick.checkMission(m_1x2Brick, m_2x3Plate) == false)
            return false;
        bool result = true;

        // Worked example: with m_1x2Brick at (-50, -32, 0), the inverted brick must be at (-70,
        // -32, 0) and the slopes at (-30, -32, -10) and (-30, -32, 10). These are the same spots
        // Tutorial_PlaceFeelers uses as its starting layout.
        if (!Vertex.isEqual(m_inverted2x2Brick.Position + new Vector3(20, 0, 0), m_1x2Brick.Position, 0.001f)) {
            result = false;
        }
        if (result == false) return result;

        // Requiring a z gap of exactly 20 stops both slopes from passing the either-side tests
        // below at the same spot.
        if (!(Vertex.FastApproximately(Mathf.Abs((m_1x3Slope_1.Position - m_1x3Slope_2.Position).z), 20, 0.001f))) {
            result = false;
        }
        if (result == false) return result;

        // Each slope may sit on either z side of the brick, so it does not matter which slope ends
        // up where.
        if (!Vertex.isEqual(m_1x3Slope_1.Position + new Vector3(-20, 0, 10), m_1x2Brick.Position, 0.001f)
         && !Vertex.isEqual(m_1x3Slope_1.Position + new Vector3(-20, 0, -10), m_1x2Brick.Position, 0.001f)) {
            result = false;
        }
        if (result == false) return result;


        if (!Vertex.isEqual(m_1x3Slope_2.Position + new Vector3(-20, 0, 10), m_1x2Brick.Position, 0.001f)
         && !Vertex.isEqual(m_1x3Slope_2.Position + new Vector3(-20, 0, -10), m_1x2Brick.Position, 0.001f)) {
            result = false;
        }
        if (result == false) return result;


        // With the unit scale used here, a dot product of 1 means the part's local up maps onto
        // world up, so the part is upright with no tilt or flip.
        if (!(Vertex.FastApproximately(Vector3.Dot(m_inverted2x2Brick.TransformMatrix.MultiplyVector(Vector3.up), Vector3.up), 1, 0.001f))) {
            result = false;
        }
        if (result == false) return result;

        if (!(Vertex.FastApproximately(Vector3.Dot(m_1x3Slope_1.TransformMatrix.MultiplyVector(Vector3.up), Vector3.up), 1, 0.001f))) {
            result = false;
        }
        if (result == false) return result;

        if (!(Vertex.FastApproximately(Vector3.Dot(m_1x3Slope_2.TransformMatrix.MultiplyVector(Vector3.up), Vector3.up), 1, 0.001f))) {
            result = false;
        }
        if (result == false) return result;

        // The forward-axis dot products fix yaw: -1 makes the inverted brick face opposite the
        // brick, and 1 makes each slope face the same way as the brick.
        if (!(Vertex.FastApproximately(Vector3.Dot(m_1x2Brick.TransformMatrix.MultiplyVector(Vector3.forward), m_inverted2x2Brick.TransformMatrix.MultiplyVector(Vector3.forward)), -1, 0.001f))) {
            result = false;
        }
        if (result == false) return result;

        if (!(Vertex.FastApproximately(Vector3.Dot(m_1x2Brick.TransformMatrix.MultiplyVector(Vector3.forward), m_1x3Slope_1.TransformMatrix.MultiplyVector(Vector3.forward)), 1, 0.001f))) {
            result = false;
        }
        if (result == false) return result;

        if (!(Vertex.FastApproximately(Vector3.Dot(m_1x2Brick.TransformMatrix.MultiplyVector(Vector3.forward), m_1x3Slope_2.TransformMatrix.MultiplyVector(Vector3.forward)), 1, 0.001f))) {
            result = false;
        }
        if (result == false) return result;

        return true;
    }

    /// <summary>
    /// Runs the check on every dragging-state change, including while a drag is still in progress.
    /// </summary>
    public void OnHandleDraggingStateChanged() {
        if (checkMission(m_1x2Brick,
                        m_2x3Plate,
                        m_inverted2x2Brick,
                        m_1x3Slope_1,
                        m_1x3Slope_2) == false) {
            return;
        }

        m_isCompleted = true;
        RestoreConfig();
    }

    /// <summary>
    /// Removes only the dragging-state handler.
    /// </summary>
    public void RestoreConfig() {
        SelectionManager.Instance.onPostChangeDraggingState -= OnHandleDraggingStateChanged;
    }
}
