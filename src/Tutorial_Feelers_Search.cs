/*
 * Runs the search mission. Setup places the same seven parts as the other missions, enables the
 * gallery panel's collider, the search box fields and brick editing in every viewport, turns off
 * keyboard shortcuts, puts a blinking sprite on the search box and covers the rest of the
 * interface with event guards. It then waits for the building palette to report a changed keyword.
 * When the keyword matches, RestoreConfig detaches the handler and removes the sprite before the
 * completed flag is set, and CheckMissionIsCompleted returns that flag.
 */
using Script.UI_Script.Viewport;
using UnityEngine;

/// <summary>
/// Mission mode
/// Use different search terms.
/// When the search keyword becomes "antenna small", it becomes completed.
/// </summary>


public class Tutorial_Feelers_Search
{
    private readonly IBuildingPalettePanel _buildingPalettePanel;
    private readonly ViewportsManager _viewportsManager;
    private LDrawPart m_1x2Brick_1;
    private LDrawPart m_1x2Brick_2;
    private LDrawPart m_2x3Plate;
    private LDrawPart m_inverted2x2Brick;
    private LDrawPart m_1x3Slope_1;
    private LDrawPart m_1x3Slope_2;
    private LDrawPart m_3x2Slope;
    private Tutorial_BlinkSprite m_blinkSprite;
    /// <summary>
    /// Set only by the keyword handler and never reset, so once true the mission stays completed.
    /// </summary>
    private bool m_isCompleted = false;
    public delegate bool BoolDelegate();

    public BoolDelegate onComplete;

    #region Construction and Destruction
    public Tutorial_Feelers_Search(IBuildingPalettePanel buildingPalettePanel, ViewportsManager viewportsManager)
    {
        _buildingPalettePanel = buildingPalettePanel;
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
        GalleryPanel.current.transform.parent.GetComponent<BoxCollider>().enabled = true;
        // Unlike the other missions, which only touch the current viewport, this one gives every
        // viewport its brick events back.
        foreach (Viewport viewport in _viewportsManager.ViewportList)
        {
            viewport.ViewportBrickControl.IgnoreEvent = false;
        }
        // This is the only mission here that sets this to true, so shortcut keys are ignored
        // during this step.
        KeyboardShortCutManager.current.IgnoreEvent = true;
        SearchBox.Current.transform.Find("text").GetComponent<BoxCollider>().enabled = true;
        SearchBox.Current.transform.Find("Delete").GetComponent<BoxCollider>().enabled = true;
        // Subscribed here and removed in RestoreConfig; constructing a second instance without
        // restoring the first leaves both handlers attached.
        _buildingPalettePanel.onSearchKeywordChanged += OnHandleSearchKeywordChanged;
        UIWidget searchBoxWidget = SearchBox.Current.GetComponent<UIWidget>();
        m_blinkSprite = Tutorial_BlinkSprite.Instantiate(searchBoxWidget);

        LDrawPart part;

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


        // The bottom panel is covered with the variant that leaves the search box open, and the
        // viewport is not covered at all.
        Tutorial_EventGuard.BlockToolBar();
        Tutorial_EventGuard.BlockTabBar();
        Tutorial_EventGuard.BlockRightPanel();
        Tutorial_EventGuard.BlockStatusBar();
        Tutorial_EventGuard.BlockBottomPanelWOSearchBox();
        Tutorial_EventGuard.BlockMenubarForWindow();
    }

    void OnHandleSearchKeywordChanged()
    {
        // The keyword is lowercased and must match exactly, so Antenna Small completes the
        // mission, but a trailing space or a different word order does not; null and empty
        // keywords are skipped.
        if (!string.IsNullOrEmpty(_buildingPalettePanel.SearchKeyword) && _buildingPalettePanel.SearchKeyword.ToLower().Equals("antenna small"))
        {
            // Detaching inside the handler is allowed because the delegate's invocation list was
            // already taken when it was called.
            RestoreConfig();
            m_isCompleted = true;
        }
    }

    public void RestoreConfig()
    {
        _buildingPalettePanel.onSearchKeywordChanged -= OnHandleSearchKeywordChanged;
        // Destroyed Unity objects compare equal to null, so a later RestoreConfig call skips the
        // destroy once the sprite is gone.
        if (m_blinkSprite != null)
        {
            GameObject.Destroy(m_blinkSprite.gameObject);
        }

    }
    #endregion
}
