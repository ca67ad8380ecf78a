/*
 * Holds per-tab state shared by the tab bar and other code: the ordered list of open files, the
 * current one, each file's step list collapsing history and export directory, and per-model sets
 * of hidden parts. Hiding or unhiding a part records it in the set of its step's model and,
 * recursively, in the set of every model that uses that model as a submodel. Closing a tab calls
 * unregisterHiddenParts to drop the file's sets. Instance is set in Initialize and cleared in
 * Dispose.
 */
using System.Collections.Generic;
using PartnerTool.LxfmlSupport.SelectionSets;
using Zenject;

public class TabbarManager : IInitializable, System.IDisposable
{
    private readonly ISelectionSetsService _selectionSetsService;
    
    /// <summary>
    /// Keyed by model, not by file, so a part hidden in a submodel is also listed under each parent
    /// model the recursion reaches.
    /// </summary>
    public Dictionary<LDrawModel, HashSet<LDrawPart>> tabbedHiddenSet = new Dictionary<LDrawModel, HashSet<LDrawPart>>();
    /// <summary>
    /// Tab order; the previous and next arrows and closing the current tab index into this list.
    /// </summary>
    public List<LDrawFile> tabbedLDrawFileList = new List<LDrawFile>();
    public Dictionary<LDrawFile, CollapsingInfoSet> tabbedLDrawFileStepListCollapsingHistory = new Dictionary<LDrawFile, CollapsingInfoSet>();
    public Dictionary<LDrawFile, string> tabbedLdrawFileToPovExportDir = new Dictionary<LDrawFile, string>();
    /// <summary>
    /// Kept in step by the tab bar; set to null once every tab is closed.
    /// </summary>
    public LDrawFile currentOpeningLDrawFile;
    
    public static TabbarManager Instance { get; private set; }

    public CollapsingInfoSet StepListCollapsingHistory
    {
        get
        {
            if (currentOpeningLDrawFile == null)
            {
                return null;
            }
            else if (tabbedLDrawFileStepListCollapsingHistory.ContainsKey(currentOpeningLDrawFile))
            {
                return tabbedLDrawFileStepListCollapsingHistory[currentOpeningLDrawFile];
            }
            return null;
        }
    }
    
    public List<LDrawFile> OpenedLDrawFileList
    {
        get { return tabbedLDrawFileList; }
    }

    public bool GetPovExportDir(LDrawFile ldrawFile, out string dir)
    {
        // On a miss, TryGetValue sets dir to null, overwriting the empty string.
        dir = "";
        if (tabbedLdrawFileToPovExportDir.TryGetValue(ldrawFile, out dir))
        {
            return true;
        }
        return false;
    }

    public void SetPovExportDir(LDrawFile ldrawFile, string dir)
    {
        tabbedLdrawFileToPovExportDir[ldrawFile] = dir;
    }

    public void saveBelleMexState()
    {
        if(currentOpeningLDrawFile == null)
        {
            return;
        }

        if(StepList.current == null)
        {
            return;
        }

        CollapsingInfoSet collaplseInfoSet;
        // Only the first save for a file stores the step list's history; later saves keep that
        // object, and nothing is stored while no step list exists.
        if (tabbedLDrawFileStepListCollapsingHistory.TryGetValue(currentOpeningLDrawFile, out collaplseInfoSet) == false)
        {
            if(StepList.current != null)
            {
                collaplseInfoSet = StepList.current.CollapsingHistoryForFile;
            }
            tabbedLDrawFileStepListCollapsingHistory.Add(currentOpeningLDrawFile, collaplseInfoSet);
        }


    }

    public int getNumberOfHiddenParts()
    {
        HashSet<LDrawPart> set;
        // Counts the set of the file's ActiveModel, whereas getHiddenListOfCurrentLDrawFile reads
        // the set of its first submodel.
        if (currentOpeningLDrawFile != null && currentOpeningLDrawFile.ActiveModel != null && tabbedHiddenSet.TryGetValue(currentOpeningLDrawFile.ActiveModel, out set))
        {
            return set.Count;
        }
        return 0;
    }

