using System;
using System.Collections.Generic;
using PriviNex.Studio.Common.Runtime;
using Script;
using Script.PriviNex.Analytics;
using Script.Services;
using UndoRedo;
using UnityEngine;
using Zenject;

/// <summary>
/// This service keeps a separate undo stack and redo stack for each loaded file, and swaps between
/// them when the loaded file changes.
/// </summary>
public class UndoRedoService : IContext, IUndoRedoService, IActionTrackingService, IInitializable, IDisposable
{
    const string LogTemplate = "UndoRedoService: {0}";
    const string UndoStackStateTemplate = "Undo Stack: {0}";
    
    private readonly LazyInject<ILoadedFileService> _loadedFileService;

    private readonly LazyInject<IStudioAnalyticsService> _studioAnalyticsService;

    /// <summary>
    /// the stack is for per brickplot state, users might expect "undo" to be applied differently when different tabs are active
    ///  hence the stack sits in each brickplot context
    /// </summary>
    private List<IUndoAction> _redoActionListForCurrentLoadedFile;

    /// <summary>
    /// The active undo stack of actions. This is up to date with the current undo/redo operation
    /// we're on, so it does not follow a chronological order.
    /// </summary>
    private List<IUndoAction> _undoActionListForCurrentLoadedFile;

    private readonly Dictionary<LDrawFile, List<IUndoAction>> _redoActionListMap;
    private readonly Dictionary<LDrawFile, List<IUndoAction>> _undoActionListMap;
    const string UndoStackEmptyState = "Empty";

    private readonly LazyInject<SelectionManager> _selectionManager;

    public event Action OnChanged;
    public event Action OnUndoRedo;

    public UndoRedoService(
        LazyInject<ILoadedFileService> loadedFileService,
        LazyInject<IStudioAnalyticsService> studioAnalyticsService,
        LazyInject<SelectionManager> selectionManager)
    {
        _undoActionListMap = new Dictionary<LDrawFile, List<IUndoAction>>();
        _redoActionListMap = new Dictionary<LDrawFile, List<IUndoAction>>();
        _loadedFileService = loadedFileService;
        _studioAnalyticsService = studioAnalyticsService;
        _selectionManager = selectionManager;
        Instance = this;
    }

    public static UndoRedoService Instance { get; private set; }
    
    public void Initialize()
    {
        _loadedFileService.Value.FileChanged += OnFileChanged; 
    }

    public void Dispose()
    {
        _loadedFileService.Value.FileChanged -= OnFileChanged; 
    }

    public bool IsUndoStackEmpty =>
        _undoActionListForCurrentLoadedFile == null || _undoActionListForCurrentLoadedFile.Count == 0;

    public bool IsRedoStackEmpty =>
        _redoActionListForCurrentLoadedFile == null || _redoActionListForCurrentLoadedFile.Count == 0;

    public void Clear()
    {
        // This only returns early if both lists are null. If exactly one is null, the Clear calls
        // below would throw.
        if (_undoActionListForCurrentLoadedFile == null && _redoActionListForCurrentLoadedFile == null)
        {
            return;
        }

        //we are not removing the LDrawFile from the map because we want the stacks to retain that file info
        _undoActionListForCurrentLoadedFile.Clear();
        _redoActionListForCurrentLoadedFile.Clear();
        OnChanged?.Invoke();
    }

    /// <summary>
    /// Adds an action to the undo stack.
    /// </summary>
    /// <param name="action">The action to add.</param>
    public void AddAction(IUndoAction action)
    {
        _studioAnalyticsService.Value.LogAction(action.GetType().ToString());

        var currentFile = _loadedFileService.Value.LoadedFile;
        
        // The stacks are created on first use for a file that OnFileChanged has not yet
        // registered.
        if (!_undoActionListMap.ContainsKey(currentFile))
        {
            _undoActionListForCurrentLoadedFile = new List<IUndoAction>();
            _redoActionListForCurrentLoadedFile = new List<IUndoAction>();
            _undoActionListMap.Add(currentFile, _undoActionListForCurrentLoadedFile);
            _redoActionListMap.Add(currentFile, _redoActionListForCurrentLoadedFile);
        }
        
        // During a paste drag, this action is chained to the one before it. Undo keeps popping
        // while the popped action is a sub action, and redo keeps going while the next entry is a
        // sub action.
        if (_selectionManager.Value.IsOnDraggingBrickByPaste)
        {
            //we mark it as a sub action to adding "addbrick/remove brick" to undo
            //this is required because paste trigger both actions and they are invoked subsequently
            action.IsSubAction = true;
        }
        _undoActionListForCurrentLoadedFile.Add(action);

        // Keep the stack at a maximum of 500 items.
        if (_undoActionListForCurrentLoadedFile.Count > 500)
        {
            // Once there are more than 500 entries, the oldest entry is dropped.
            _undoActionListForCurrentLoadedFile.RemoveAt(0);
        }

        // Clear the redo stack. Any action that's done invalidates the progress
        // made by undoing.
        _redoActionListForCurrentLoadedFile.Clear();
        
        if (_loadedFileService.Value.LoadedFile != null)
        {
            _loadedFileService.Value.LoadedFile.IsModified = true;
        }

        OnChanged?.Invoke();
    }

