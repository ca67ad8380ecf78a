/*
 * Holds the currently loaded LDrawFile and relays its active-model events to this service's own
 * subscribers. SetLoadedFile detaches the handlers from any previous file before attaching them to
 * the new one, so no file relays twice, then raises FileChanged. ClearLoadedFile fires both
 * notifications and only then detaches and drops the file. The constructor publishes itself in the
 * static Instance, which Dispose resets to null.
 */
using Services;

using System;

using Studio.DataModel.BackendData;


namespace Script.Services
{
  /// <summary>Serves the information of currently loaded set</summary>
  public class LoadedFileService : ILoadedFileService, ILoadedFileServiceSetter, IDisposable
  {
    public LDrawFile LoadedFile { get; private set; }

    public event Action PrepareActiveModelChanged;
    public event Action PrepareActiveModelChangedComplete;
    /// <summary>
    /// A settable delegate rather than an event, so assigning it replaces every handler added
    /// before.
    /// </summary>
    public Action ActiveModelChanged { get; set; }
    public event Action FileChanged;

    public static LoadedFileService Instance;

    public LoadedFileService()
    {
      Instance = this;
    }

    public void SetLoadedFile(LDrawFile loadedFile)
    {
      // Clear old event listeners
      if (LoadedFile != null)
      {
        LoadedFile.OnActiveModelChanged -= NotifyActiveModelChanged;
        LoadedFile.OnPrepareActiveModelChanged -= NotifyPrepareForActiveModelChanged;
      }

      LoadedFile = loadedFile;

      // Passing null throws here, after LoadedFile was already set to null; ClearLoadedFile is the
      // way to unload.
      LoadedFile.OnPrepareActiveModelChanged += NotifyPrepareForActiveModelChanged;
      LoadedFile.OnActiveModelChanged += NotifyActiveModelChanged;

      FileChanged?.Invoke();
    }

    public void ClearLoadedFile()
    {
      if (LoadedFile == null)
      {
        return;
      }

      // Listeners are notified while LoadedFile still points at the old file.
      NotifyPrepareForActiveModelChanged();
      NotifyActiveModelChanged();
      LoadedFile.OnPrepareActiveModelChanged -= NotifyPrepareForActiveModelChanged;
      LoadedFile.OnActiveModelChanged -= NotifyActiveModelChanged;
      LoadedFile = null;
    }

    public void NotifyPrepareForActiveModelChanged()
    {
      // All prepare handlers run before any Complete handler.
      PrepareActiveModelChanged?.Invoke();
      PrepareActiveModelChangedComplete?.Invoke();
    }

    public void NotifyActiveModelChanged()
    {
      ActiveModelChanged?.Invoke();
    }

    public void SetLoadedFileDirty(bool isDirty)
    {
      if (LoadedFile == null)
      {
        throw new Exception("LDraw File has not been loaded");
      }

      LoadedFile.IsModified = isDirty;
    }

    public void Dispose()
    {
      Instance = null;
    }
  }
}
