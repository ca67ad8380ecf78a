/*
 * Lifts the input locks set by earlier steps, listens for the render view through ToolBar_Render's
 * OnShow event, highlights the render button, and then adds the eleven parts of the finished model
 * to the scene. Completion is only a flag set by the OnShow handler, and the owner reads it
 * through CheckMissionIsCompleted. The handler does not unsubscribe or remove the highlight
 * itself, so RestoreConfig must be called to undo both. Running ConfigureInitialState a second
 * time would add another full set of parts and a second subscription.
 */
using UnityEngine;
using Studio.BFF;
using UTJData;
using Script.UI_Script.Viewport;

/// <summary>
/// The final tutorial step. The full model is laid out, and the step completes once the render
/// image view is shown.
/// </summary>
public class Tutorial_Render
{
    public delegate bool BoolDelegate();

    /// <summary>
    /// This class never invokes onComplete, so completion is reported only by
    /// CheckMissionIsCompleted.
    /// </summary>
    public BoolDelegate onComplete;

    private readonly ViewportsManager _viewportsManager;

    /// <summary>
    /// Only OnHandleRenderImageShow sets this, and nothing in the class resets it to false.
    /// </summary>
    private bool m_isCompleted = false;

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
    /// Created in ConfigureInitialState and destroyed in RestoreConfig. RestoreConfig checks for
    /// null before it destroys the sprite's game object.
    /// </summary>
    private Tutorial_BlinkSprite m_blinkSprite;

    /// <summary>
    /// The setup runs inside the constructor, so building the object starts the step at once.
    /// </summary>
    public Tutorial_Render(ViewportsManager viewportsManager)
    {
        _viewportsManager = viewportsManager;
        ConfigureInitialState();
    }

    public bool        CheckMissionIsCompleted()
    {
        return m_isCompleted;
    }

    public void ConfigureInitialState()
    {
        // The restrictions from earlier steps are lifted here, so the viewport, the search field
        // and the render button respond again.
        _viewportsManager.CurrentViewport.GetComponent<BoxCollider>().enabled = true;
        // Only the current viewport gets brick control back here, while the other steps loop over
        // every viewport in the manager.
        _viewportsManager.CurrentViewport.ViewportBrickControl.IgnoreEvent = false;
        KeyboardShortCutManager.current.IgnoreEvent = false;
        SearchBox.Current.transform.Find("text").GetComponent<BoxCollider>().enabled = true;
        SearchBox.Current.transform.Find("Delete").GetComponent<BoxCollider>().enabled = true;
        // The subscription stays in place after completion until RestoreConfig removes it, so
        // later shows of the render view run the handler again and only set the flag once more.
        ToolBar_Render.Current.OnShow += OnHandleRenderImageShow;
        ToolBar_Render.Current.GetComponent<BoxCollider>().enabled = true;

        // Highlights the render button. RestoreConfig destroys the highlight.
        m_blinkSprite = Tutorial_BlinkSprite.Instantiate(ToolBar_Render.Current.GetComponent<UIWidget>());

        LDrawPart lDrawPart = null;
        m_1x2Brick_1 = lDrawPart = new LDrawPart("3004.dat");
        lDrawPart.ColorCode = 15;
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -32, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);
        m_2x3Plate = lDrawPart = new LDrawPart("3021.dat");
        lDrawPart.ColorCode = 15;
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -8, 0), Quaternion.identity, Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);
        m_inverted2x2Brick = lDrawPart = new LDrawPart("3660.dat");
        lDrawPart.ColorCode = 15;
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-70, -32, 0), Quaternion.Euler(0, -90, 0), Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);
        m_1x3Slope_1 = lDrawPart = new LDrawPart("4286.dat");
        lDrawPart.ColorCode = 15;
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, -10), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);
        m_1x3Slope_2 = lDrawPart = new LDrawPart("4286.dat");
        lDrawPart.ColorCode = 15;
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, 10), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);
        m_1x2Brick_2 = lDrawPart = new LDrawPart("3004.dat");
        lDrawPart.ColorCode = 15;
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -56, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);
        m_3x2Slope = lDrawPart = new LDrawPart("3298.dat");
        // Unlike the other starter parts, which use color code 15, the 3x2 slope uses code 4 and
        // the lever pieces below use code 0.
        lDrawPart.ColorCode = 4;
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -56, 0), Quaternion.Euler(0, -90, 0), Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);
        // The lever pieces appear here at the positions the feelers step checks for. For example,
        // first brick (-50,-32,0) minus (40,32,10) gives (-90,-64,-10).
        m_lever_Base_1 = lDrawPart = new LDrawPart("4592.dat");
        lDrawPart.ColorCode = 0;
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, -10), Quaternion.Euler(0, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);
        m_lever_Base_2 = lDrawPart = new LDrawPart("4592.dat");
        lDrawPart.ColorCode = 0;
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, 10), Quaternion.Euler(0, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);
        m_lever_Stick_1 = lDrawPart = new LDrawPart("4593.dat");
        lDrawPart.ColorCode = 0;
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -66, -10), Quaternion.Euler(0, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);
        m_lever_Stick_2 = lDrawPart = new LDrawPart("4593.dat");
        lDrawPart.ColorCode = 0;
        // The second stick is tilted by -20 degrees on x. The feelers step checks only positions,
        // so this tilt still matched there.
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -66, 10), Quaternion.Euler(-20, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);
    }

    /// <summary>
    /// Showing the render view is the whole goal of this step, so no part positions are checked
    /// here.
    /// </summary>
    private void OnHandleRenderImageShow()
    {
        m_isCompleted = true;
    }

    /// <summary>
    /// Removes the highlight first and then unsubscribes, so after this call the render button is
    /// no longer highlighted and later renders no longer reach the step.
    /// </summary>
    public void RestoreConfig()
    {
        if (m_blinkSprite != null)
            GameObject.Destroy(m_blinkSprite.gameObject);

        ToolBar_Render.Current.OnShow -= OnHandleRenderImageShow;
    }
}