    /// <summary>
    /// For unifying undoing behavior and also taking manually dragging condition into account.
    /// A single Undo means an undo of all operation before manually dragging.
    /// </summary>
    public void Undo()
    {
        // While a brick is being dragged, undo only clears the selection. A drag that started from
        // a paste carries on into a real undo.
        if (_selectionManager.Value.IsOnDraggingBrick)
        {
            bool wasOnDraggingBrickAPasteType = _selectionManager.Value.IsOnDraggingBrickByPaste;
            //we are deselection so we don't proceed to undo as undoing is confusing while dragging something
            //exclude the case when we are dragging because of paste
            _selectionManager.Value.clearSelection();
            if (!wasOnDraggingBrickAPasteType)
            {
                return;
            }
        }

        if (_undoActionListForCurrentLoadedFile == null ||
            _undoActionListForCurrentLoadedFile.Count == 0)
        {
            return;
        }

        IUndoAction lastAction;
        do
        {
            lastAction = _undoActionListForCurrentLoadedFile[_undoActionListForCurrentLoadedFile.Count - 1];

            // List.Remove removes the first matching reference. If the same action instance
            // appears in the stack twice, the earlier copy is removed rather than the last one.
            _undoActionListForCurrentLoadedFile.Remove(lastAction);

            _redoActionListForCurrentLoadedFile.Add(lastAction);

            Debug.Log(lastAction);

            _studioAnalyticsService.Value.LogAction(lastAction.GetType().ToString());

            try
            {
                lastAction.undo();
            }
            catch (Exception e)
            {
                Debug.Log("Undo Fail: " + e);
                // A failed undo is left off both stacks, so it cannot be redone.
                _redoActionListForCurrentLoadedFile.Remove(lastAction);
            }
        } while (lastAction.IsSubAction && _undoActionListForCurrentLoadedFile.Count > 0);

        OnChanged?.Invoke();
        OnUndoRedo?.Invoke();
    }

    /// <summary>
    /// Unify Redoing behavior.
    /// </summary>
    public void Redo()
    {
        if (_redoActionListForCurrentLoadedFile == null || _redoActionListForCurrentLoadedFile.Count == 0)
        {
            return;
        }

        IUndoAction lastAction;

        do
        {
            lastAction = _redoActionListForCurrentLoadedFile[_redoActionListForCurrentLoadedFile.Count - 1];

            _redoActionListForCurrentLoadedFile.Remove(lastAction);

            _undoActionListForCurrentLoadedFile.Add(lastAction);

            Debug.Log(lastAction);

            _studioAnalyticsService.Value.LogAction(lastAction.GetType().ToString());

            try
            {
                lastAction.redo();
            }
            catch (Exception e)
            {
                Debug.Log("Redo Fail: " + e);
                // A failed redo is not put back on the undo stack.
                _undoActionListForCurrentLoadedFile.Remove(lastAction);
            }

            // The next redo candidate is checked before popping. Redo continues through the sub
            // actions that were chained onto the action just redone.
            lastAction = _redoActionListForCurrentLoadedFile.Count == 0
                ? null
                : _redoActionListForCurrentLoadedFile[_redoActionListForCurrentLoadedFile.Count - 1];
        } while (lastAction != null && lastAction.IsSubAction);

        OnChanged?.Invoke();
        OnUndoRedo?.Invoke();
    }

    /// <summary>
    ///  Remove the given UndoAction from the undo list.
    /// </summary>
    public void RemoveUndoAction(IUndoAction action)
    {
        if (action == null)
        {
            return;
        }

        if (_undoActionListForCurrentLoadedFile == null ||
            _undoActionListForCurrentLoadedFile.Count == 0)
        {
            return;
        }

        if (_undoActionListForCurrentLoadedFile.Contains(action))
        {
            _undoActionListForCurrentLoadedFile.Remove(action);
        }

        OnChanged?.Invoke();
    }
    
    public object GetContext()
    {
        if (_undoActionListForCurrentLoadedFile == null)
        {
            return string.Format(LogTemplate, string.Format(UndoStackStateTemplate, UndoStackEmptyState));
        }

        string logMsg;
        var undoStackSize = _undoActionListForCurrentLoadedFile.Count;
        // The context string shows up to the two most recent action type names, newest first. For
        // example, with three entries it reads "UndoRedoService: Undo Stack: C,B".
        if (undoStackSize >= 2)
        {
            logMsg = string.Format(UndoStackStateTemplate, 
                _undoActionListForCurrentLoadedFile[_undoActionListForCurrentLoadedFile.Count - 1].GetType().Name + "," +
                _undoActionListForCurrentLoadedFile[_undoActionListForCurrentLoadedFile.Count - 2].GetType().Name);
        }
        else if (undoStackSize == 1)
        {
            logMsg = string.Format(UndoStackStateTemplate, 
                _undoActionListForCurrentLoadedFile[_undoActionListForCurrentLoadedFile.Count - 1].GetType().Name);
        }
        else
        {
            logMsg = UndoStackEmptyState;
        }

        return string.Format(LogTemplate, logMsg);
    }

    private void OnFileChanged()
    {
        var loadedFile = _loadedFileService.Value.LoadedFile;
        if (loadedFile == null)
        {
            return;
        }

        //we try locating stack from map
        if (_undoActionListMap.TryGetValue(loadedFile, out var undoStack))
        {
            _undoActionListForCurrentLoadedFile = undoStack;
            // The redo map is indexed directly because the two maps always gain an entry for a
            // file together.
            _redoActionListForCurrentLoadedFile = _redoActionListMap[loadedFile];
            return;
        }

        //stack not found, we recreate
        _undoActionListForCurrentLoadedFile = new List<IUndoAction>();
        _redoActionListForCurrentLoadedFile = new List<IUndoAction>();
        _undoActionListMap.Add(loadedFile, _undoActionListForCurrentLoadedFile);
        _redoActionListMap.Add(loadedFile, _redoActionListForCurrentLoadedFile);
    }
}
