/*
 * Shows one brick-information panel at a time, chosen from the current selection. Selection,
 * active-model, sub-model editing, flexible-brick and primitive, step and file signals mostly just
 * set a dirty flag. Update then runs situationRecognition once. It sorts the selected parts or
 * selectables into a Situation and calls setActiveView, which hides every panel before it shows
 * and refreshes the chosen one. Init must inject the services before Start subscribes to them, and
 * OnDestroy removes the same handlers. Closing all files hides the panels at once instead of going
 * through the flag.
 */
using Zenject;
using SignalBus = Zenject.SignalBus;
using Script.Services;
using Script.StudioZenject.Signals.Model;
using Studio.Application.Signals.FileState;
using Studio.DataModel.Model;
using System.Collections.Generic;
using UnityEngine;
using ReferenceImage = Studio.DataModel.Model.ReferenceImage;
using ISelectable = Studio.DataModel.Model.ISelectable;

public class BrickInfoWidget : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it points to the most recently started instance.
    /// </summary>
    public static BrickInfoWidget Current;

    private ILoadedFileService _loadedFileService;
    private FlexibleBrickManager _flexibleBrickManager;
    private SignalBus _signalBus;
    /// <summary>
    /// Panel references set in the Inspector. setActiveView and disableAllView dereference all
    /// eight, so each must be assigned.
    /// </summary>
    public BrickInfo_AssemblySelectionView biAssemblySelectionView;
    public BrickInfo_FlexibleElementSelectionView biFlexibleElementSelectionView;
    public BrickInfo_MultipleBricksSelection biMultipleBricksSelectionView;
    public BrickInfo_MultipleSubmodelsSelection biMultipleSubmodelsSelectionView;
    public BrickInfo_ReferenceImageView biReferenceImageView;
    public BrickInfo_SingleBrickSelectionView biSingleBrickSelectionView;
    public BrickInfo_StandbyView biStandbyView;
    public BrickInfo_SubModelSelectionView biSubModelSelectionView;

    /// <summary>
    /// Names the panel that should show. PointingBrickView has no case in setActiveView and would
    /// reach its default branch there.
    /// </summary>
    public enum Situation
    {
        None,
        StandbyView,
        SingleBrickSelectionView,
        MultipleBricksSelection,
        SubModelSelectionView,
        MultipleSubmodelsSelection,
        AssemblySelectionView,
        FlexibleElementSelectionView,
        ReferenceImageView,
        PointingBrickView
    }
    public Situation situationVariable = Situation.StandbyView;
    /// <summary>
    /// Dirty flag. Every change handler sets it, and Update clears it only after a successful
    /// recognition, so many events in one frame cause a single refresh.
    /// </summary>
    private bool mChangedSelectBricks = false;

    /// <summary>
    /// Takes no parameters, so the same method can serve C# events and the SignalBus subscriptions,
    /// which ignore the signal payload.
    /// </summary>
    private void HandleChangedSelectBrick()
    {
        mChangedSelectBricks = true;
    }

    /// <summary>
    /// Hides all panels at once without using the flag, so no panel stays up after the files are
    /// gone.
    /// </summary>
    private void HandleOnCloseAll()
    {
        disableAllView();
    }

    private void initEventHandler()
    {
        // Uses _loadedFileService, _flexibleBrickManager and _signalBus from Init, so it must run
        // after injection; Start calls it.
        EventDelegate.Add(SelectionManager.Instance.onChanged, OnChangedSelectBricks);
        _loadedFileService.ActiveModelChanged += HandleChangedSelectBrick;
        SubModelEditingManager.Instance.PostEditingSubModelChanged += HandleChangedSelectBrick;
        _flexibleBrickManager.Activated += HandleChangedSelectBrick;
        _flexibleBrickManager.Deactivated += HandleChangedSelectBrick;
        _signalBus.Subscribe<PrimitivesAddedSignal>(HandleChangedSelectBrick);
        _signalBus.Subscribe<PrimitivesRemovedSignal>(HandleChangedSelectBrick);
        _signalBus.Subscribe<PrimitivesColorChangedSignal>(HandleChangedSelectBrick);
        _signalBus.Subscribe<StepsAddedSignal>(HandleChangedSelectBrick);
        _signalBus.Subscribe<StepsRemovedSignal>(HandleChangedSelectBrick);
        // Only this signal skips the dirty flag and acts at once.
        _signalBus.Subscribe<AllFilesClosedSignal>(HandleOnCloseAll);
        _signalBus.Subscribe<FileFullyLoadedSignal>(HandleChangedSelectBrick);
    }

    void OnDestroy()
    {
        EventDelegate.Remove(SelectionManager.Instance.onChanged, OnChangedSelectBricks);

        // The active-model handler is removed only when BelleMex.Instance still exists.
        if (BelleMex.Instance != null)
        {
            _loadedFileService.ActiveModelChanged -= HandleChangedSelectBrick;
        }

        SubModelEditingManager.Instance.PostEditingSubModelChanged -= HandleChangedSelectBrick;
        _flexibleBrickManager.Activated -= HandleChangedSelectBrick;
        _flexibleBrickManager.Deactivated -= HandleChangedSelectBrick;

        // TryUnsubscribe does not throw if a signal subscription is already gone.
        _signalBus.TryUnsubscribe<PrimitivesAddedSignal>(HandleChangedSelectBrick);
        _signalBus.TryUnsubscribe<PrimitivesRemovedSignal>(HandleChangedSelectBrick);
        _signalBus.TryUnsubscribe<PrimitivesColorChangedSignal>(HandleChangedSelectBrick);
        _signalBus.TryUnsubscribe<StepsAddedSignal>(HandleChangedSelectBrick);
        _signalBus.TryUnsubscribe<StepsRemovedSignal>(HandleChangedSelectBrick);
        _signalBus.TryUnsubscribe<AllFilesClosedSignal>(HandleOnCloseAll);
        _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(HandleChangedSelectBrick);

    }

    /// <summary>
    /// Activate the proper view
    /// </summary>
    /// <param name="situ">The situation</param>

    private void setActiveView(Situation situ)
    {
        // Hiding everything first keeps at most one panel active; for None nothing is turned back
        // on.
        disableAllView();
        switch (situ)
        {
            case Situation.StandbyView:
                biStandbyView.gameObject.SetActive(true);
                // The refresh is called after SetActive(true), so the panel is already active when
                // it updates its content.
                biStandbyView.changeInfo();
                break;

            case Situation.SingleBrickSelectionView:
                biSingleBrickSelectionView.gameObject.SetActive(true);
                biSingleBrickSelectionView.changeInfo();

                break;

            case Situation.MultipleBricksSelection:
                biMultipleBricksSelectionView.gameObject.SetActive(true);
                biMultipleBricksSelectionView.changeInfo();
                break;

            case Situation.MultipleSubmodelsSelection:
                biMultipleSubmodelsSelectionView.gameObject.SetActive(true);
                biMultipleSubmodelsSelectionView.changeInfo();
                break;
            case Situation.SubModelSelectionView:
                biSubModelSelectionView.gameObject.SetActive(true);
                biSubModelSelectionView.changeInfo();
                break;

            case Situation.AssemblySelectionView:
                biAssemblySelectionView.gameObject.SetActive(true);
                biAssemblySelectionView.changeInfo();
                break;
            case Situation.FlexibleElementSelectionView:
                biFlexibleElementSelectionView.gameObject.SetActive(true);
                biFlexibleElementSelectionView.changeInfo();
                break;

            case Situation.ReferenceImageView:
                biReferenceImageView.gameObject.SetActive(true);
                biReferenceImageView.ChangeInfo();
                break;
            case Situation.None:
                break;

            default:
                // Reached by any value without a case, such as PointingBrickView; every panel
                // stays hidden because disableAllView already ran.
                Debug.LogError("This is a strange situation!! Please, check situation enum in this code.");
                break;
        }
    }

    /// <summary>
    /// Check what kind of Situation it is and call setActiveView to activate proper view
    /// </summary>
    /// <param name="listSelection">A list with the selected AND visible Bricks</param>
    private bool situationRecognition(List<LDrawPart> listSelection, List<ISelectable> selectables)
    {
        // With no loaded file every panel is hidden. For null lists the null-conditional counts
        // compare false, so a call with two nulls and a loaded file ends on StandbyView.
        if (_loadedFileService.LoadedFile == null)
        {
            setActiveView(Situation.None);
        }
        else if (listSelection?.Count == 1) // When 1 piece is selected
        {
            // The flexible brick result 3 shows the flexible element view while the brick is being
            // flexed; otherwise it falls into default, the single brick view.
            switch (containsSubmodelOrAssembly(listSelection))
            {
                case 1:
                    setActiveView(Situation.SubModelSelectionView);
                    break;

                case 3 when _flexibleBrickManager.ActiveFlexibleBrick != null:
                    setActiveView(Situation.FlexibleElementSelectionView);
                    break;

                case 2:
                    setActiveView(Situation.AssemblySelectionView);
                    break;

                case -1:
                    // Returns before touching the panels, so the current panel stays and Update
                    // leaves the flag set to retry next frame.
                    return false;

                default:
                    setActiveView(Situation.SingleBrickSelectionView);
                    break;
            }
        }
        else if (listSelection?.Count > 1) // when more than 1 brick are selected
        {
            // Any part that is not a sub-model in a multi-selection, for example two bricks and
            // one sub-model, gives the generic multiple-bricks panel.
            if (!containsOnlySubmodels(listSelection))
            {
                setActiveView(Situation.MultipleBricksSelection);
            }

            else
                setActiveView(Situation.MultipleSubmodelsSelection);
        }
        else
        {
            // Reached when no parts are selected. Only a single selectable that is a reference
            // image gets its own panel; anything else falls back to standby.
            if (selectables?.Count == 1) // when a reference image is selected
            {
                if (ContainsOnlyReferenceImages(selectables))
                {
                    setActiveView(Situation.ReferenceImageView);
                }
                else
                {
                    setActiveView(Situation.StandbyView);
                }
            }
            else
            {
                setActiveView(Situation.StandbyView);
            }
        }

        // True means a panel decision was made, including None and StandbyView.
        return true;
    }

    /// <summary>
    /// Returns true only when every part's Model is a user-level sub-model; an empty list also
    /// yields true.
    /// </summary>
    public static bool containsOnlySubmodels(List<LDrawPart> listSelection)
    {
        for (int i = 0; i < listSelection.Count; i++)
        {
            if (!listSelection[i].Model.IsUserLevelSubModel)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Runs a type test on each item; an empty list returns true, though situationRecognition only
    /// calls it with one item.
    /// </summary>
    public static bool ContainsOnlyReferenceImages(List<ISelectable> listSelection)
    {
        for (int i = 0; i < listSelection.Count; i++)
        {
            if (!(listSelection[i] is ReferenceImage))
                return false;
        }
        return true;
    }

    // Determines if any LDrawPart in the specified list is a sub-model.
    // Returns: 3 if FlexibleBrick, 1 if sub-model, 2 if assembly, 0 if otherwise.
    // Returns: -1 if any Model is missing.
    int containsSubmodelOrAssembly(List<LDrawPart> listSelection)
    {
        // Returns on the first part that matches. For the one-part lists passed by
        // situationRecognition, the checks give precedence to flexible, then sub-model, then
        // assembly: a model that is both flexible and a sub-model yields 3.
        for (int i = 0; i < listSelection.Count; i++)
        {
            if (listSelection[i].Model != null)
            {
                if (listSelection[i].Model.IsFlexibleBrick)
                {
                    return 3;
                }
                if (listSelection[i].Model.IsUserLevelSubModel)
                {
                    return 1;
                }
                // When PartInfo is null the part counts as a plain brick and the loop goes on.
                if ((listSelection[i].Model.PartInfo != null) && listSelection[i].Model.PartInfo.IsAssembly)
                {
                    return 2;
                }
            }
            else
            {
                // In newly loaded parts, the Model may be empty
                return -1;
            }

        }
        return 0;
    }

    void Update()
    {
        // Recognition runs here rather than in each handler, so SelectionManager's lists are read
        // once per frame while the flag is set.
        if (mChangedSelectBricks)
        {
            {

                if (!situationRecognition(SelectionManager.Instance.SelectingList, SelectionManager.Instance.SelectingListSelectables))
                    return; //error

                // Sends UpdateAnchors to this object and its children after the panel switch;
                // DontRequireReceiver avoids errors where no component handles it.
                BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
                mChangedSelectBricks = false;
            }
        }
    }

    /// <summary>
    /// Zenject calls this before Start and supplies the services that initEventHandler and
    /// situationRecognition use.
    /// </summary>
    [Inject]
    public void Init(ILoadedFileService loadedFileService, SignalBus signalBus, FlexibleBrickManager flexibleBrickManager)
    {
        _signalBus = signalBus;
        _loadedFileService = loadedFileService;
        _flexibleBrickManager = flexibleBrickManager;
    }

    void Start()
    {
        Current = this;
        initEventHandler();

        situationRecognition(null, null);
    }

    /// <summary>
    /// Hooked to SelectionManager.onChanged through EventDelegate; like HandleChangedSelectBrick,
    /// it only sets the flag.
    /// </summary>
    private void OnChangedSelectBricks()
    {
        mChangedSelectBricks = true;
    }

    private void disableAllView()
    {
        biStandbyView.gameObject.SetActive(false);
        biSingleBrickSelectionView.gameObject.SetActive(false);
        biMultipleBricksSelectionView.gameObject.SetActive(false);
        biMultipleSubmodelsSelectionView.gameObject.SetActive(false);
        biSubModelSelectionView.gameObject.SetActive(false);
        biAssemblySelectionView.gameObject.SetActive(false);
        biFlexibleElementSelectionView.gameObject.SetActive(false);
        biReferenceImageView.gameObject.SetActive(false);
    }
}