    public ICollection<LDrawPart> getHiddenListOfCurrentLDrawFile()
    {
        HashSet<LDrawPart> set;
        if(currentOpeningLDrawFile != null && currentOpeningLDrawFile.SubModels[0] != null && tabbedHiddenSet.TryGetValue(currentOpeningLDrawFile.SubModels[0], out set))
        {
            return set;
        }
        // A new empty list when nothing is recorded, so changes to it do not reach the sets.
        return new List<LDrawPart>();
    }

    public void registerHiddePartOnCurrentLDrawFile(LDrawPart part)
    {
        if (currentOpeningLDrawFile == null || currentOpeningLDrawFile.ActiveModel == null)
            return;

        // Parts without a parent step are not recorded.
        if (part.ParentStep != null)
            registerHiddePartTo(part.ParentStep.ParentModel, part);
    }

    void registerHiddePartTo(LDrawModel model, LDrawPart part)
    {
        if (model == null)
        {
            return;
        }

        HashSet<LDrawPart> set;
        if (tabbedHiddenSet.TryGetValue(model, out set) == false)
        {
            set = new HashSet<LDrawPart>();
            tabbedHiddenSet.Add(model, set);
        }
        // Adding the same part again has no effect, since the set ignores duplicates.
        set.Add(part);

        // Each part that places this model as a submodel leads up to the model holding that part's
        // step, so hiding a brick in submodel B also lists it under A when A contains B.
        foreach (var eachPart in model.SubscribedPartsSetForSubModel)
        {
            if (eachPart.ParentStep != null)
                registerHiddePartTo(eachPart.ParentStep.ParentModel, part);
        }
    }


    public void unregisterHiddenPartOnCurrentLDrawFile(LDrawPart part)
    {
        if (currentOpeningLDrawFile == null || currentOpeningLDrawFile.ActiveModel == null)
        {
            return;
        }

        if (part.ParentStep != null)
        {
            unregisterHiddenPartFromModel(part.ParentStep.ParentModel, part);
        }
    }

    void unregisterHiddenPartFromModel(LDrawModel model, LDrawPart part)
    {
        if (model == null)
        {
            return;
        }

        HashSet<LDrawPart> set;
        if (tabbedHiddenSet.TryGetValue(model, out set))
        {
            set.Remove(part);
        }

        // Removal climbs the same chain of parent models as registration.
        foreach (var eachPart in model.SubscribedPartsSetForSubModel)
        {
            if (eachPart.ParentStep != null)
                unregisterHiddenPartFromModel(eachPart.ParentStep.ParentModel, part);
        }
    }

    void unregisterHiddenPartFromModel(LDrawPart part)
    {
        if (part.ParentStep != null)
        {
            unregisterHiddenPartFromModel(part.ParentStep.ParentModel, part);
        }
    }


    public void registerHiddePartOnCurrentLDrawFile(ICollection<LDrawPart> parts)
    {
        if (currentOpeningLDrawFile == null || currentOpeningLDrawFile.ActiveModel == null)
        {
            return;
        }

        foreach (LDrawPart part in parts)
        {
            registerHiddePartOnCurrentLDrawFile(part);
        }
    }

    public void unregisterHiddenPartOnCurrentLDrawFile(ICollection<LDrawPart> parts)
    {
        if (currentOpeningLDrawFile == null || currentOpeningLDrawFile.ActiveModel == null)
        {
            return;
        }

        // Goes through the part-only overload, which skips the current-file check for each part.
        foreach (LDrawPart part in parts)
        {
            unregisterHiddenPartFromModel(part);
        }
    }

    public void unregisterHiddenParts(LDrawFile file)
    {
        // Removes the hidden sets of every submodel of the file.
        foreach (LDrawModel model in file.SubModels)
        {
            tabbedHiddenSet.Remove(model);
        }
    }

    public void Initialize()
    {
        Instance = this;
    }

    public void Dispose()
    {
        Instance = null;
    }
}
