/*
 * Sets up and checks a tutorial step in which the user adds two pairs of lever parts from a
 * filtered gallery to a prebuilt model. The constructor places seven parts, narrows the gallery
 * search, makes the matching gallery entries blink and blocks most UI areas. Each time a drag
 * ends, the dragging-state handler rescans the active model for the lever parts and passes them,
 * with the prebuilt ones, to the static checkMission. On success it sets the flag read by
 * CheckMissionIsCompleted, and RestoreConfig removes both handlers, stops the blinking and clears
 * the search.
 */
using UnityEngine;
using System;
using Studio.BFF;
using UTJData;
using Script.Services;
using Script.UI_Script.Viewport;

public class Tutorial_PlaceFeelers {
    public delegate bool BoolDelegate();

    /// <summary>
    /// Prebuilt parts placed by ConfigureInitialState; these references are not reassigned
    /// afterwards and are passed to checkMission on every check.
    /// </summary>
    LDrawPart m_1x2Brick_1;
    LDrawPart m_1x2Brick_2;
    LDrawPart m_2x3Plate;
    LDrawPart m_inverted2x2Brick;
    LDrawPart m_1x3Slope_1;
    LDrawPart m_1x3Slope_2;
    LDrawPart m_3x2Slope;
    /// <summary>
    /// Lever parts found in the active model. OnHandleDraggingStateChanged resets them to null and
    /// refills them on each check, so a field stays null when fewer than two parts of its kind are
    /// placed.
    /// </summary>
    LDrawPart m_lever_Base_1;
    LDrawPart m_lever_Base_2;
    LDrawPart m_lever_Stick_1;
    LDrawPart m_lever_Stick_2;

    private bool m_isCompleted = false;

    public BoolDelegate onComplete;

    private readonly ViewportsManager _viewportsManager;
    
    public Tutorial_PlaceFeelers(ViewportsManager viewportsManager) {
        _viewportsManager = viewportsManager;
        ConfigureInitialState();
    }

    public bool        CheckMissionIsCompleted()
    {
        return m_isCompleted;
    }

