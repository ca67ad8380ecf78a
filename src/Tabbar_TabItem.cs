/*
 * Shows one loaded LDraw file as a tab in a tab bar, keeping its caption in step with the file's
 * path, its modified state and its collaboration state, and closing it through a save-or-discard
 * prompt. File events only set flags, and Update acts on them. Update rebuilds the label, and when
 * auto recovery is on it also runs auto-save: once a pending change has waited AutoSavingTimeOut
 * seconds, it serializes the file to a byte snapshot on the main thread. A new thread then writes
 * that snapshot into the auto-save directory. The ActiveFile and IsCollaboratedModel setters
 * subscribe to events, and the close paths remove the file subscriptions before destroying the
 * object.
 */
using System;
using System.IO;
using System.Threading;
using Services.LDraw.Writer;
using Studio.Application;
using Studio.Application.Configuration;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using UnityEngine;

public class Tabbar_TabItem : MonoBehaviour
{
    public delegate void LDrawFileDelegate(LDrawFile file);
    /// <summary>
    /// Each of these delegates receives loadedFile and is invoked only when it is non-null.
    /// </summary>
    public Tabbar_TabItem.LDrawFileDelegate onClick;
    public Tabbar_TabItem.LDrawFileDelegate onClose;
    public Tabbar_TabItem.LDrawFileDelegate onUpdateLabel;

    UILabel label;
    UISprite icon;

    LDrawFile loadedFile;
    /// <summary>
    /// Set by event handlers and cleared in Update, so the label is rebuilt at most once per frame
    /// however many events arrive.
    /// </summary>
    bool isNeedUpdateLabel = false;
    bool mIsCollaboratedModel;
    bool mIsNeedAutoSave;
    
    /// <summary>
    /// Seconds Update waits after IsNeedAutoSave turned true before taking an auto-save snapshot.
    /// </summary>
    const Int32 AutoSavingTimeOut = 180;
    
    /// <summary>
    /// Chosen on the first auto save and reused afterwards; the worker deletes this file before
    /// writing it again.
    /// </summary>
    string lastlySavedFilePath;
    DateTime lastlySavedTime;
    /// <summary>
    /// Filled by Update just before a worker thread starts; the worker copies the reference at its
    /// start.
    /// </summary>
    byte[] autoSaveSnapshot;
    
    private bool IsNeedAutoSave
    {
        get { return mIsNeedAutoSave; }
        // Only a false-to-true change restarts the timer, so repeated edits while a save is
        // pending do not push the auto save back.
        set
        {
            if (mIsNeedAutoSave == value)
            {
                return;
            }

            mIsNeedAutoSave = value;

            if (mIsNeedAutoSave)
            {
                lastlySavedTime = DateTime.Now;
            }
        }
    }

    public LDrawFile ActiveFile
    {
        get { return loadedFile; }
        // Assigning the same file returns early so handlers are not added twice; a null value
        // would throw when subscribing.
        set
        {
            if (loadedFile == value)
            {
                return;
            }

            loadedFile = value;

            updateLabel();

            loadedFile.OnModified += HandleFileModified;

            loadedFile.OnActiveModelChanged += OnUpdateLabel;
        }
    }

    public bool IsCollaboratedModel
    {
        get { return mIsCollaboratedModel; }
        set
        {
            if (mIsCollaboratedModel == value)
            {
                return;
            }

            mIsCollaboratedModel = value;

            // The setter can run before Start, when label and icon are not yet looked up.
            if (icon == null)
            {
                getComponents();
            }
            
            if (mIsCollaboratedModel)
            {
                icon.gameObject.SetActive(true);
                icon.spriteName = "plug-active@2x";
                label.GetComponent<UIWidget>().leftAnchor.absolute = 22;
                // Subscribed only when turning on; OnDestroy removes the handler.
                CollaborationManager.current.onConnectionStateChanged += OnConnectionStateChanged;    
            }
            else
            {
                icon.gameObject.SetActive(false);   
                
                label.GetComponent<UIWidget>().leftAnchor.absolute = 16;
            }
            
            updateLabel();
        }
    }

    bool PrevModificationState
    {
        get;
        set;
    }

    void HandleFileModified()
    {
        // Only a flip of IsModified from what the label last showed needs a relabel, but every
        // modification still updates IsNeedAutoSave.
        if (PrevModificationState != this.loadedFile.IsModified)
        {
            isNeedUpdateLabel = true;
        }

        IsNeedAutoSave = loadedFile.IsModified;
    }

    void OnUpdateLabel()
    {
        isNeedUpdateLabel = true;
    }

    void OnUpdateLabel2(LDrawModel prevModel)
    {
        isNeedUpdateLabel = true;
    }
    
    private void OnConnectionStateChanged()
    {
        if (CollaborationManager.current.isConnected)
        {
            icon.spriteName = "plug-active@2x";
        }
        else
        {
            icon.spriteName = "plug-inactive@2x";
        }
    }

