/*
 * Sets up a mission in which the gallery already shows the results for antenna small. It enables
 * brick editing in the current viewport, keyboard shortcuts and the search box fields, runs that
 * search, and makes matching gallery entries blink. A handler on the gallery's update event
 * re-applies the blinking whenever the grid is rebuilt. RestoreConfig detaches that handler, stops
 * all blinking and clears the search. The constructor runs the whole setup, which also places the
 * same seven parts as the other missions.
 */
using Script.UI_Script.Viewport;
using UnityEngine;

/// <summary>
/// Mission mode
/// </summary>

public class Tutorial_Feelers_Search_2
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
    public Tutorial_Feelers_Search_2(ViewportsManager viewportsManager)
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
        _viewportsManager.CurrentViewport.GetComponent<BoxCollider>().enabled = true;
        _viewportsManager.CurrentViewport.ViewportBrickControl.IgnoreEvent = false;
        KeyboardShortCutManager.current.IgnoreEvent = false;
        SearchBox.Current.transform.Find("text").GetComponent<BoxCollider>().enabled = true;
        SearchBox.Current.transform.Find("Delete").GetComponent<BoxCollider>().enabled = true;
        // The handler is attached before the search runs, so if the search causes a gallery
        // update, that update already gets its blink marking.
        GalleryPanel.current.onGalleryPanelUpdated += OnHandleGalleryPanelUpdated;
        SearchBox.Current.Search("antenna small");
        // Marks the grid as it stands now as well, in case the search does not rebuild it.
        SetBlinkBrickTexture(true);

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

    }

    void SetBlinkBrickTexture(bool isEnable)
    {
        // Each child under Grid is expected to carry a BrickTexture; every entry gets its collider
        // enabled, whether or not it blinks.
        for (int i = 0; i < GalleryPanel.current.transform.Find("Grid").childCount; i++)
        {
            BrickTexture brickTexture = GalleryPanel.current.transform.Find("Grid").GetChild(i).GetComponent<BrickTexture>();
            brickTexture.GetComponent<BoxCollider>().enabled = true;
            if (isEnable)
            {
                if (brickTexture.BucketItem != null)
                {
                    // Only entries whose model file is 4592.dat or 4593.dat blink; the second
                    // check reaches the same BucketItem again through the grid, which was already
                    // confirmed non-null above.
                    brickTexture.IsBlinking = brickTexture.BucketItem.ModelFileName.Equals("4592.dat") || GalleryPanel.current.transform.Find("Grid").GetChild(i).GetComponent<BrickTexture>().BucketItem.ModelFileName.Equals("4593.dat");
                }
                else
                {
                    // Empty slots never blink, which also clears a mark left over from an earlier
                    // fill.
                    brickTexture.IsBlinking = false;
                }
            }
            else
            {
                brickTexture.IsBlinking = false;
            }
        }
    }

    void OnHandleGalleryPanelUpdated()
    {
        // Runs after every gallery refresh, so new entries are marked again from scratch.
        SetBlinkBrickTexture(true);
    }

    public void RestoreConfig()
    {

        // Detached first, so that if clearing the search below rebuilds the gallery, the blink
        // marking is not put back.
        GalleryPanel.current.onGalleryPanelUpdated -= OnHandleGalleryPanelUpdated;
        SetBlinkBrickTexture(false);
        // An empty keyword clears the search that ConfigureInitialState set.
        SearchBox.Current.Search("");
    }
    #endregion
}