    /// <summary>
    /// Called from the constructor. Each call adds another subscription of both handlers, so it
    /// should run only once per RestoreConfig.
    /// </summary>
    public void ConfigureInitialState() {
        foreach (Viewport viewport in _viewportsManager.ViewportList)
        {
            viewport.ViewportBrickControl.IgnoreEvent = false;
        }
        KeyboardShortCutManager.current.IgnoreEvent = false;
        // Turns off the BoxColliders on the search box's text and Delete children while the
        // tutorial filter set below is in force.
        SearchBox.Current.transform.Find("text").GetComponent<BoxCollider>().enabled = false;
        SearchBox.Current.transform.Find("Delete").GetComponent<BoxCollider>().enabled = false;

        // Every gallery update runs SetBlinkBrickTexture(true) again, so the blink marking follows
        // whatever entries the grid currently holds.
        GalleryPanel.current.onGalleryPanelUpdated += OnHandleGalleryPanelUpdated;
        SearchBox.Current.Search("antenna small");
        SetBlinkBrickTexture(true);

        SelectionManager.Instance.onPostChangeDraggingState += OnHandleDraggingStateChanged;

        // Each part is created, given colour code 15 and a fixed TRS transform, then added to the
        // scene. The chained assignment also stores it in its field for checkMission.
        LDrawPart lDrawPart = null;
        m_1x2Brick_1 = lDrawPart = new LDrawPart("3004.dat");
        lDrawPart.ColorCode = 15;
        // m_1x2Brick_1 starts at (-50, -32, 0); checkMission measures every lever position from
        // this brick.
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
        lDrawPart.ColorCode = 15;
        lDrawPart.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -56, 0), Quaternion.Euler(0, -90, 0), Vector3.one);
        BelleMex.Instance.addBrick(lDrawPart);

        Tutorial_EventGuard.BlockToolBar();
        Tutorial_EventGuard.BlockTabBar();
        Tutorial_EventGuard.BlockRightPanel();
        Tutorial_EventGuard.BlockStatusBar();
        Tutorial_EventGuard.BlockBottomPanelWOGallery();
        Tutorial_EventGuard.BlockMenubarForWindow();
    }

    /// <summary>
    /// Pure check over the given parts. The seven prebuilt parts must first pass
    /// Tutorial_Place33_3x2's check, then each lever part must sit at a fixed offset from
    /// m_1x2Brick_1 within 0.001. A null lever part, or the first failed test, returns false.
    /// </summary>
    public static bool checkMission(LDrawPart m_1x2Brick_1,
                                    LDrawPart m_1x2Brick_2,
                                    LDrawPart m_2x3Plate,
                                    LDrawPart m_inverted2x2Brick,
                                    LDrawPart m_1x3Slope_1,
                                    LDrawPart m_1x3Slope_2,
                                    LDrawPart m_3x2Slope,
                                    LDrawPart m_lever_Base_1,
                                    LDrawPart m_lever_Base_2,
                                    LDrawPart m_lever_Stick_1,
                                    LDrawPart m_lever_Stick_2) {
        if (!Tutorial_Place33_3x2.checkMission(m_1x2Brick_1,
                                  m_1x2Brick_2,
                                  m_2x3Plate,
                                  m_inverted2x2Brick,
                                  m_1x3Slope_1,
                                  m_1x3Slope_2,
                                  m_3x2Slope))
            return false;

        bool result = true;
        if (m_lever_Base_1 == null || m_lever_Base_2 == null || m_lever_Stick_1 == null || m_lever_Stick_2 == null)
            return false;
        // Orders each pair by z, swapping when FastCompare gives a positive result, so the offset
        // tests below do not depend on which part the scan found first.
        if (Vertex.FastCompare(m_lever_Base_1.Position.z, m_lever_Base_2.Position.z, 0.001f) > 0) {
            LDrawPart temp = m_lever_Base_1;
            m_lever_Base_1 = m_lever_Base_2;
            m_lever_Base_2 = temp;
        }
        if (Vertex.FastCompare(m_lever_Stick_1.Position.z, m_lever_Stick_2.Position.z, 0.001f) > 0) {
            LDrawPart temp = m_lever_Stick_1;
            m_lever_Stick_1 = m_lever_Stick_2;
            m_lever_Stick_2 = temp;
        }


        // Worked example: with m_1x2Brick_1 at its start (-50, -32, 0), base_1 must be at (-90,
        // -64, -10), base_2 at (-90, -64, 10), stick_1 at (-90, -66, -10) and stick_2 at (-90,
        // -66, 10). Each stick is 2 less in y than its base.
        if (!Vertex.isEqual(m_lever_Base_1.Position + new Vector3(40, 32, 10), m_1x2Brick_1.Position, 0.001f)) {
            result = false;
        }
        if (result == false) return result;

        if (!Vertex.isEqual(m_lever_Base_2.Position + new Vector3(40, 32, -10), m_1x2Brick_1.Position, 0.001f)) {
            result = false;
        }
        if (result == false) return result;

        if (!Vertex.isEqual(m_lever_Stick_1.Position + new Vector3(40, 32 + 2, 10), m_1x2Brick_1.Position, 0.001f)) {
            result = false;
        }
        if (result == false) return result;

        if (!Vertex.isEqual(m_lever_Stick_2.Position + new Vector3(40, 32 + 2, -10), m_1x2Brick_1.Position, 0.001f)) {
            result = false;
        }
        if (result == false) return result;

        return true;
    }


    /// <summary>
    /// Does nothing while a brick is still being dragged, so the check runs only after a drag ends.
    /// </summary>
    private void OnHandleDraggingStateChanged() {
        if (SelectionManager.Instance.IsOnDraggingBrick) {
            return;
        }
        m_lever_Base_1 = null;
        m_lever_Base_2 = null;
        m_lever_Stick_1 = null;
        m_lever_Stick_2 = null;
        // Takes the first two 4592.dat parts as bases and the first two 4593.dat parts as sticks,
        // in list order. A third part of either kind returns without checking, so extra copies
        // keep the mission from completing.
        foreach (LDrawPart part in LoadedFileService.Instance.LoadedFile.ActiveModel.SubLDrawPartsList) {
            if (part.PartName.Equals("4592.dat")) {
                if (m_lever_Base_1 == null) {
                    m_lever_Base_1 = part;
                    continue;
                }
                else if (m_lever_Base_2 == null) {
                    m_lever_Base_2 = part;
                    continue;
                }
                else {
                    return;
                }
            }
            if (part.PartName.Equals("4593.dat")) {
                if (m_lever_Stick_1 == null) {
                    m_lever_Stick_1 = part;
                    continue;
                }
                else if (m_lever_Stick_2 == null) {
                    m_lever_Stick_2 = part;
                    continue;
                }
                else {
                    return;
                }
            }
        }

        if (!checkMission(m_1x2Brick_1,
                        m_1x2Brick_2,
                        m_2x3Plate,
                        m_inverted2x2Brick,
                        m_1x3Slope_1,
                        m_1x3Slope_2,
                        m_3x2Slope,
                        m_lever_Base_1,
                        m_lever_Base_2,
                        m_lever_Stick_1,
                        m_lever_Stick_2)) {
            return;
        }

        // Completion is one-way: RestoreConfig unsubscribes this handler, so no further checks
        // run.
        m_isCompleted = true;
        RestoreConfig();
    }

    /// <summary>
    /// Walks every child of the gallery's Grid and enables its collider. When isEnable is true,
    /// only entries whose bucket item is 4592.dat or 4593.dat blink. Entries without a bucket item
    /// stop blinking, and so do all entries when isEnable is false.
    /// </summary>
    private void SetBlinkBrickTexture(bool isEnable)
    {
        for (int i = 0; i < GalleryPanel.current.transform.Find("Grid").childCount; i++)
        {
            BrickTexture brickTexture = GalleryPanel.current.transform.Find("Grid").GetChild(i).GetComponent<BrickTexture>();
            brickTexture.GetComponent<BoxCollider>().enabled = true;

            if (isEnable)
            {
                if (brickTexture.BucketItem != null)
                    brickTexture.IsBlinking = brickTexture.BucketItem.ModelFileName.Equals("4592.dat") || GalleryPanel.current.transform.Find("Grid").GetChild(i).GetComponent<BrickTexture>().BucketItem.ModelFileName.Equals("4593.dat");
                else
                    brickTexture.IsBlinking = false;
            }
            else
                brickTexture.IsBlinking = false;
        }
    }

    private void OnHandleGalleryPanelUpdated()
    {
        SetBlinkBrickTexture(true);
    }
    
    /// <summary>
    /// Undoes the subscriptions, blinking and search filter set by ConfigureInitialState; the
    /// dragging handler calls it after a successful check.
    /// </summary>
    public void RestoreConfig() {
        SelectionManager.Instance.onPostChangeDraggingState -= OnHandleDraggingStateChanged;
        GalleryPanel.current.onGalleryPanelUpdated -= OnHandleGalleryPanelUpdated;
        SetBlinkBrickTexture(false);
        SearchBox.Current.Search("");
    }
}