    private void updateLabel()
    {
        if (label == null)
        {
            getComponents();
        }

        string labelText;

        if (loadedFile.FilePath == null)
        {
            labelText = "Untitled Model";
        }
        else if (loadedFile.FilePath.Contains(Path.DirectorySeparatorChar.ToString()) == true)
        {
            // Keeps the text after the last separator, e.g. "models/car.io" with '/' becomes
            // "car.io".
            labelText = loadedFile.FilePath.Substring(loadedFile.FilePath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
        }
        else
        {
            labelText = loadedFile.FilePath;
        }

        if (IsCollaboratedModel)
        {
            label.leftAnchor.absolute = 22;
        }
        else
        {
            label.leftAnchor.absolute = 16;
        }

        if (loadedFile.IsModified == true)
        {
            labelText += "*";
        }

        PrevModificationState = loadedFile.IsModified;
        label.text = labelText;

        // Starts with the right anchor at minus the current width, then widens by 5 px per pass
        // until the font no longer shrinks, for at most 100 passes (500 px).
        label.rightAnchor.absolute = -label.width;
        label.overflowMethod = UILabel.Overflow.ShrinkContent;
        label.ProcessText();
        label.UpdateAnchors();

        for (int i = 0; i < 100; i++)
        {
            if (label.finalFontSize == label.defaultFontSize)
            {
                break;
            }

            label.rightAnchor.absolute += 5;
            label.overflowMethod = UILabel.Overflow.ShrinkContent;
            label.ProcessText();
            label.UpdateAnchors();
        }

        // Tab width is the label width plus the left inset plus a 30 px margin, rounded up to
        // even, e.g. 101 + 16 + 30 = 147 becomes 148.
        int newWidth = label.width + label.leftAnchor.absolute + 30;

        if (newWidth % 2 == 1)
        {
            newWidth++;
        }

        this.GetComponent<UIWidget>().width = newWidth;

        // Restores the 30 px right margin now that the tab has been widened to fit.
        label.rightAnchor.absolute = -30;
        label.ProcessText();
        label.UpdateAnchors();

        // Children re-anchor to the new tab width; children without an UpdateAnchors method are
        // ignored.
        foreach (Transform t in transform)
        {
            t.SendMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        }

        if (onUpdateLabel != null)
        {
            onUpdateLabel(loadedFile);
        }
    }

    public void OnClick()
    {
        if (onClick != null)
        {
            onClick(loadedFile);
        }
    }

    public void OnClickCloseCommit(bool bResult)
    {
        if (bResult == true)
        {
            // A save-as browser is needed when there is no path, the path does not end in ".io"
            // (case-insensitive), or the file is missing. In that case the tab stays open until
            // SaveModel or CancelSavingModel runs.
            if (string.IsNullOrEmpty(loadedFile.FilePath) == true
                || loadedFile.FilePath.ToLower().EndsWith(".io") == false
                || File.Exists(loadedFile.FilePath) == false)
            {
                FileBrowserHelper.Current.SaveModel(SaveModel, CancelSavingModel);
                return;
            }

            // An existing ".io" file is saved without passing a path, and closing continues right
            // away.
            BelleMex.Instance.SaveModelToLocalFileSystem(null, null);
        }

        loadedFile.OnModified -= HandleFileModified;
        loadedFile.OnActiveModelChanged -= OnUpdateLabel;

        gameObject.transform.SetParent(null);

        // Destroy only takes effect at the end of the frame, so clearing the flag keeps Update
        // from starting an auto save in the meantime.
        IsNeedAutoSave = false;

        UnityEngine.Object.Destroy(gameObject);

        loadedFile.DisposeCachedMesh();

        if (onClose != null)
        {
            onClose(loadedFile);
        }
    }

    /// <summary>
    /// Callback from the save-as browser: saves to the chosen path and then runs the same teardown
    /// as OnClickCloseCommit.
    /// </summary>
    void SaveModel(string filePath)
    {
        BelleMex.Instance.SaveModelToLocalFileSystem(null, filePath);

        loadedFile.OnModified -= HandleFileModified;
        loadedFile.OnActiveModelChanged -= OnUpdateLabel;

        gameObject.transform.SetParent(null);
        UnityEngine.Object.Destroy(gameObject);

        loadedFile.DisposeCachedMesh();

        if (onClose != null)
        {
            onClose(loadedFile);
        }
    }

    void CancelSavingModel()
    {
        // Cancelling the save-as browser leaves the tab open and resets the exit-routine flag.
        GameWorld.Current.IsOnExitRoutine = false;
    }

    public void close(bool forceClose = false)
    {
        // Modified and not forced: a dialog decides, and submit passes its result to
        // OnClickCloseCommit. Otherwise the tab closes without saving.
        if (loadedFile.IsModified == true && forceClose == false)
        {
            var dlgSaveOrNot = SaveNoCancelMessageDialog.Instantiate();
            dlgSaveOrNot.Text = "Save changes of this model before closing?";
            dlgSaveOrNot.onSubmit += OnClickCloseCommit;
            dlgSaveOrNot.onCancel += (flag) => {
                GameWorld.Current.IsOnExitRoutine = false;
            };
        }
        else
        {
            OnClickCloseCommit(false);
        }
    }

    void OnClickClose(GameObject obj)
    {
        close(false);
    }

    void getComponents()
    {
        label = transform.Find("Label").GetComponent<UILabel>();
        icon = transform.Find("Icon").GetComponent<UISprite>();
    }

    void initEventHandler()
    {
        transform.Find("Close").GetComponent<UIEventListener>().onClick = OnClickClose;
    }

    void OnDestroy()
    {
        if (CollaborationManager.current != null)
        {
            CollaborationManager.current.onConnectionStateChanged -= OnConnectionStateChanged;
        }
    }

    void Start()
    {
        if (label == null)
        {
            getComponents();
        }

        initEventHandler();

        // Selects this tab's toggle when its file is the service's currently loaded file.
        if (Script.Services.LoadedFileService.Instance.LoadedFile == loadedFile)
        {
            GetComponent<UIToggle>().Set(true, true);
        }
    }

    void Update()
    {
        // Also relabels while the label shows shrunk text, so the tab regrows to fit.
        if (isNeedUpdateLabel == true || label.finalFontSize != label.defaultFontSize)
        {
            updateLabel();
            isNeedUpdateLabel = false;
        }
        
        // Auto save is skipped in the macOS editor and when auto recovery is disabled.
        if (Application.platform != RuntimePlatform.OSXEditor
            && Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery 
            && IsNeedAutoSave
            )
        {
            if ((DateTime.Now - lastlySavedTime).TotalSeconds >= AutoSavingTimeOut)
            {
                if (!Directory.Exists(StudioPathInfoManager.Instance.AutoSaveModelDirectory))
                {
                    Directory.CreateDirectory(StudioPathInfoManager.Instance.AutoSaveModelDirectory);
                }

                // The model is serialized here on the main thread; the worker only writes the bytes.
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (StreamWriter streamWriter = new StreamWriter(memoryStream))
                    {
                        ILDrawMpdFileWriter.Instance.Write(loadedFile, streamWriter, new LDrawFileWriteOptions { IncludeStudioPartData = true, WriteWithPriviNexIds = false });
                    }
                    // Read after the writer's using block, since disposing the writer flushes its
                    // buffer into memoryStream.
                    autoSaveSnapshot = memoryStream.ToArray();
                }

                // Cleared before the thread starts so later frames do not start another save;
                // HandleFileModified or a failed write sets it again.
                IsNeedAutoSave = false;
                
                new Thread(threadWorkForAutoSave).Start();
            }
        }
    }
    
