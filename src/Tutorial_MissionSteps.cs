/*
 * Three tutorial steps each rebuild the same eleven-part model in the scene, re-enable the
 * viewport, keyboard, search and color-indicator input they need, and block the rest of the
 * interface through Tutorial_EventGuard. The first two steps listen for a UI event, run a static
 * checkMission predicate over their stored parts, and on success set m_isCompleted and detach
 * their listener in RestoreConfig; completion is exposed through CheckMissionIsCompleted. The
 * predicates chain: the Shell check first requires the Feelers check, which first requires
 * Tutorial_PlaceFeelers.checkMission, so each goal includes the earlier ones. The second and third
 * steps start with the colors the previous step's check demands.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Newtonsoft.Json.Linq;
using Script.StudioZenject.Signals.Model;

/// <summary>
/// Tutorial step whose goal is reached when, on closing the color finder, the model still passes
/// the placement check and all four lever parts have ColorCode 0.
/// </summary>
public class Tutorial_ChangeColors_Feelers {


    /// <summary>
    /// References to the parts this step adds to the scene; the handler passes them to
    /// checkMission, so they must be the same objects handed to BelleMex.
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


    /// <summary>
    /// Blinking highlight attached to the color indicator widget; RestoreConfig destroys it once
    /// the mission is done.
    /// </summary>
    Tutorial_BlinkSprite m_blinkSprite;
    readonly ViewportsManager _viewportsManager;

    public delegate bool BoolDelegate();
    /// <summary>
    /// Set only by the color-finder handler after a passing check, and never reset, so it stays
    /// true after RestoreConfig.
    /// </summary>
    bool m_isCompleted;
    public BoolDelegate onComplete;


    /// <summary>
    /// The viewports manager must be stored before ConfigureInitialState runs, because that method
    /// walks its ViewportList.
    /// </summary>
    public Tutorial_ChangeColors_Feelers(ViewportsManager viewportsManager){
        _viewportsManager = viewportsManager;
        ConfigureInitialState();
    }

    public bool CheckMissionIsCompleted(){
        return m_isCompleted;
    }

    /// <summary>
    /// Builds the step's scene and UI state in one pass: input enabling, listener and highlight,
    /// then the parts, the preselection and the UI blocks.
    /// </summary>
    public void ConfigureInitialState()
    {
        // Clears IgnoreEvent on every viewport's brick control so the user can interact with
        // bricks in all of them.
        foreach (var check in _viewportsManager.ViewportList){
            check.ViewportBrickControl.IgnoreEvent = false;
        }

        KeyboardShortCutManager.current.IgnoreEvent = false;
        
        // Turns on the colliders of the search box's "text" and "Delete" children so those
        // controls can be clicked again; Find returns null if a child with that name is absent.
        SearchBox.Current.transform.Find("text").GetComponent<BoxCollider>().enabled = true;
        SearchBox.Current.transform.Find("Delete").GetComponent<BoxCollider>().enabled = true;

        // The color indicator's collider is enabled because opening the color finder from it is
        // how this step is completed.
        CP_ColorIndicator.Current.GetComponent<BoxCollider>().enabled = true;

        // The subscription happens before the parts exist; the handler only reads them when the
        // finder changes state later, by which point all fields are assigned.
        ColorFinder.current.onShowStateChanged += OnHandleColorFinderStateChanged;

        var _widget = CP_ColorIndicator.Current.GetComponent<UIWidget>();
        // Attaches the blinking sprite to the color indicator's widget to point the user at it.
        m_blinkSprite = Tutorial_BlinkSprite.Instantiate(_widget);

        // Each part is created, given ColorCode 15 and a world transform from Matrix4x4.TRS, then
        // added to the model; for example the first brick sits at (-50, -32, 0) rotated 90 degrees
        // about Y at unit scale.
        LDrawPart part;
        part = m_1x2Brick_1 = new LDrawPart("3004.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -32, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_2x3Plate = new LDrawPart("3021.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -8, 0), Quaternion.identity, Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_inverted2x2Brick = new LDrawPart("3660.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-70, -32, 0), Quaternion.Euler(0, -90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_1x3Slope_1 = new LDrawPart("4286.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, -10), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_1x3Slope_2 = new LDrawPart("4286.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, 10), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_1x2Brick_2 = new LDrawPart("3004.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -56, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_3x2Slope = new LDrawPart("3298.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -56, 0), Quaternion.Euler(0, -90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);


        // The four lever parts come last: two bases at y -64 and two sticks at y -66, paired at z
        // -10 and z +10 with no rotation.
        part = m_lever_Base_1 = new LDrawPart("4592.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, -10), Quaternion.Euler(0, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_lever_Base_2 = new LDrawPart("4592.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, 10), Quaternion.Euler(0, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_lever_Stick_1 = new LDrawPart("4593.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -66, -10), Quaternion.Euler(0, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_lever_Stick_2 = new LDrawPart("4593.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -66, 10), Quaternion.Euler(0, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        // The four lever parts start selected so a color chosen in the color finder applies to
        // them; the meaning of the false argument is not shown here.
        SelectionManager.Instance.addToSelection(m_lever_Base_1, false);
        SelectionManager.Instance.addToSelection(m_lever_Base_2, false);
        SelectionManager.Instance.addToSelection(m_lever_Stick_1, false);
        SelectionManager.Instance.addToSelection(m_lever_Stick_2, false);
        

        // Blocks the tool bar, tab bar, status bar, bottom panel and window menu bar so only the
        // enabled controls respond during this step.
        Tutorial_EventGuard.BlockToolBar();
        Tutorial_EventGuard.BlockTabBar();
        Tutorial_EventGuard.BlockStatusBar();
        Tutorial_EventGuard.BlockBottomPanel();
        Tutorial_EventGuard.BlockMenubarForWindow();
        Tutorial_EventGuard.BlockToolBar();
        Tutorial_EventGuard.BlockTabBar();
        Tutorial_EventGuard.BlockStatusBar();
        Tutorial_EventGuard.BlockBottomPanel();
        Tutorial_EventGuard.BlockMenubarForWindow();
    }

    

    /// <summary>
    /// Static predicate over the eleven parts, reused by the next step's check. Returns false as
    /// soon as any rule fails: first the placement check, then each lever part's ColorCode must
    /// equal 0.
    /// </summary>
    static public bool checkMission(LDrawPart m_1x2Brick_1, LDrawPart m_1x2Brick_2, LDrawPart m_2x3Plate, LDrawPart m_inverted2x2Brick, LDrawPart m_1x3Slope_1, LDrawPart m_1x3Slope_2, LDrawPart m_3x2Slope, LDrawPart m_lever_Base_1, LDrawPart m_lever_Base_2, LDrawPart m_lever_Stick_1, LDrawPart m_lever_Stick_2)
    {

        // The placement rules are delegated to Tutorial_PlaceFeelers.checkMission, so a lever
        // recolored correctly but with the model disturbed still fails.
        if(Tutorial_PlaceFeelers.checkMission(m_1x2Brick_1, m_1x2Brick_2, m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2, m_3x2Slope, m_lever_Base_1, m_lever_Base_2, m_lever_Stick_1, m_lever_Stick_2)==false){
            return false;
        }

        // Worked case: if both bases and the first stick are 0 but the second stick is still 15,
        // the checks pass until the last one, which returns false.
        if(m_lever_Base_1.ColorCode!=0){
            return false;
        }
        if(m_lever_Base_2.ColorCode!=0){
            return false;
        }
        if(m_lever_Stick_1.ColorCode!=0){
            return false;
        }
        if(m_lever_Stick_2.ColorCode!=0){
            return false;
        }   

        return true;
    }


    /// <summary>
    /// Runs on every show/hide change of the color finder and marks the mission complete only when
    /// the finder has just closed and the model passes checkMission.
    /// </summary>
    void OnHandleColorFinderStateChanged()
    {
        // A change reported during a brick drag is ignored, so the check does not run against a
        // part that is mid-move.
        if (SelectionManager.Instance.IsOnDraggingBrick)
            return;

        // Opening the finder is not a result; only the change to hidden is evaluated.
        if (ColorFinder.current.IsHide == false)
            return;

        if (!checkMission(m_1x2Brick_1, m_1x2Brick_2, m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2, m_3x2Slope, m_lever_Base_1, m_lever_Base_2, m_lever_Stick_1, m_lever_Stick_2))
            return;

        m_isCompleted = true;

        // Detaching here means the handler fires at most one successful time per instance.
        RestoreConfig();
    }

    /// <summary>
    /// Removes the color-finder listener and the blinking highlight; the null test covers the case
    /// where no sprite was created.
    /// </summary>
    public void RestoreConfig(){
        ColorFinder.current.onShowStateChanged -= OnHandleColorFinderStateChanged;
        if (m_blinkSprite != null)
            GameObject.Destroy(m_blinkSprite.gameObject);
    }
}
/// <summary>
/// Tutorial step whose goal is reached when a primitive color change leaves the model passing the
/// Feelers check and the 3x2 slope at ColorCode 4.
/// </summary>
public class Tutorial_ChangeColors_Shell{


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
    /// Resolved from the project container in the constructor and used both to subscribe and, in
    /// RestoreConfig, to unsubscribe.
    /// </summary>
    readonly SignalBus _signalBus;
    readonly ViewportsManager _viewportsManager;

    public delegate bool BoolDelegate();
    bool m_isCompleted;
    public BoolDelegate onComplete;


    public Tutorial_ChangeColors_Shell(ViewportsManager viewportsManager){
        _viewportsManager = viewportsManager;
        // The signal bus must be resolved before ConfigureInitialState, which subscribes through
        // it.
        _signalBus = ProjectContext.Instance.Container.Resolve<SignalBus>();
        ConfigureInitialState();
    }

    public bool CheckMissionIsCompleted(){
        return m_isCompleted;
    }

    /// <summary>
    /// Same setup pattern as the Feelers step, plus the favourite-color grid, with the lever parts
    /// already at the color the previous step required.
    /// </summary>
    public void ConfigureInitialState()
    {
        foreach (var check in _viewportsManager.ViewportList){
            check.ViewportBrickControl.IgnoreEvent = false;
        }

        KeyboardShortCutManager.current.IgnoreEvent = false;
        
        SearchBox.Current.transform.Find("text").GetComponent<BoxCollider>().enabled = true;
        SearchBox.Current.transform.Find("Delete").GetComponent<BoxCollider>().enabled = true;
        CP_ColorIndicator.Current.GetComponent<BoxCollider>().enabled = true;
        // Enables the first BoxCollider found under each child of the favourite colors grid so
        // every favourite swatch can be clicked; the path Container/Grid must exist under the
        // palette.
        Transform _grid = ColorPalette_MyFavoriteColors.Current.transform.Find("Container").Find("Grid");
        for(int i=0; i<_grid.childCount; i++){
            _grid.GetChild(i).GetComponentInChildren<BoxCollider>().enabled = true;
        }

        // Completion is driven by PrimitivesColorChangedSignal rather than the color finder, so
        // recoloring by any route that fires the signal is evaluated.
        _signalBus.Subscribe<PrimitivesColorChangedSignal>(HandlePrimitivesColorChanged);

        LDrawPart part;
        part = m_1x2Brick_1 = new LDrawPart("3004.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -32, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_2x3Plate = new LDrawPart("3021.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -8, 0), Quaternion.identity, Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_inverted2x2Brick = new LDrawPart("3660.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-70, -32, 0), Quaternion.Euler(0, -90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_1x3Slope_1 = new LDrawPart("4286.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, -10), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_1x3Slope_2 = new LDrawPart("4286.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, 10), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_1x2Brick_2 = new LDrawPart("3004.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -56, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_3x2Slope = new LDrawPart("3298.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -56, 0), Quaternion.Euler(0, -90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);


        // The lever parts start at ColorCode 0 so the Feelers condition already holds and only the
        // slope color remains to change.
        part = m_lever_Base_1 = new LDrawPart("4592.dat");
        part.ColorCode = 0;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, -10), Quaternion.Euler(0, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_lever_Base_2 = new LDrawPart("4592.dat");
        part.ColorCode = 0;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, 10), Quaternion.Euler(0, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_lever_Stick_1 = new LDrawPart("4593.dat");
        part.ColorCode = 0;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -66, -10), Quaternion.Euler(0, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_lever_Stick_2 = new LDrawPart("4593.dat");
        part.ColorCode = 0;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -66, 10), Quaternion.Euler(0, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        

        // Blocks the same five interface areas as the Feelers step.
        Tutorial_EventGuard.BlockToolBar();
        Tutorial_EventGuard.BlockTabBar();
        Tutorial_EventGuard.BlockStatusBar();
        Tutorial_EventGuard.BlockBottomPanel();
        Tutorial_EventGuard.BlockMenubarForWindow();
    }

    

    /// <summary>
    /// Static predicate: the Feelers check must pass, and then the 3x2 slope's ColorCode must be
    /// exactly 4.
    /// </summary>
    static public bool checkMission(LDrawPart m_1x2Brick_1, LDrawPart m_1x2Brick_2, LDrawPart m_2x3Plate, LDrawPart m_inverted2x2Brick, LDrawPart m_1x3Slope_1, LDrawPart m_1x3Slope_2, LDrawPart m_3x2Slope, LDrawPart m_lever_Base_1, LDrawPart m_lever_Base_2, LDrawPart m_lever_Stick_1, LDrawPart m_lever_Stick_2)
    {

        // Example: slope at 4 but one lever base at 15 fails inside the Feelers check and returns
        // false before the slope is examined.
        if(Tutorial_ChangeColors_Feelers.checkMission(m_1x2Brick_1, m_1x2Brick_2, m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2, m_3x2Slope, m_lever_Base_1, m_lever_Base_2, m_lever_Stick_1, m_lever_Stick_2)==false){
            return false;
        }

        if(m_3x2Slope.ColorCode!=4){
            return false;
        }

        return true;
    }

    /// <summary>
    /// Evaluates the model after each primitive color change and, on the first pass, sets
    /// m_isCompleted and unsubscribes.
    /// </summary>
    void HandlePrimitivesColorChanged(PrimitivesColorChangedSignal signal)
    {
        // Signals arriving while a brick is being dragged are skipped.
        if (SelectionManager.Instance.IsOnDraggingBrick)
            return;

        if (!checkMission(m_1x2Brick_1, m_1x2Brick_2, m_2x3Plate, m_inverted2x2Brick, m_1x3Slope_1, m_1x3Slope_2, m_3x2Slope, m_lever_Base_1, m_lever_Base_2, m_lever_Stick_1, m_lever_Stick_2))
            return;

        m_isCompleted = true;

        RestoreConfig();
    }

    public void RestoreConfig(){
        // TryUnsubscribe is used so that calling RestoreConfig again, after the handler already
        // unsubscribed, does not raise an error.
        _signalBus.TryUnsubscribe<PrimitivesColorChangedSignal>(HandlePrimitivesColorChanged);
    }
}
/// <summary>
/// Final step that builds the finished model, with the slope at 4 and the levers at 0, and enables
/// the move tool, without any completion check.
/// </summary>
public class Tutorial_Congrat{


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


    readonly ViewportsManager _viewportsManager;

    

    public delegate bool BoolDelegate();
    /// <summary>
    /// Declared readonly and never assigned, so CheckMissionIsCompleted always returns false for
    /// this step.
    /// </summary>
    readonly bool m_isCompleted;
    public BoolDelegate onComplete;


    public Tutorial_Congrat(ViewportsManager viewportsManager){
        _viewportsManager = viewportsManager;
        ConfigureInitialState();
    }

    public bool CheckMissionIsCompleted(){
        return m_isCompleted;
    }

    /// <summary>
    /// Restores input as the other steps do and additionally enables the move tool bar's collider,
    /// then places the completed model.
    /// </summary>
    public void ConfigureInitialState()
    {
        foreach (var check in _viewportsManager.ViewportList){
            check.ViewportBrickControl.IgnoreEvent = false;
        }

        KeyboardShortCutManager.current.IgnoreEvent = false;

        SearchBox.Current.transform.Find("text").GetComponent<BoxCollider>().enabled = true;
        SearchBox.Current.transform.Find("Delete").GetComponent<BoxCollider>().enabled = true;
        CP_ColorIndicator.Current.GetComponent<BoxCollider>().enabled = true;
        // FindObjectOfType locates the first active ToolBar_Move in the scene; its collider is
        // re-enabled so the move tool can be used.
        Object.FindObjectOfType<ToolBar_Move>().GetComponent<BoxCollider>().enabled = true;

        LDrawPart part;
        part = m_1x2Brick_1 = new LDrawPart("3004.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -32, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_2x3Plate = new LDrawPart("3021.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-50, -8, 0), Quaternion.identity, Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_inverted2x2Brick = new LDrawPart("3660.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-70, -32, 0), Quaternion.Euler(0, -90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_1x3Slope_1 = new LDrawPart("4286.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, -10), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_1x3Slope_2 = new LDrawPart("4286.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -32, 10), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_1x2Brick_2 = new LDrawPart("3004.dat");
        part.ColorCode = 15;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -56, 0), Quaternion.Euler(0, 90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        // The slope is created at ColorCode 4, the value the Shell step's check requires.
        part = m_3x2Slope = new LDrawPart("3298.dat");
        part.ColorCode = 4;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-30, -56, 0), Quaternion.Euler(0, -90, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_lever_Base_1 = new LDrawPart("4592.dat");
        part.ColorCode = 0;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, -10), Quaternion.Euler(0, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_lever_Base_2 = new LDrawPart("4592.dat");
        part.ColorCode = 0;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, 10), Quaternion.Euler(0, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        // Unlike the earlier steps, both sticks are placed at y -64, the same height as the bases.
        part = m_lever_Stick_1 = new LDrawPart("4593.dat");
        part.ColorCode = 0;
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, -10), Quaternion.Euler(0, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        part = m_lever_Stick_2 = new LDrawPart("4593.dat");
        part.ColorCode = 0;
        // The second stick is tilted -20 degrees about the X axis, so the two levers differ
        // visibly.
        part.TransformMatrix = Matrix4x4.TRS(new Vector3(-90, -64, 10), Quaternion.Euler(-20, 0, 0), Vector3.one);
        BelleMex.Instance.addBrick(part);

        // Uses the tool-bar block variant that leaves the hinge control out, and also blocks the
        // right panel, which the earlier steps left open.
        Tutorial_EventGuard.BlockToolBarWOHinge();
        Tutorial_EventGuard.BlockTabBar();
        Tutorial_EventGuard.BlockStatusBar();
        Tutorial_EventGuard.BlockRightPanel();
        Tutorial_EventGuard.BlockBottomPanel();
        Tutorial_EventGuard.BlockMenubarForWindow();
    }


    /// <summary>
    /// No listener or highlight is created in this step, so there is nothing to detach.
    /// </summary>
    public void RestoreConfig(){
    }
}
