/*
 * Unity UI behaviour for the step editor's viewport toolbar. It wires buttons to handlers that
 * move the selected parts to the previous or next instruction step or into a new step, create,
 * part out, link or merge user-level submodels, and split the selection into groups that become
 * new steps. All handlers work on shared singletons: SelectionManager.Instance holds the
 * selection, Ins_StepEditor.Current holds the current step and active model, and
 * BelleMexWrapper.Instance performs the edits. Many handlers first copy the editor's model into
 * LoadedFile.ActiveModel before calling the wrapper. Each selection change re-runs
 * HandleSelectingBricksChanged, which shows or hides buttons according to the selection count and
 * whether the selected parts are user-level submodels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Start subscribes the handlers and OnDestroy unsubscribes them, so SelectionManager.Instance and
/// the buttons must exist when Start runs.
/// </summary>
public class Ins_StepEditor_Viewport_UI : MonoBehaviour
{
    /// <summary>
    /// Shown only while at least two parts are selected and exactly one of them is a user-level
    /// submodel.
    /// </summary>
    [SerializeField] private SBButton _mergeIntoSubmodelButton;
    public SBButton m_CreateSubModel;
    public SBButton m_DivideIntoSteps;
    public SBButton m_DivideIntoStepsChunk;
    public SBButton m_InsertToNext;
    public SBButton m_InsertToPrev;
    public SBButton m_LinkSubmodels;
    public SBButton m_MoveToNext;
    public SBButton m_MoveToPrev;
    public SBButton m_PartsOutASubModel;
    /// <summary>
    /// Shown when fewer than two parts are selected and hidden otherwise.
    /// </summary>
    public GameObject sortBy;
    /// <summary>
    /// Assigned in Start, so it refers to the most recently started instance and stays null until
    /// one has started.
    /// </summary>
    public static Ins_StepEditor_Viewport_UI Current;

    private void Start()
    {
        Current = this;
        EventDelegate.Add(m_MoveToPrev.onClick, new EventDelegate.Callback(_MoveSelectingBrickToPrevStep));
        EventDelegate.Add(m_MoveToNext.onClick, new EventDelegate.Callback(_MoveSelectingBrickToNextStep));
        EventDelegate.Add(m_InsertToPrev.onClick, new EventDelegate.Callback(_InsertToPrev));
        EventDelegate.Add(m_InsertToNext.onClick, new EventDelegate.Callback(_InsertToNext));
        EventDelegate.Add(m_CreateSubModel.onClick, new EventDelegate.Callback(HandleCreateASubModel));
        EventDelegate.Add(m_PartsOutASubModel.onClick, new EventDelegate.Callback(HandlePartsOutASubModel));
        EventDelegate.Add(m_DivideIntoSteps.onClick, new EventDelegate.Callback(HandleDividedIntoSteps));
        EventDelegate.Add(m_DivideIntoStepsChunk.onClick, new EventDelegate.Callback(HandleDividedIntoChunks));
        EventDelegate.Add(m_LinkSubmodels.onClick, new EventDelegate.Callback(HandleLinkSubmodels));
        EventDelegate.Add(_mergeIntoSubmodelButton.onClick, new EventDelegate.Callback(HandleMergeIntoSubmodel));
        EventDelegate.Add(SelectionManager.Instance.onChanged, new EventDelegate.Callback(HandleSelectingBricksChanged));
        EventDelegate.Add(InstructionModeUIManager.onModeChanged, new EventDelegate.Callback(HandleModeChanged));
        // Runs the selection handler once so the buttons match whatever selection exists before
        // the first onChanged event.
        HandleSelectingBricksChanged();
    }

    /// <summary>
    /// Removes the same callbacks that Start added, building new Callback delegates that name the
    /// same methods.
    /// </summary>
    private void OnDestroy()
    {
        EventDelegate.Remove(m_MoveToPrev.onClick, new EventDelegate.Callback(_MoveSelectingBrickToPrevStep));
        EventDelegate.Remove(m_MoveToNext.onClick, new EventDelegate.Callback(_MoveSelectingBrickToNextStep));
        EventDelegate.Remove(m_InsertToPrev.onClick, new EventDelegate.Callback(_InsertToPrev));
        EventDelegate.Remove(m_InsertToNext.onClick, new EventDelegate.Callback(_InsertToNext));
        EventDelegate.Remove(m_CreateSubModel.onClick, new EventDelegate.Callback(HandleCreateASubModel));
        EventDelegate.Remove(m_PartsOutASubModel.onClick, new EventDelegate.Callback(HandlePartsOutASubModel));
        EventDelegate.Remove(m_DivideIntoSteps.onClick, new EventDelegate.Callback(HandleDividedIntoSteps));
        EventDelegate.Remove(_mergeIntoSubmodelButton.onClick, new EventDelegate.Callback(HandleMergeIntoSubmodel));
        EventDelegate.Remove(SelectionManager.Instance.onChanged, new EventDelegate.Callback(HandleSelectingBricksChanged));
        EventDelegate.Remove(InstructionModeUIManager.onModeChanged, new EventDelegate.Callback(HandleModeChanged));
    }

    /// <summary>
    /// Only entering StepEditor mode triggers the sync; switching to any other mode leaves
    /// LoadedFile.ActiveModel unchanged.
    /// </summary>
    private void HandleModeChanged()
    {
        if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
        {
            Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
        }
    }

    /// <summary>
    /// Passes divideIntoSteps = false. Groups then break only at new seed parts or divide key
    /// parts, not at every bottom line, and the 5-part chunking pass is skipped.
    /// </summary>
    private void HandleDividedIntoChunks()
    {
        HandleDividedIntoSteps_ChunkByDownwardConnection(false, 5);
    }

    public void HandleLinkSubmodels()
    {
        // The selection is refreshed only when the wrapper reports a successful link, because a
        // successful link can change which buttons should be visible.
        bool successLink = BelleMexWrapper.Instance.linkSelectingSubModels(true);
        if (successLink)
        {
            HandleSelectingBricksChanged();
        }
    }

    /// <summary>
    /// The first selected part whose model is a user-level submodel becomes the target. The merge
    /// button is visible only when exactly one such part is selected.
    /// </summary>
    private void HandleMergeIntoSubmodel()
    {
        LDrawPart mainPart = SelectionManager.Instance.SelectingList.FirstOrDefault(p => p.Model.IsUserLevelSubModel);
        if (mainPart is null)
        {
            return;
        }

        // The target is dropped from the selection first, so the remaining selected parts are the
        // ones moved into it rather than the target itself.
        SelectionManager.Instance.removeFromSelection(mainPart, false);

        Ins_StepEditor.Current.MoveSelectedPartsIntoSubmodel(mainPart);

        // Refreshes the buttons because the selection changed after the move.
        HandleSelectingBricksChanged();
    }

    /// <summary>
    /// Passes divideIntoSteps = true: a new group starts for each freshly computed bottom line, and
    /// large groups are cut into chunks of 5.
    /// </summary>
    public void HandleDividedIntoSteps()
    {
        HandleDividedIntoSteps_ChunkByDownwardConnection(true, 5);
    }

    /// <summary>
    /// Returns the number of groups handed to GenerateSteps, or 0 when nothing is selected, in
    /// which case no steps are generated.
    /// </summary>
    private int HandleDividedIntoSteps_ChunkByDownwardConnection(bool divideIntoSteps = false, int numOfPartsInAStep = 5)
    {
        Debug.Log("HandleDividedIntoSteps_ChunkByDownwardConnection: " + divideIntoSteps.ToString() + ", " + numOfPartsInAStep.ToString());

        // The orbit camera's inverted flag flips the sort directions and is passed to the
        // connectivity queries, so grouping follows the view the user sees.
        bool isCameraInversed = Ins_StepEditor_Viewport.Current.ViewportCameraRig.OrbitControl.m_isInverted;
        List<List<LDrawPart>> dividedPartsList = DivideIntoSteps_ChunkByDownwardConnection(divideIntoSteps, numOfPartsInAStep, isCameraInversed, SelectionManager.Instance.SelectingList);

        if (dividedPartsList is null)
        {
            return 0;
        }

        GenerateSteps(dividedPartsList);

        return dividedPartsList.Count;
    }

    /// <summary>
    /// Splits partsList into ordered groups by sweeping up from the lowest parts along connections.
    /// It returns null for a null or empty list. The input list is copied, not reordered. Groups
    /// can be empty when divideIntoSteps is false; when it is true, empty groups are dropped by the
    /// chunking pass.
    /// </summary>
    public static List<List<LDrawPart>> DivideIntoSteps_ChunkByDownwardConnection(
        bool divideIntoSteps, int numOfPartsInAStep, bool isCameraInversed, List<LDrawPart> partsList
    )
    {
        if (partsList is null || partsList.Count == 0)
        {
            return null;
        }

        List<List<LDrawPart>> dividedPartsList = new List<List<LDrawPart>>();
        List<LDrawPart> selectingPartsList = new List<LDrawPart>(partsList);
        // Orders seed parts by the bottom-right-far corner. Without inversion, larger y comes
        // first (the branch comments call this bottom), then smaller x, then smaller z. With
        // inversion every direction is reversed. Vertex.FastCompare decides ties on each axis.
        selectingPartsList.Sort(delegate (LDrawPart x, LDrawPart y)
        {
            int compare = 0;
            if (isCameraInversed == false)
            {
                //// y (bottom)
                compare = -Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y, 1);
                if (compare != 0)
                {
                    return compare;
                }

                //// x (left)
                compare = Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1);
                if (compare != 0)
                {
                    return compare;
                }

                //// z (front)
                return Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1);
            }
            else
            {
                //// y (bottom)
                compare = Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y, 1);
                if (compare != 0)
                {
                    return compare;
                }

                //// x (left)
                compare = -Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1);
                if (compare != 0)
                {
                    return compare;
                }

                //// z (front)
                return -Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1);
            }
        });
        // Connectivity must be rebuilt for exactly this set of parts before the
        // getDirectlyConnectedParts calls below, which query it.
        ConnectivityTool.Instance.RebuildAll(selectingPartsList);

        HashSet<LDrawPart> candidatePartsSetOfBottomLine = new HashSet<LDrawPart>();
        List<LDrawPart> currentPartsListInBottomLine = new List<LDrawPart>();
        Stack<LDrawPart> stackCandidatePartsSetOfFirstLineForDividingSteps = new Stack<LDrawPart>();
        // Pushing in reverse means Pop returns parts in the sorted order, so the first seed is the
        // first part in that order.
        for (int i = selectingPartsList.Count - 1; i >= 0; i--)
        {
            stackCandidatePartsSetOfFirstLineForDividingSteps.Push(selectingPartsList[i]);
        }

        // Working state shared across iterations. currentStepList is the group being filled,
        // alreadyHandledPartSet marks parts already placed in a group, and divideKeyParts stacks
        // key parts deferred while a nested one is resolved.
        List<LDrawPart> currentStepList = null;
        HashSet<LDrawPart> alreadyHandledPartSet = new HashSet<LDrawPart>();
        Stack<LDrawPart> divideKeyParts = new Stack<LDrawPart>();

        // A divide key part is a bottom-line part that has an unhandled "ignored" connected part.
        // It is placed only after that connected part's chain has been handled, and the group
        // closes right after it.
        LDrawPart currentDivideKeyPart = null;

        int launchCount = 0;
        // When true, the next iteration recomputes the bottom line from all candidates. When
        // false, it keeps the single part chosen by the key-part detour.
        bool lastStepWasDivideKeyPart_OrNotAtAll = true;
        int maximumIterations = 60;
        double startTime = Time.realtimeSinceStartupAsDouble;
        // The loop ends when the seed stack is empty or after 60 seconds of real time, measured
        // with realtimeSinceStartupAsDouble even though the variable is named maximumIterations.
        while (stackCandidatePartsSetOfFirstLineForDividingSteps.Count != 0 && Time.realtimeSinceStartupAsDouble - startTime < maximumIterations)
        {
            launchCount++;
            bool stepOrAddedToExistingStep = false;
            // With no pending candidates, the next unhandled seed starts a new chain. Seeds that
            // were already placed through connections are skipped.
            if (candidatePartsSetOfBottomLine.Count == 0)
            {
                LDrawPart popedPart = stackCandidatePartsSetOfFirstLineForDividingSteps.Pop();
                if (alreadyHandledPartSet.Contains(popedPart))
                {
                    continue;
                }

                candidatePartsSetOfBottomLine.Add(popedPart);
                stepOrAddedToExistingStep = true;
                lastStepWasDivideKeyPart_OrNotAtAll = true;
            }

            // get bottom most parts (with the same y level).
            if (lastStepWasDivideKeyPart_OrNotAtAll)
            {
                // The bottom line is every candidate whose corner y matches the largest candidate
                // y under FastCompare. For example, candidates at y = 24, 24 and 0 give a bottom
                // line of the two parts at 24.
                currentPartsListInBottomLine.Clear();
                float maxBottom = float.MinValue;
                foreach (LDrawPart tempPart in candidatePartsSetOfBottomLine)
                {
                    maxBottom = Mathf.Max(maxBottom, tempPart.getRightBottomFarCorner().y);
                }
                foreach (LDrawPart candidatePart in candidatePartsSetOfBottomLine)
                {
                    if (currentPartsListInBottomLine.Contains(candidatePart) == false)
                    {
                        if (Vertex.FastCompare(candidatePart.getRightBottomFarCorner().y, maxBottom, 1) == 0)
                        {
                            currentPartsListInBottomLine.Add(candidatePart);
                        }
                    }
                }

                // In step mode each fresh bottom line opens a new group unless a key part is
                // pending. An empty current group is reused instead of adding another empty one.
                if (divideIntoSteps && currentDivideKeyPart == null)
                {
                    if (currentStepList == null || currentStepList.Count != 0)
                    {
                        currentStepList = new List<LDrawPart>();
                        dividedPartsList.Add(currentStepList);
                    }
                }
            }

            // tempList gathers valid connected parts, which become the next candidates.
            // divideKeyPartsCandidates maps a bottom-line part to one blocking ignored part.
            List<LDrawPart> tempList = new List<LDrawPart>();
            Dictionary<LDrawPart, LDrawPart> divideKeyPartsCandidates = new Dictionary<LDrawPart, LDrawPart>();
            foreach (LDrawPart tempPart_inner in currentPartsListInBottomLine)
            {
                // The connectivity tool splits each bottom part's direct neighbours into valid and
                // ignored lists, depending on the camera inversion.
                ConnectivityTool.Instance.getDirectlyConnectedParts(tempPart_inner, isCameraInversed, out List<LDrawPart> validDirectlyConnectedParts, out List<LDrawPart> ignoredDirectlyConnectedParts);

                for (int i = 0; i < validDirectlyConnectedParts.Count; i++)
                {
                    if (!tempList.Contains(validDirectlyConnectedParts[i]))
                    {
                        tempList.Add(validDirectlyConnectedParts[i]);
                    }
                }

                // Only the first ignored neighbour that passes every filter is recorded for a
                // given bottom part, because of the break that follows the Add.
                for (int i = 0; i < ignoredDirectlyConnectedParts.Count; i++)
                {
                    LDrawPart currentIgnoredPart = ignoredDirectlyConnectedParts[i];
                    if (alreadyHandledPartSet.Contains(currentIgnoredPart))
                    {
                        continue;
                    }

                    if (currentPartsListInBottomLine.Contains(currentIgnoredPart))
                    {
                        continue;
                    }

                    if (divideKeyParts.Contains(currentIgnoredPart))
                    {
                        continue;
                    }

                    if (currentDivideKeyPart == currentIgnoredPart)
                    {
                        continue;
                    }

                    if (candidatePartsSetOfBottomLine.Contains(currentIgnoredPart))
                    {
                        continue;
                    }

                    // Each bottom-line part appears only once in its list, because of the Contains
                    // check when it was added, so this Add never meets a duplicate key.
                    divideKeyPartsCandidates.Add(tempPart_inner, currentIgnoredPart);
                    break;
                }
            }
            // Neighbours already placed or already on the current bottom line are dropped from the
            // next candidates.
            tempList.RemoveAll(tempPart_inner =>
            {
                // already included.
                if (alreadyHandledPartSet.Contains(tempPart_inner))
                {
                    return true;
                }

                if (currentPartsListInBottomLine.Contains(tempPart_inner))
                {
                    return true;
                }

                return false;
            });

            // The pending key part is finished once it is back on the bottom line and no ignored
            // neighbour of its own is still outstanding.
            bool previousDivideKeyPartHandled = false;
            if (currentDivideKeyPart != null)
            {
                if (currentPartsListInBottomLine.Contains(currentDivideKeyPart))
                {
                    if (divideKeyPartsCandidates.ContainsKey(currentDivideKeyPart) == false)
                    {
                        previousDivideKeyPartHandled = true;
                    }
                }
            }

            // The finished key part closes its group: it is appended last, a fresh group is
            // opened, and the previous deferred key part, if any, becomes current.
            if (previousDivideKeyPartHandled)
            {
                currentStepList.Add(currentDivideKeyPart);
                alreadyHandledPartSet.Add(currentDivideKeyPart);

                currentStepList = new List<LDrawPart>();
                dividedPartsList.Add(currentStepList);

                candidatePartsSetOfBottomLine.Remove(currentDivideKeyPart);
                if (divideKeyParts.Count != 0)
                {
                    currentDivideKeyPart = divideKeyParts.Pop();
                }
                else
                {
                    currentDivideKeyPart = null;
                }

                lastStepWasDivideKeyPart_OrNotAtAll = true;
            }

            if (divideKeyPartsCandidates.Count != 0)
            {
                LDrawPart tempPart = null;

                // A pending key part that still has a blocker keeps priority. Otherwise the first
                // entry in the dictionary is used.
                if (currentDivideKeyPart != null && divideKeyPartsCandidates.ContainsKey(currentDivideKeyPart))
                {
                    tempPart = currentDivideKeyPart;
                }
                else
                {
                    foreach (LDrawPart tempDirectlyConnectedPart in divideKeyPartsCandidates.Keys)
                    {
                        tempPart = tempDirectlyConnectedPart;
                        break;
                    }

                    if (currentDivideKeyPart == null || divideKeyPartsCandidates.ContainsKey(currentDivideKeyPart) == false)
                    {
                        // A new key part is adopted only right after a bottom-line recompute. Any
                        // older key part is pushed so it resumes after this one, and a new group
                        // starts for the detour.
                        if (lastStepWasDivideKeyPart_OrNotAtAll)
                        {
                            // should be stacked up.
                            if (currentDivideKeyPart != null)
                            {
                                divideKeyParts.Push(currentDivideKeyPart);
                            }

                            currentDivideKeyPart = tempPart;

                            if (currentStepList is null || currentStepList.Count != 0)
                            {
                                currentStepList = new List<LDrawPart>();
                                dividedPartsList.Add(currentStepList);
                            }
                        }
                    }
                }

                // The detour: the blocking ignored part becomes both a candidate and the whole
                // bottom line, so the next iteration expands from it before the key part is
                // placed.
                candidatePartsSetOfBottomLine.Add(divideKeyPartsCandidates[tempPart]);

                currentPartsListInBottomLine.Clear();
                currentPartsListInBottomLine.Add(divideKeyPartsCandidates[tempPart]);

                lastStepWasDivideKeyPart_OrNotAtAll = false;
            }
            else
            {
                // No blockers: every unplaced bottom-line part goes into the current group and
                // leaves the candidate set.
                lastStepWasDivideKeyPart_OrNotAtAll = true;

                // add steps.
                if (stepOrAddedToExistingStep)
                {
                    // A freshly seeded chain starts its own group, which keeps disconnected
                    // clusters apart even when divideIntoSteps is false.
                    if (currentStepList is null || currentStepList.Count != 0)
                    {
                        currentStepList = new List<LDrawPart>();
                        dividedPartsList.Add(currentStepList);
                    }
                }

                // clear candidates.
                foreach (LDrawPart tempPart in currentPartsListInBottomLine)
                {
                    // Parts already placed are not added twice but are still removed from the
                    // candidates, so they cannot be processed again.
                    if (alreadyHandledPartSet.Contains(tempPart) == false)
                    {
                        currentStepList.Add(tempPart);
                        alreadyHandledPartSet.Add(tempPart);
                    }
                    candidatePartsSetOfBottomLine.Remove(tempPart);
                }
            }

            // Valid neighbours not yet in the candidate set are added to it, so the sweep moves
            // upward through connections.
            tempList.RemoveAll(tempPart =>
            {
                return candidatePartsSetOfBottomLine.Contains(tempPart);
            });
            if (tempList.Count != 0)
            {
                foreach (LDrawPart tempPart in tempList)
                {
                    candidatePartsSetOfBottomLine.Add(tempPart);
                }
            }
        }

        // attach steps if divideIntoSteps.
        if (divideIntoSteps)
        {
            // Chunking pass: each non-empty group is cut while it holds at least twice
            // numOfPartsInAStep parts. For example, with 5 parts per step a group of 12 becomes a
            // chunk of 5 plus a remainder of 7. A group of 9 stays whole.
            List<List<LDrawPart>> divideIntoChunksList = new List<List<LDrawPart>>();
            for (int outerCount = 0; outerCount < dividedPartsList.Count; outerCount++)
            {
                if (dividedPartsList[outerCount].Count == 0)
                {
                    continue;
                }

                while (dividedPartsList[outerCount].Count >= numOfPartsInAStep * 2)
                {
                    {
                        LDrawPart startPart = dividedPartsList[outerCount][0];
                        // Before each cut the group is re-sorted by distance from its current
                        // first part, so each chunk is that part plus its nearest neighbours.
                        // Distance differences are cast to int, so differences under one unit
                        // compare as equal.
                        dividedPartsList[outerCount].Sort((LDrawPart x, LDrawPart y) => (int)((startPart.Position - x.Position).magnitude - (startPart.Position - y.Position).magnitude));
                    }

                    List<LDrawPart> partsInDividedStep = dividedPartsList[outerCount].GetRange(0, numOfPartsInAStep);
                    dividedPartsList[outerCount].RemoveRange(0, numOfPartsInAStep);
                    divideIntoChunksList.Add(partsInDividedStep);
                }

                // The remainder, always fewer than twice numOfPartsInAStep, becomes a group of its
                // own.
                divideIntoChunksList.Add(dividedPartsList[outerCount]);
            }
            dividedPartsList = divideIntoChunksList;
        }

        return dividedPartsList;
    }

    /// <summary>
    /// Depth-first variant. Each unhandled popped part starts its own single-part group, and its
    /// unhandled upward-connected neighbours form the next group and are pushed so they are
    /// expanded next.
    /// </summary>
    private void HandleDividedIntoSteps_BottomUpWithConnection_DF()
    {
        if (SelectionManager.Instance.SelectingCount == 0)
        {
            return;
        }

        bool isCameraInversed = Ins_StepEditor_Viewport.Current.ViewportCameraRig.OrbitControl.m_isInverted;

        List<List<LDrawPart>> dividedPartsList = new List<List<LDrawPart>>();
        List<LDrawPart> selectingPartsList = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        // Same seed ordering as DivideIntoSteps_ChunkByDownwardConnection: larger y first without
        // inversion and every direction reversed with it.
        selectingPartsList.Sort(delegate (LDrawPart x, LDrawPart y)
        {
            int compare = 0;
            if (isCameraInversed == false)
            {
                //// y
                compare = -Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y, 1);
                if (compare != 0)
                {
                    return compare;
                }

                //// x
                compare = Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1);
                if (compare != 0)
                {
                    return compare;
                }

                //// z
                return Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1);
            }
            else
            {
                //// y
                compare = Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y, 1);
                if (compare != 0)
                {
                    return compare;
                }

                //// x
                compare = -Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1);
                if (compare != 0)
                {
                    return compare;
                }

                //// z
                return -Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1);
            }
        });
        ConnectivityTool.Instance.RebuildAll(selectingPartsList);

        // Pushed in reverse so Pop follows the sorted order.
        Stack<LDrawPart> dividedPartsStack = new Stack<LDrawPart>();
        for (int i = selectingPartsList.Count - 1; i >= 0; i--)
        {
            dividedPartsStack.Push(selectingPartsList[i]);
        }

        LDrawPart popedPart;
        List<LDrawPart> subStepList = new List<LDrawPart>();

        HashSet<LDrawPart> alreadyHandledList = new HashSet<LDrawPart>();


        while (dividedPartsStack.Count != 0)
        {
            popedPart = dividedPartsStack.Pop();


            // A part reached earlier through a connection is already handled, so it is expanded
            // without opening another group.
            if (alreadyHandledList.Contains(popedPart) == false)
            {
                dividedPartsList.Add(new List<LDrawPart>() { popedPart });
                alreadyHandledList.Add(popedPart);
                subStepList = new List<LDrawPart>();
            }

            // Only parts connected upward, given the camera inversion, are followed, so each group
            // lies above the part it came from.
            List<LDrawPart> directlyConnectedParts = new List<LDrawPart>(ConnectivityTool.Instance.getDirectlyConnectedPartsWithOnlyUpward(popedPart, isCameraInversed));
            if (directlyConnectedParts != null && directlyConnectedParts.Count != 0)
            {
                directlyConnectedParts.RemoveAll((LDrawPart tempPart) => {
                    if (alreadyHandledList.Contains(tempPart))
                    {
                        return true;
                    }
                    return false;
                });
                // Neighbours are ordered smaller y first without inversion and fully reversed with
                // it. Because they are pushed in this order, the last of them is expanded first.
                directlyConnectedParts.Sort(delegate (LDrawPart x, LDrawPart y)
                {
                    int compare = 0;
                    if (isCameraInversed == false)
                    {
                        // y
                        compare = Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y, 1);
                        if (compare != 0)
                        {
                            return compare;
                        }

                        //// x
                        compare = Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1);
                        if (compare != 0)
                        {
                            return compare;
                        }

                        //// z
                        return Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1);
                    }
                    else
                    {
                        //// y
                        compare = -Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y, 1);
                        if (compare != 0)
                        {
                            return compare;
                        }

                        //// x
                        compare = -Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1);
                        if (compare != 0)
                        {
                            return compare;
                        }

                        //// z
                        return -Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1);
                    }
                });
                Debug.Log("directlyConnectedParts_" + dividedPartsList.Count.ToString() + ": " + directlyConnectedParts.Count.ToString());
                // Each part is marked handled as it is pushed, so no part can land in two groups.
                if (directlyConnectedParts.Count != 0)
                {
                    subStepList.AddRange(directlyConnectedParts);
                    foreach (LDrawPart tempPart in directlyConnectedParts)
                    {
                        alreadyHandledList.Add(tempPart);
                        dividedPartsStack.Push(tempPart);
                    }
                    dividedPartsList.Add(subStepList);
                    subStepList = new List<LDrawPart>();
                }
            }
        }

        GenerateSteps(dividedPartsList);
    }

    /// <summary>
    /// Layering variant. Parts are grouped purely by the y of their left-top-near corner, without
    /// connectivity. Each pass takes every remaining part whose top y matches the largest remaining
    /// top y.
    /// </summary>
    private void HandleDividedIntoSteps_BottomUp()
    {
        if (SelectionManager.Instance.SelectingCount == 0)
        {
            return;
        }

        bool isCameraInversed = Ins_StepEditor_Viewport.Current.ViewportCameraRig.OrbitControl.m_isInverted;

        List<List<LDrawPart>> dividedPartsList = new List<List<LDrawPart>>();
        List<LDrawPart> selectingPartsList = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        selectingPartsList.Sort(delegate (LDrawPart x, LDrawPart y)
        {
            int compare = 0;
            if (isCameraInversed == false)
            {
                // y
                compare = -Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y, 1);
                if (compare != 0)
                {
                    return compare;
                }

                // x
                compare = Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1);
                if (compare != 0)
                {
                    return compare;
                }

                // z
                return Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1);
            }
            else
            {
                // y
                compare = Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y, 1);
                if (compare != 0)
                {
                    return compare;
                }

                // x
                compare = -Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1);
                if (compare != 0)
                {
                    return compare;
                }

                // z
                return -Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1);
            }
        });

        List<LDrawPart> tempList = new List<LDrawPart>();


        List<LDrawPart> datas = new List<LDrawPart>();
        datas.AddRange(selectingPartsList);
        HashSet<LDrawPart> alreadyDividedList = new HashSet<LDrawPart>();

        // Parts placed in an earlier pass are removed at the top of each pass, and the loop ends
        // once none remain.
        while (datas.Count != 0)
        {
            datas.RemoveAll((LDrawPart tempPart) => {
                if (alreadyDividedList.Contains(tempPart))
                {
                    return true;
                }
                return false;
            });

            if (datas.Count != 0)
            {
                tempList = new List<LDrawPart>();

                // For example, top y values of 0, 0 and -24 give a first group of the two parts at
                // 0 and then a group of the part at -24.
                float highest = datas[0].getLeftTopNearCorner().y;
                foreach (LDrawPart tempPart in datas)
                {
                    highest = Mathf.Max(highest, tempPart.getLeftTopNearCorner().y);
                }

                // Members keep the order from the sort above, since they are taken from datas in
                // order.
                foreach (LDrawPart tempPart in datas)
                {
                    if (Vertex.FastCompare(tempPart.getLeftTopNearCorner().y, highest, 1) == 0)
                    {
                        tempList.Add(tempPart);
                        alreadyDividedList.Add(tempPart);
                    }
                }

                dividedPartsList.Add(tempList);
            }
        }

        GenerateSteps(dividedPartsList);
    }

    /// <summary>
    /// Cuts the sorted selection into consecutive groups of 5 in selection order, without geometry.
    /// For example, 12 parts give groups of 5, 5 and 2.
    /// </summary>
    private void HandleDividedIntoSteps_Simple5()
    {
        if (SelectionManager.Instance.SelectingCount == 0)
        {
            return;
        }

        List<List<LDrawPart>> dividedPartsList = new List<List<LDrawPart>>();

        List<LDrawPart> selectingList = SelectionManager.Instance.SortedSelectingList;
        List<LDrawPart> partList = new List<LDrawPart>();
        for (int i = 0; i < selectingList.Count; i++)
        {
            partList.Add(selectingList[i]);

            // The index check flushes the last, shorter group; when the count is a multiple of 5
            // the equality check has already flushed it.
            if (partList.Count == 5 || i == selectingList.Count - 1)
            {
                dividedPartsList.Add(partList);
                partList = new List<LDrawPart>();
            }
        }

        GenerateSteps(dividedPartsList);
    }

    /// <param name="dividedPartsList">Divided parts list</param>
    private void GenerateSteps(List<List<LDrawPart>> dividedPartsList)
    {
        // Nothing is generated without a current step or with an empty group list. Otherwise the
        // groups are passed in order to the wrapper's DivideSteps with its flag set to true.
        LDrawStep currentStep = Ins_StepEditor.Current.CurrentStep;
        if (currentStep is null)
        {
            return;
        }

        if (dividedPartsList.Count == 0)
        {
            return;
        }

        BelleMexWrapper.Instance.DivideSteps(currentStep, dividedPartsList, true);
    }

    /// <summary>
    /// Needs at least two selected parts. The active model is set first so the wrapper builds the
    /// submodel in the model shown in the editor.
    /// </summary>
    public void HandleCreateASubModel()
    {
        if (SelectionManager.Instance.SelectingCount > 1)
        {
            Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
            BelleMexWrapper.Instance.createSubmodel(SelectionManager.Instance.SortedSelectingList);
        }
    }

    /// <summary>
    /// Acts only when exactly one part is selected and that part's model is a user-level submodel,
    /// the same condition that makes the button visible.
    /// </summary>
    public void HandlePartsOutASubModel()
    {
        if (SelectionManager.Instance.SelectingCount == 1 && SelectionManager.Instance.SelectingList[0].Model.IsUserLevelSubModel)
        {
            Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
            // The current Shift key state is passed through as the third argument.
            BelleMexWrapper.Instance.partsOutSubmodel(SelectionManager.Instance.SelectingList[0], false, Ins_KeyboardShortCutManager.IsShift, true);
            SelectionManager.Instance.clearSelection();
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }
    }

    /// <summary>
    /// Runs in two stages: the first sets buttons by whether anything is selected, and the second
    /// overrides them by whether at least two are selected. Net result: with 0 selected the insert
    /// buttons are disabled and everything but sortBy is hidden. With 1 selected only the insert
    /// buttons, sortBy and possibly parts-out are available. With 2 or more, create, divide and
    /// merge or link appear depending on what is selected.
    /// </summary>
    private void HandleSelectingBricksChanged()
    {
        if (SelectionManager.Instance.SelectingCount == 0)
        {
            if (m_InsertToPrev != null)
            {
                // Disabling the colour state alone does not stop clicks, so the BoxCollider is
                // also turned off below.
                m_InsertToPrev.SetState(SBButtonColor.State.Disabled, false);
            }
            if (m_InsertToNext != null)
            {
                m_InsertToNext.SetState(SBButtonColor.State.Disabled, false);
            }

            if (m_InsertToPrev != null)
            {
                m_InsertToPrev.GetComponent<BoxCollider>().enabled = false;
            }
            if (m_InsertToNext != null)
            {
                m_InsertToNext.GetComponent<BoxCollider>().enabled = false;
            }
            if (m_CreateSubModel != null)
            {
                m_CreateSubModel.gameObject.SetActive(false);
            }
            if (m_PartsOutASubModel != null)
            {
                m_PartsOutASubModel.gameObject.SetActive(false);
            }
            if (m_DivideIntoSteps != null)
            {
                m_DivideIntoSteps.gameObject.SetActive(false);
            }
            if (m_DivideIntoStepsChunk != null)
            {
                m_DivideIntoStepsChunk.gameObject.SetActive(false);
            }
        }
        else
        {
            if (m_InsertToPrev != null)
            {
                m_InsertToPrev.SetState(SBButtonColor.State.Normal, true);
                m_InsertToPrev.GetComponent<BoxCollider>().enabled = true;
            }
            if (m_InsertToNext != null)
            {
                m_InsertToNext.SetState(SBButtonColor.State.Normal, true);
                m_InsertToNext.GetComponent<BoxCollider>().enabled = true;
            }
            if (m_CreateSubModel != null)
            {
                m_CreateSubModel.gameObject.SetActive(true);
            }
            if (m_PartsOutASubModel != null)
            {
                m_PartsOutASubModel.gameObject.SetActive(true);
            }
            if (m_DivideIntoSteps != null)
            {
                m_DivideIntoSteps.gameObject.SetActive(false);
            }
            if (m_DivideIntoStepsChunk != null)
            {
                m_DivideIntoStepsChunk.gameObject.SetActive(false);
            }
        }

        // Also covers the empty case, so from here on the second stage decides the final
        // visibility of create, parts-out, divide, link, sortBy and merge.
        if (!(SelectionManager.Instance.SelectingCount >= 2))
        {
            if (m_CreateSubModel != null)
            {
                m_CreateSubModel.gameObject.SetActive(false);
            }
            if (m_PartsOutASubModel != null)
            {
                // Parts-out is offered only for a single selected part whose model is non-null and
                // a user-level submodel.
                m_PartsOutASubModel.gameObject.SetActive(SelectionManager.Instance.SelectingCount == 1 && SelectionManager.Instance.SelectingList[0].Model != null && SelectionManager.Instance.SelectingList[0].Model.IsUserLevelSubModel);
            }
            if (m_DivideIntoSteps != null)
            {
                m_DivideIntoSteps.gameObject.SetActive(false);
            }
            if (m_DivideIntoStepsChunk != null)
            {
                m_DivideIntoStepsChunk.gameObject.SetActive(false);
            }
            if (m_LinkSubmodels != null)
            {
                m_LinkSubmodels.gameObject.SetActive(false);
            }
            if (sortBy != null)
            {
                sortBy.SetActive(true);
            }
            if (_mergeIntoSubmodelButton)
            {
                _mergeIntoSubmodelButton.gameObject.SetActive(false);
            }
        }
        else
        {
            if (m_CreateSubModel != null)
            {
                m_CreateSubModel.gameObject.SetActive(true);
            }
            if (m_PartsOutASubModel != null)
            {
                m_PartsOutASubModel.gameObject.SetActive(false);
            }
            if (m_DivideIntoSteps != null)
            {
                m_DivideIntoSteps.gameObject.SetActive(true);
            }
            if (m_LinkSubmodels != null)
            {
                m_LinkSubmodels.gameObject.SetActive(true);
            }

            // True only when every selected part belongs to a user-level submodel and at least one
            // of those models differs from the first part's. For example, parts in submodels S1,
            // S1 and S2 give true. Any part outside a user-level submodel forces false.
            bool isAcrossContainers = false;
            for (int c = 0; c < SelectionManager.Instance.SelectingCount; c++)
            {
                if (SelectionManager.Instance.SelectingList[0].Model != SelectionManager.Instance.SelectingList[c].Model)
                {
                    isAcrossContainers = true;
                }

                if (SelectionManager.Instance.SelectingList[c].Model == null || SelectionManager.Instance.SelectingList[c].Model.IsUserLevelSubModel == false)
                {
                    isAcrossContainers = false;
                    break;
                }
            }

            // The linking button shown a few lines above is hidden again here unless the selection
            // spans more than one submodel.
            if (m_LinkSubmodels != null)
            {
                m_LinkSubmodels.gameObject.SetActive(isAcrossContainers);
            }
            if (sortBy != null)
            {
                sortBy.SetActive(false);
            }

            if (_mergeIntoSubmodelButton)
            {
                // Exactly one selected part must belong to a user-level submodel to serve as the
                // merge target.
                _mergeIntoSubmodelButton.gameObject.SetActive(SelectionManager.Instance.SelectingList.Count(p => p.Model.IsUserLevelSubModel) == 1);
            }
        }
    }

    /// <summary>
    /// Static entry points let the button callbacks choose between moving into an existing step and
    /// inserting a new one.
    /// </summary>
    public static void _MoveSelectingBrickToPrevStep()
    {
        MoveSelectingBrickToPrevStep(false);
    }

    public static void _InsertToPrev()
    {
        MoveSelectingBrickToPrevStep(true);
    }

    public static void _InsertToNext()
    {
        MoveSelectingBrickToNextStep(true);
    }

    /// <summary>
    /// Moves the selected parts into the previous step. When addToNewStep is true, or the current
    /// step is the first, a new step holding them is inserted at the current index, just before the
    /// current step.
    /// </summary>
    public static void MoveSelectingBrickToPrevStep(bool addToNewStep = false)
    {
        Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
        if (SelectionManager.Instance.SelectingCount > 0)
        {
            LDrawStep step = Ins_StepEditor.Current.CurrentStep;
            if (step != null)
            {
                int stepIndex = step.ParentModel.Steps.IndexOf(step);
                LDrawStep prevStep = null;
                // Step 0 has no previous step, so the parts always go into a new step inserted at
                // index 0.
                if (stepIndex == 0)
                {
                    addToNewStep = true;
                }
                else if (addToNewStep == false)
                {
                    prevStep = step.ParentModel.Steps[stepIndex - 1];
                }

                if (addToNewStep)
                {
                    AddStepWithSelectedBricks(stepIndex);
                    return;
                }

                MoveSelectedBricksToStep(prevStep);
            }
        }
    }

    private void _MoveSelectingBrickToNextStep()
    {
        MoveSelectingBrickToNextStep(false);
    }

    /// <summary>
    /// Mirror of MoveSelectingBrickToPrevStep. On the last step, or when addToNewStep is true, a
    /// new step is inserted at stepIndex + 1, right after the current step. The active model is set
    /// only on that path, inside AddStepWithSelectedBricks.
    /// </summary>
    public static void MoveSelectingBrickToNextStep(bool addToNewStep = false)
    {
        if (SelectionManager.Instance.SelectingCount > 0)
        {
            LDrawStep step = Ins_StepEditor.Current.CurrentStep;
            if (step != null)
            {
                int stepIndex = step.ParentModel.Steps.IndexOf(step);
                LDrawStep nextStep = null;
                if (stepIndex == step.ParentModel.Steps.Count - 1)
                {
                    addToNewStep = true;
                }
                else
                {
                    nextStep = step.ParentModel.Steps[stepIndex + 1];
                }

                if (addToNewStep)
                {
                    AddStepWithSelectedBricks(stepIndex + 1);
                    return;
                }

                MoveSelectedBricksToStep(nextStep);
            }
        }
    }

    /// <summary>
    /// Inserts a new step at index in the current step's parent model, filled with the selected
    /// parts in sorted order. The active model is taken from the current step rather than from the
    /// editor.
    /// </summary>
    public static void AddStepWithSelectedBricks(int index)
    {
        Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.CurrentStep.ParentModel;

        List<LDrawPart> parts = new List<LDrawPart>();
        // The selection is copied into a new list, so clearing the selection afterwards cannot
        // affect the list handed to insertStepWithBricks.
        parts.AddRange(SelectionManager.Instance.SortedSelectingList);

        BelleMexWrapper.Instance.insertStepWithBricks(index, parts);

        SelectionManager.Instance.clearSelection();
        // The selection is cleared only after the insert and before the editor is notified to
        // refresh.
        Ins_StepEditor.Current.NotifyCurrentStepModified();
    }

    /// <summary>
    /// Rebuilds the target step's part list as its existing parts followed by the selected parts in
    /// sorted order, then passes it to updateStepInfo. step must be non-null.
    /// </summary>
    public static void MoveSelectedBricksToStep(LDrawStep step)
    {
        List<LDrawPart> partsList = new List<LDrawPart>();
        // Only sub-primitives that are LDrawPart are collected, so other primitive types are left
        // out of the list passed to updateStepInfo.
        foreach (LDrawPrimitive primitive in step.SubPrimitives)
        {
            if (primitive is LDrawPart)
            {
                partsList.Add(primitive as LDrawPart);
            }
        }
        partsList.AddRange(SelectionManager.Instance.SortedSelectingList);

        BelleMexWrapper.Instance.updateStepInfo(step, partsList);

        SelectionManager.Instance.clearSelection();
        Ins_StepEditor.Current.NotifyCurrentStepModified();
    }

    /// <summary>
    /// Turns each group into a step and returns the steps in group order. If the selection does not
    /// cover every sub-primitive of currentStep, every group gets a new step. Otherwise the first
    /// group stays in currentStep and only the later groups get new steps.
    /// </summary>
    public static List<LDrawStep> DivideSteps(LDrawStep currentStep, List<List<LDrawPart>> dividedPartsList)
    {
        List<LDrawStep> steps = new List<LDrawStep>();

        // Has left parts.
        bool hasLeftParts = currentStep.SubPrimitives.Count != SelectionManager.Instance.SelectingCount;

        // New steps go right after the current step and after each other. For example, with
        // current index 3, parts left over and three groups, the new steps land at 4, 5 and 6.
        // With no parts left over, currentStep keeps group 0 and groups 1 and 2 go to 4 and 5.
        int currentStepIndex = currentStep.ParentModel.Steps.IndexOf(currentStep);
        for (int outerCount = 0; outerCount < dividedPartsList.Count; outerCount++)
        {
            if (outerCount == 0)
            {
                // When the whole step was selected, currentStep stands for the first group. Its
                // contents are not rewritten, and it is added to the result as is.
                if (hasLeftParts == false)
                {
                    steps.Add(currentStep);
                    continue;
                }
            }

            LDrawStep step = new LDrawStep();
            BelleMexWrapper.Instance.insertStep(++currentStepIndex, step, false, true);

            BelleMexWrapper.Instance.updateStepInfo(step, dividedPartsList[outerCount], false);
            steps.Add(step);
        }

        // Clears the selection once all steps are inserted. The editor is notified only when one
        // exists, since this static method checks Ins_StepEditor.Current for null.
        SelectionManager.Instance.clearSelection();
        if (Ins_StepEditor.Current != null)
        {
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }


        return steps;
    }
}