    void threadWorkForAutoSave()
    {
        // The local copy keeps this write on one snapshot even if Update replaces the field
        // meanwhile.
        byte[] snapshot = autoSaveSnapshot;

        if (string.IsNullOrEmpty(lastlySavedFilePath))
        {
            // The name is the directory, the model name and lastlySavedTime in 12-hour form, e.g.
            // "Car_03_15_42.ldr". The directory is joined without a separator, and a random 0–9999
            // suffix is added until the name is unused.
            lastlySavedFilePath = StudioPathInfoManager.Instance.AutoSaveModelDirectory +
                                  loadedFile.ActiveModel.ModelName + "_" + lastlySavedTime.ToString("hh_mm_ss") + ".ldr";

            while (File.Exists(lastlySavedFilePath))
            {
                lastlySavedFilePath = StudioPathInfoManager.Instance.AutoSaveModelDirectory +
                                      loadedFile.ActiveModel.ModelName + "_" + lastlySavedTime.ToString("hh_mm_ss") + "_" + UnityEngine.Random.Range(0,10000) + ".ldr";
                
            }
            
        }
        else
        {
            if (File.Exists(lastlySavedFilePath))
            {
                File.Delete(lastlySavedFilePath);
            }
        }

        // If the file is no longer modified, nothing is written. A null loadedFile does not
        // compare equal to false and goes on to the write.
        if (loadedFile?.IsModified == false)
        {
            return;
        }
        
        try
        {
            using (Stream fileStream = FileSystemService.Instance.CreateFile(lastlySavedFilePath))
            {
                fileStream.Write(snapshot, 0, snapshot.Length);
            }

            // If an edit re-armed IsNeedAutoSave during the write, the next save waits the full
            // timeout from here.
            lastlySavedTime = DateTime.Now;
        }
        catch (Exception e)
        {
            // A failed write re-arms auto save; the setter restarts the timer, so the retry comes
            // another 180 seconds later.
            IsNeedAutoSave = true;
            
            UnityEngine.Debug.LogException(e);
        }
    }
}
