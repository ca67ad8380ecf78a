/*
 * Keeps, for each loaded LDraw file, a stack of the submodels the user has drilled into for
 * viewing, and moves that file's ActiveModel to match. Navigation either replaces the stack with a
 * full lineage, pushes one model, pops back to the parent, or clears the stack and returns to
 * SubModels[0], which serves as the main model. Initialize subscribes to the file service's
 * FileChanged event so each newly loaded file gets an empty stack, and Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using Script.Services;
using Zenject;

public class SubModelViewManager : IInitializable, IDisposable
{
    private readonly ILoadedFileService _loadedFileService;
    /// <summary>
    /// Keyed by file, so a file's history survives while another file is loaded.
    /// </summary>
    private readonly Dictionary<LDrawFile, Stack<LDrawModel>> _fileToViewingModelHistoryMap = new();
    public static SubModelViewManager Instance { get; private set; }
    /// <summary>
    /// Treats SubModels[0] as the main model, and needs a loaded file with at least one submodel.
    /// </summary>
    public bool IsViewingSubModel => _loadedFileService.LoadedFile.ActiveModel != _loadedFileService.LoadedFile.SubModels[0];

    public int HistoryCount
    {
        get
        {
            // A file without a stack counts as having no history.
            if (!_fileToViewingModelHistoryMap.TryGetValue(_loadedFileService.LoadedFile, out var historyMap))
            {
                return 0;
            }
            return historyMap.Count;
        }
    }

    private SubModelViewManager(ILoadedFileService loadedFileService)
    {
        _loadedFileService = loadedFileService;
        Instance = this;
    }

    public void Initialize()
    {
        _loadedFileService.FileChanged += OnFileChanged;
    }

    public void Dispose()
    {
        _loadedFileService.FileChanged -= OnFileChanged;
    }

    /// <summary>
    /// The history is cleared first, then the lineage is pushed in order so its last model ends up
    /// on top and becomes active. For [M1, M2, M3], M3 is shown and going back leads to M2. An
    /// empty array throws at the [^1] index after the history has already been cleared.
    /// </summary>
    public void ViewSubModel(LDrawModel[] viewedModelLineage)
    {
        ClearViewHistory(_loadedFileService.LoadedFile);
        if (!_fileToViewingModelHistoryMap.TryGetValue(_loadedFileService.LoadedFile, out var historyStack))
        {
            historyStack = new Stack<LDrawModel>();
            _fileToViewingModelHistoryMap.Add(_loadedFileService.LoadedFile, historyStack);
        }

        foreach (var viewedModel in viewedModelLineage)
        {
            historyStack.Push(viewedModel);
        }

        _loadedFileService.LoadedFile.ActiveModel = viewedModelLineage[^1];
    }

    /// <summary>
    /// Pushes onto the existing history, so repeated calls nest deeper and BackToParent undoes them
    /// one at a time.
    /// </summary>
    public void ViewSubModel(LDrawModel submodel)
    {
        if (!_fileToViewingModelHistoryMap.TryGetValue(_loadedFileService.LoadedFile, out var historyStack))
        {
            historyStack = new Stack<LDrawModel>();
            _fileToViewingModelHistoryMap.Add(_loadedFileService.LoadedFile, historyStack);
        }
        historyStack.Push(submodel);
        _loadedFileService.LoadedFile.ActiveModel = submodel;
    }

    /// <summary>
    /// With stack [M1, M2], this pops M2 and shows M1. With a single entry, the view returns to the
    /// main model and the stack is emptied. If the file has no stack, nothing changes.
    /// </summary>
    public void BackToParent()
    {
        if (_fileToViewingModelHistoryMap.TryGetValue(_loadedFileService.LoadedFile, out var historyStack))
        {
            if (historyStack.Count > 1)
            {
                historyStack.Pop();
                var previousSubmodel = historyStack.Peek();
                _loadedFileService.LoadedFile.ActiveModel = previousSubmodel;
            }
            else
            {
                ReturnToMainModel();
            }
        }
    }

    public void ReturnToMainModel()
    {
        ClearViewHistory(_loadedFileService.LoadedFile);
        _loadedFileService.LoadedFile.ActiveModel = _loadedFileService.LoadedFile.SubModels[0];
    }

    /// <summary>
    /// Adds a stack only when one is missing, so reloading a file seen before keeps its history.
    /// </summary>
    private void OnFileChanged()
    {
        if (_loadedFileService.LoadedFile != null && !_fileToViewingModelHistoryMap.ContainsKey(_loadedFileService.LoadedFile))
        {
            _fileToViewingModelHistoryMap[_loadedFileService.LoadedFile] = new Stack<LDrawModel>();
        }
    }

    private void ClearViewHistory(LDrawFile file)
    {
        if (_fileToViewingModelHistoryMap.TryGetValue(file, out var historyStack))
        {
            historyStack.Clear();
        }
    }
}
