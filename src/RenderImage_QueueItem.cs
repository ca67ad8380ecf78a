/*
 * Shows one render job as a row in the render queue: thumbnail, 1-based position, image size,
 * output path, format popup and status overlays. It also lets the user change the format or save
 * location, open the output, cancel the running render, or move a canceled job to the end. Change
 * events from the assigned RenderImage_QueueItemMeta only raise dirty flags, and Update does the
 * actual refresh, so several notifications in one frame cost a single redraw. Edits mark the job
 * as RenderManager's editing item, swap its entry in TargetFileNames from the old path to the new
 * one, write the path into RenderInfo or the POV-Ray exporter config, then call
 * ApplyChangeSettings. For animation jobs the PNG formats make the target a directory, and every
 * other format makes it a single file.
 */
using System;
using System.Linq;
using Studio.Application.Configuration.Path;
using UnityEngine;
using Path = System.IO.Path;

public class RenderImage_QueueItem : MonoBehaviour
{
    [SerializeField] public UILabel                              m_formatLabelForDisabled;
    [SerializeField] public SBPopupListRoot                      m_formatPopupListRoot;
    [SerializeField] public UISprite                             m_highlight;
    [SerializeField] public UILabel                              m_itemNo;
    [SerializeField] public SBButton                             m_itemNo_AddToLast;
    RenderImage_QueueItemMeta m_meta;
    [SerializeField] public RenderImage_Queue                    m_queue;
    [SerializeField] public SBButton                             m_saveToEdit;
    [SerializeField] public SBButton                             m_saveToOpen;
    [SerializeField] public UILabel                              m_saveToPath;
    [SerializeField] public UISprite                             m_selected;
    [SerializeField] public UISprite                             m_shadow;
    [SerializeField] public UISprite                             m_shadowForDrag;
    [SerializeField] public UILabel                              m_size;
    [SerializeField] public UITexture                            m_texture;
    [SerializeField] public UISprite                             m_textureShadow;
    [SerializeField] public UIWidget                             m_thumbnail_Completed;
    [SerializeField] public UIWidget                             m_thumbnail_Failed;
    [SerializeField] public UILabel                              m_thumbnail_Failed_Label;
    [SerializeField] public UIWidget                             m_thumbnail_InProgress;
    [SerializeField] public SBButton                             m_thumbnail_InProgress_CancelButton;
    [SerializeField] public UISprite                             m_thumbnail_InProgress_Circular;
    [SerializeField] float                         m_thumbnail_InProgress_CircularRotation;
    [SerializeField] public UILabel                              m_thumbnail_InProgress_Label;
    [SerializeField] public UIWidget                             m_thumbnail_OnHover;
    [SerializeField] public UILabel                              m_thumbnail_OnHover_IoFileName;
    [SerializeField] public UILabel                              m_thumbnail_OnHover_RendererName;
    [SerializeField] public UIEventListener                      m_thumbnailUiEventListener;
    [SerializeField] public UIWidget                             m_thumbnailWidget;
    [SerializeField] public UIEventListener                      m_uiEventListener;

    /// <summary>
    /// Starts true so the first Update fills the row even if the meta never raises a change.
    /// </summary>
    public bool IsNeedUpdateAll { get; set; } = true;

    /// <summary>
    /// Assigning the same meta does nothing. Otherwise the handlers are detached from the old meta
    /// before the swap, so the old meta can no longer dirty this row, and the row is then scheduled
    /// for a full refresh.
    /// </summary>
    public RenderImage_QueueItemMeta ItemMeta
    {
        get { return m_meta; }
        set
        {
            if (m_meta == value) return;
            RemoveEventHander();
            m_meta = value;
            AddEventHandler();
            IsNeedUpdateAll = true;
        }
    }

    public bool IsNeedUpdateSelectionState { get; set; }

    void AddEventHandler()
    {
        if (m_meta == null) return;
        m_meta.onChanged += HandleChanged;
        m_meta.onSelectionStateChanged += HandleChangedSelectionState;
    }

    void RemoveEventHander()
    {
        if (m_meta == null) return;
        m_meta.onChanged -= HandleChanged;
        m_meta.onSelectionStateChanged -= HandleChangedSelectionState;
    }

    /// <summary>
    /// Both handlers only set flags; the UI work happens in the next Update, and no event drives it
    /// directly.
    /// </summary>
    void HandleChanged()
    {
        IsNeedUpdateAll = true;
    }

    void HandleChangedSelectionState()
    {
        IsNeedUpdateSelectionState = true;
    }

    /// <summary>
    /// With no meta, Start returns before wiring any callback. ItemMeta must therefore be assigned
    /// before this component's first frame, or the row stays inert.
    /// </summary>
    public void Start()
    {
        if (m_meta == null) return;

        m_highlight.gameObject.SetActive(false);
        m_selected.gameObject.SetActive(false);

        // The popup list is parented to a panel looked up by name in the scene.
        m_formatPopupListRoot.ParentPanelGo = GameObject.Find("PanelForOverlayDepth1");
        // Opening the popup marks this job as the manager's editing item. Cancel clears the mark,
        // and a selection goes to OnSelectFormat, which clears it when done.
        m_formatPopupListRoot.onPopup += () =>
        {
            SetEditingQueueItem();
        };
        m_formatPopupListRoot.onCancel += () =>
        {
            UnsetEditingQueueItem();
        };
        m_formatPopupListRoot.onSelectMenuItem += OnSelectFormat;

        m_thumbnailUiEventListener.onHover += (go, state) =>
        {
            UpdateInfoVisibility(state);
        };
         EventDelegate.Add(m_thumbnail_InProgress_CancelButton.onClick, OnClickRenderCancel);
         EventDelegate.Add(m_saveToEdit.onClick, OnClickSaveToEdit);
         EventDelegate.Add(m_saveToOpen.onClick, OnClickSaveToOpen);
         EventDelegate.Add(m_itemNo_AddToLast.onClick, OnClickAddToLast);
         // Clicking the path label behaves like the open button.
         EventDelegate.Add(m_saveToPath.GetComponent<SBButton>().onClick, OnClickSaveToOpen);

        m_uiEventListener.onHover += CheckHover;

        // GetComponentsInChildren includes this object's own listeners. Every listener forwards a
        // drag start to the row's drag-drop component as a press followed by a drag start, so
        // dragging any part of the row moves the whole row. Assigning onDragStart with "="
        // replaces any handler already on those listeners.
        var delegateSetter = transform.GetComponentsInChildren<UIEventListener>();

        foreach (var uiEventListener in delegateSetter)
        {
            uiEventListener.onDragStart = (go =>
            {
                var tmp = GetComponent<UIDragDropItem_RenderImage_QueueItem>();
                tmp.OnPress(true);
                tmp.OnDragStart();
            });
            uiEventListener.onHover += CheckHover;
        }
    }

    /// <summary>
    /// Detaches from the meta so a meta still referenced elsewhere stops calling into a destroyed
    /// component.
    /// </summary>
    void OnDestroy()
    {
        RemoveEventHander();
    }

    /// <summary>
    /// Shared by every listener in the row, so hovering any child toggles the same highlight.
    /// </summary>
    void CheckHover(GameObject go, bool state)
    {
        m_highlight.gameObject.SetActive(state);
    }

    void Update()
    {
        if (IsNeedUpdateAll)
        {
            UpdateAll();
        }

        if (IsNeedUpdateSelectionState)
        {
            UpdateSelection();
        }

        if (m_thumbnail_InProgress_Circular.gameObject.activeInHierarchy)
        {
            // Turns the spinner one full revolution per second regardless of frame rate; at 60 fps
            // deltaTime is about 0.0167, so the angle drops about 6 degrees per frame. While the
            // spinner is hidden the angle is reset to 0, so each new spin starts upright.
            m_thumbnail_InProgress_CircularRotation -= 360.0F * Time.deltaTime;
            m_thumbnail_InProgress_Circular.transform.localRotation =
                Quaternion.Euler(new Vector3(0, 0, m_thumbnail_InProgress_CircularRotation));
        }
        else
        {
            m_thumbnail_InProgress_CircularRotation = 0;
        }
    }

    void SetEditingQueueItem()
    {
        RenderManager.Instance.EditingQueueItem = m_meta.RenderQueueItem;
    }

    void UnsetEditingQueueItem()
    {
        RenderManager.Instance.EditingQueueItem = null;
    }

    /// <summary>
    /// Raises the meta's onChanged, which stamps LastChangedTime and marks this row dirty, then
    /// asks the manager to flush the job's info.
    /// </summary>
    void ApplyChangeSettings()
    {
        m_meta.NotifyChanged();
        RenderManager.Instance.FlushInfo(m_meta.RenderQueueItem);
    }

    void OnClickRenderCancel()
    {
        // Cancels whatever job the manager currently holds, passing true; this row's own job is
        // not looked up here.
        RenderManager.Instance.CancelCurrentQueueItem(true);
    }

    /// <summary>
    /// The chosen menu item's name is mapped to a format. If the format is unchanged, paths are
    /// left alone, but the label sync, change notification and clearing of the editing mark still
    /// run.
    /// </summary>
    void OnSelectFormat(SBMenuItem item)
    {
        RenderPref.ImageFormatT imageFormatT = RenderPref.GetImageFormatFromExtensionWithDesc(item.name);
        if (m_meta.RenderQueueItem.RenderInfo != null)
        {
            string oldTargetFile = m_meta.RenderQueueItem.RenderInfo.targetFile;
            RenderPref.ImageFormatT oldImageFormatT = m_meta.RenderQueueItem.RenderInfo.config.ImageFormat;
            if (oldImageFormatT != imageFormatT)
            {
                string newPath;
                // For animations, a target in a PNG format is a directory and any other format is
                // a file, so the four old/new combinations below each build the path differently.
                if (m_meta.RenderQueueItem.RenderInfo.config.IsAnim)
                {
                    bool isOldFinalFormatAnimation = oldImageFormatT == RenderPref.ImageFormatT.PNG_8_BIT_RGBA ||
                                              oldImageFormatT == RenderPref.ImageFormatT.PNG_16_BIT_RGBA;
                    bool isNewFinalFormatAnimation = imageFormatT == RenderPref.ImageFormatT.PNG_8_BIT_RGBA ||
                                              imageFormatT == RenderPref.ImageFormatT.PNG_16_BIT_RGBA;
                    string parentDir = Path.GetDirectoryName(oldTargetFile);
                    // GetDirectoryName yields an empty string for a bare name such as "out" and
                    // null for a root or null path; both cases fall back to the user's home
                    // directory.
                    if (string.IsNullOrEmpty(parentDir))
                    {
                        parentDir = StudioPathInfoManager.Instance.DefaultUserHomeDirectory;
                    }
                    
                    // PNG to PNG keeps the same directory as target.
                    if (isOldFinalFormatAnimation && isNewFinalFormatAnimation)
                    {
                        newPath = oldTargetFile;
                    }
                    else if (isNewFinalFormatAnimation)
                    {
                        // Switching to PNG picks the first free directory name among anim, anim_2,
                        // anim_3 and so on, skipping names that exist on disk or are claimed by
                        // renders in progress. For example, if anim and anim_2 exist, the result
                        // is anim_3.
                        string basePath = Path.Combine(parentDir, "anim");
                        int dupNum = 2;
                        while (System.IO.Directory.Exists(basePath) || 
                               RenderManager.Instance.IsDupPathWithRendersInProgress(basePath))
                        {
                            basePath = Path.Combine(parentDir, "anim_" + (dupNum++).ToString());
                        }
                        newPath = basePath;
                    }
                    else if (isOldFinalFormatAnimation)
                    {
                        // Switching from PNG leaves no file name to reuse, because the old target
                        // is a directory. Untitled, then Untitled_2 and so on are tried with the
                        // new extension, in the parent of that directory.
                        string nameWithoutExt = "Untitled";
                        int dupNum = 2;
                        string newExtension = RenderPref.GetFileExtension(imageFormatT);
                        newPath = Path.Combine(parentDir, nameWithoutExt + newExtension);
                        while (System.IO.File.Exists(newPath) || RenderManager.Instance.IsDupPathWithRendersInProgress(newPath))
                        {
                            newPath = Path.Combine(parentDir, nameWithoutExt + "_" + (dupNum++).ToString() + newExtension);
                        }
                    }
                    else
                    {
                        // Between two non-PNG formats, only the extension is replaced and the file
                        // name and directory stay.
                        newPath = Path.ChangeExtension(oldTargetFile, RenderPref.GetFileExtension(imageFormatT));
                    }
                }
                else
                {
                    newPath = Path.ChangeExtension(oldTargetFile, RenderPref.GetFileExtension(imageFormatT));
                }
                // The manager's list of claimed target names is kept in step with the job: the old
                // path is removed and the new one added before the config changes.
                RenderManager.Instance.TargetFileNames.Remove(oldTargetFile);
                RenderManager.Instance.TargetFileNames.Add(newPath);
                m_meta.RenderQueueItem.RenderInfo.config.ImageFormat = imageFormatT;
                m_meta.RenderQueueItem.RenderInfo.targetFile = newPath;
            }
        }
        else
        {
            // The POV-Ray config stores the format as an extension string rather than the enum, so
            // the string is converted for the comparison and converted back when written.
            string oldPath = m_meta.RenderQueueItem.PovExporter.conf.filePath;
            if (RenderPref.GetImageFormatFromExtension(m_meta.RenderQueueItem.PovExporter.conf.ImageFormat) != imageFormatT)
            {
                string newPath = Path.ChangeExtension(oldPath, RenderPref.GetFileExtension(imageFormatT));
                RenderManager.Instance.TargetFileNames.Remove(oldPath);
                RenderManager.Instance.TargetFileNames.Add(newPath);
                
                m_meta.RenderQueueItem.PovExporter.conf.ImageFormat = RenderPref.GetFileExtension(imageFormatT);
                m_meta.RenderQueueItem.PovExporter.conf.filePath = newPath;
            }
        }

        // The plain label shown while the popup is disabled mirrors the popup's current text.
        m_formatLabelForDisabled.text = m_formatPopupListRoot.valueLabel.text;
        ApplyChangeSettings();
        UnsetEditingQueueItem();
    }

    /// <summary>
    /// Marks the job as the editing item first. Each path through the browser callback clears the
    /// mark, except the duplicate-name path, which reopens this method and sets it again.
    /// </summary>
    void OnClickSaveToEdit()
    {
        SetEditingQueueItem();
        // An animation in a PNG format targets a directory, so the user picks a parent folder and
        // a fresh anim, anim_2, ... subfolder name is generated inside it. The duplicate check
        // here also passes the job's current target.
        if (m_meta.RenderQueueItem.RenderInfo != null && m_meta.RenderQueueItem.RenderInfo.config.IsAnim &&
            (m_meta.RenderQueueItem.RenderInfo.config.ImageFormat == RenderPref.ImageFormatT.PNG_8_BIT_RGBA ||
             m_meta.RenderQueueItem.RenderInfo.config.ImageFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA))
        {
            string imagePath = m_meta.RenderQueueItem.RenderInfo.targetFile;
            string defaultDirectory = Path.GetDirectoryName(imagePath);

            FileBrowserHelper.Current.GetInputImageFolder(defaultDirectory, folder =>
            {
                // An empty result leaves the job untouched and only clears the editing mark.
                if (!string.IsNullOrEmpty(folder))
                {
                    int dupNum = 2;
                    string basePath = Path.Combine(folder, "anim");
                    while (System.IO.Directory.Exists(basePath) ||
                           RenderManager.Instance.IsDupPathWithRendersInProgress(basePath, imagePath))
                    {
                        basePath = Path.Combine(folder, "anim_" + (dupNum++).ToString());
                    }

                    RenderManager.Instance.TargetFileNames.Remove(imagePath);
                    RenderManager.Instance.TargetFileNames.Add(basePath);
                    m_meta.RenderQueueItem.RenderInfo.targetFile = basePath;
                    // The chosen folder becomes the queue's default save directory.
                    RenderPref.Instance.QueueImageSaveDir = folder;

                    ApplyChangeSettings();
                    UnsetEditingQueueItem();
                }
                else
                {
                    UnsetEditingQueueItem();
                }
            });
        }
        else
        {
            // Whichever of RenderInfo or the POV-Ray config is present supplies the starting path
            // and format for the file browser.
            string imagePath;
            RenderPref.ImageFormatT imageFormatT;
            if (m_meta.RenderQueueItem.RenderInfo != null)
            {
                imagePath = m_meta.RenderQueueItem.RenderInfo.targetFile;
                imageFormatT = m_meta.RenderQueueItem.RenderInfo.config.ImageFormat;
            }
            else
            {
                imagePath = m_meta.RenderQueueItem.PovExporter.conf.filePath;
                imageFormatT = RenderPref.GetImageFormatFromExtension(m_meta.RenderQueueItem.PovExporter.conf.ImageFormat);
            }

            FileBrowserHelper.Current.GetInputImagePath(imagePath, imageFormatT, newPath =>
            {
                if (!string.IsNullOrEmpty(newPath))
                {
                    // When another render in progress claims the name, the job is left unchanged
                    // and an OK dialog is shown. Submitting the dialog reopens the browser, and
                    // the editing mark stays set meanwhile.
                    if (RenderManager.Instance.IsDupPathWithRendersInProgress(newPath, imagePath))
                    {
                        OkayWindow.Instantiate(
                            "\"" + newPath + "\"" +
                            "  is already taken by another render. Please choose another name",
                            "File Name Already Taken", false).OnSubmit = (ret) => OnClickSaveToEdit();
                        return;
                    }

                    RenderManager.Instance.TargetFileNames.Remove(imagePath);
                    RenderManager.Instance.TargetFileNames.Add(newPath);

                    if (m_meta.RenderQueueItem.RenderInfo != null)
                    {
                        m_meta.RenderQueueItem.RenderInfo.targetFile = newPath;
                    }
                    else
                    {
                        m_meta.RenderQueueItem.PovExporter.conf.filePath = newPath;
                    }

                    // The directory of the chosen file becomes the queue's default save directory.
                    RenderPref.Instance.QueueImageSaveDir = Path.GetDirectoryName(newPath);

                    ApplyChangeSettings();
                    UnsetEditingQueueItem();
                }
                else
                {
                    UnsetEditingQueueItem();
                }
            });
        }
    }

    /// <summary>
    /// Hands the output path to Process.Start. On Windows, double quotes in the string passed are
    /// escaped, while the existence checks use the unescaped path.
    /// </summary>
    void OnClickSaveToOpen()
    {
        var renderInfo = ItemMeta.RenderQueueItem.RenderInfo;
        var path = renderInfo != null ? renderInfo.targetFile : ItemMeta.RenderQueueItem.PovExporter.conf.filePath;
        var escapePath = path;
        var platform = Application.platform;
        if (platform == RuntimePlatform.WindowsEditor
            || platform == RuntimePlatform.WindowsPlayer)
        {
            escapePath = escapePath.Replace("\"", "\\\"");
        }

        // An animation in a PNG format is checked as a directory and anything else as a file. A
        // missing target only shows an OK dialog with the path.
        if (renderInfo != null && renderInfo.config.IsAnim && 
            (renderInfo.config.ImageFormat == RenderPref.ImageFormatT.PNG_8_BIT_RGBA || 
             renderInfo.config.ImageFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA))
        {
            if (System.IO.Directory.Exists(renderInfo.targetFile))
            {
                System.Diagnostics.Process.Start(escapePath);
            }
            else
            {
                OkayWindow.Instantiate("The directory does not exist or has been moved.\n" + "(" + renderInfo.targetFile + ")", "Directory Open Failure");
            }
        }
        else
        {
            if (System.IO.File.Exists(path))
            {
                System.Diagnostics.Process.Start(escapePath);
            }
            else
            {
                OkayWindow.Instantiate("The file does not exist or has been moved.\n" + "(" + path + ")", "File Open Failure");
            }
        }
    }

    /// <summary>
    /// If this row isn't selected, the selection is replaced by this row alone before moving. If it
    /// is already selected, the whole current selection is moved.
    /// </summary>
    void OnClickAddToLast()
    {
        if (!RenderImage_Queue.Current.IsSelectedItem(ItemMeta))
        {
            RenderImage_Queue.Current.ClearSelected();
            RenderImage_Queue.Current.OnClickTableRow(ItemMeta);
        }
        RenderImage_Queue.Current.OnMoveCanceledItemsToLast();
    }

    /// <summary>
    /// The flag is cleared first. The move-to-last button's enabled state is only refreshed for
    /// canceled jobs; UpdateStatus hides that button for every other status.
    /// </summary>
    public void UpdateSelection()
    {
        IsNeedUpdateSelectionState = false;
        m_selected.gameObject.SetActive(m_meta.IsSelected);
        
        if (m_meta.RenderQueueItem.QueueItemStatus == RenderStatus.Canceled)
        {
            //Whether to use the function of moving the to-be-rendered item in a canceled item to the last item
            m_itemNo_AddToLast.isEnabled = m_meta.IsEnabledMoveToLast;
        }
    }

    /// <summary>
    /// On hover, the info panel replaces the status overlays only while the in-progress overlay
    /// isn't visible, so a running job keeps its spinner. On leave, the overlays are rebuilt from
    /// the status, and a status outside the listed cases throws.
    /// </summary>
    void UpdateInfoVisibility(bool isOver)
    {
        if (isOver)
        {
            if (!m_thumbnail_InProgress.isVisible)
            {
                m_thumbnail_OnHover.gameObject.SetActive(true);
                m_thumbnail_InProgress.gameObject.SetActive(false);
                m_thumbnail_Completed.gameObject.SetActive(false);
                m_thumbnail_Failed.gameObject.SetActive(false);
                m_textureShadow.gameObject.SetActive(true);
            }
        }
        else
        {
            RenderStatus status = m_meta.RenderQueueItem.QueueItemStatus;

            m_thumbnail_OnHover.gameObject.SetActive(false);
            // The thumbnail shadow shows for every status except None.
            m_textureShadow.gameObject.SetActive(status != RenderStatus.None);
            switch (status)
            {
                case RenderStatus.None:
                    m_thumbnail_InProgress.gameObject.SetActive(false);
                    m_thumbnail_Completed.gameObject.SetActive(false);
                    m_thumbnail_Failed.gameObject.SetActive(false);
                    break;
                case RenderStatus.Ready:
                case RenderStatus.DataExportStarted:
                case RenderStatus.RenderStarted:
                    m_thumbnail_InProgress.gameObject.SetActive(true);
                    m_thumbnail_Completed.gameObject.SetActive(false);
                    m_thumbnail_Failed.gameObject.SetActive(false);
                    break;
                case RenderStatus.Finished:
                    m_thumbnail_InProgress.gameObject.SetActive(false);
                    m_thumbnail_Completed.gameObject.SetActive(true);
                    m_thumbnail_Failed.gameObject.SetActive(false);
                    break;
                case RenderStatus.Canceled:
                    m_thumbnail_InProgress.gameObject.SetActive(false);
                    m_thumbnail_Completed.gameObject.SetActive(false);
                    m_thumbnail_Failed.gameObject.SetActive(true);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Status None means the job hasn't started: the format popup and the edit button stay live.
    /// Any other status locks the row, swapping the popup for a plain label and hiding the edit
    /// button, and shows the open button only when the job is Finished.
    /// </summary>
    void UpdateStatus()
    {
        UpdateInfoVisibility(false);
        RenderStatus status = m_meta.RenderQueueItem.QueueItemStatus;
        if (status == RenderStatus.None)
        {
            m_shadow.gameObject.SetActive(false);
            m_saveToEdit.gameObject.SetActive(true);
            m_saveToOpen.gameObject.SetActive(false);
            m_saveToPath.GetComponent<BoxCollider>().enabled = false;
            m_saveToPath.mIsALink = false;
            m_formatPopupListRoot.gameObject.SetActive(true);
            m_formatLabelForDisabled.gameObject.SetActive(false);
        }
        else
        {
            m_shadow.gameObject.SetActive(true);
            m_saveToEdit.gameObject.SetActive(false);
            m_saveToOpen.gameObject.SetActive(status == RenderStatus.Finished);
            if (status == RenderStatus.Finished)
            {
                m_saveToPath.GetComponent<BoxCollider>().enabled = false;
                m_saveToPath.mIsALink = false;
            }
            else
            {
                m_saveToPath.GetComponent<BoxCollider>().enabled = false;
                m_saveToPath.mIsALink = false;
            }
            m_formatPopupListRoot.gameObject.SetActive(false);
            m_formatLabelForDisabled.gameObject.SetActive(true);
        }

        // A canceled job offers move-to-last unless its data file is missing, and its overlay then
        // reads "Missing Files" instead of "Failed".
        if (status == RenderStatus.Canceled)
        {
            m_itemNo_AddToLast.gameObject.SetActive(!m_meta.IsDataFileMissing);
            m_thumbnail_Failed_Label.text = m_meta.IsDataFileMissing ? "Missing Files" : "Failed";
        }
        else
        {
            m_itemNo_AddToLast.gameObject.SetActive(false);
        }
    }

    public void UpdateDragShadow()
    {
        RenderStatus status = m_meta.RenderQueueItem.QueueItemStatus;
        // The drag shadow appears only while the queue is dragging and this job has left the None
        // status.
        m_shadowForDrag.gameObject.SetActive(RenderImage_Queue.Current.IsDragging && status != RenderStatus.None);
    }

    /// <summary>
    /// The flag is cleared first and UpdateSelection runs too, so a full refresh also covers the
    /// selection state.
    /// </summary>
    void UpdateAll()
    {
        IsNeedUpdateAll = false;
        UpdateSelection();
        var index = m_queue.m_queueuItemMetaList.IndexOf(m_meta);
        // The row number is one-based: index 0 shows "1", and a meta missing from the list, with
        // IndexOf returning -1, shows "0".
        m_itemNo.text = (index + 1).ToString();
        m_texture.mainTexture = m_meta.RenderQueueItem.CachedTexture;
        if (m_texture.mainTexture != null)
        {
            // covered image area for marigin (8x2)
            float size = m_thumbnailWidget.width - 16;
            float height = m_thumbnailWidget.height - 16;

            // calculate resize ratio for really image area
            float ratio = m_texture.mainTexture.width / size;
            float ratio2 = m_texture.mainTexture.height / height;
            // Fits the texture inside the inner box while keeping its aspect ratio; the larger
            // ratio names the side that limits the fit. For example, a 200x150 box gives 184x134,
            // and a 1920x1080 texture gives ratios 10.43 and 8.06, so the width becomes 184 and
            // the height becomes (int)(1080*184/1920) = 103.
            if (ratio > ratio2)
            {
                m_texture.width = (int)size;
                m_texture.height = (int)(m_texture.mainTexture.height * ((float)size / m_texture.mainTexture.width));
            }
            else
            {
                m_texture.width = (int)(m_texture.mainTexture.width * ((float)height / m_texture.mainTexture.height));
                m_texture.height = (int)height;
            }
        }
        else
        {
            Debug.Log("queue item texture is null");
        }

        // The bottom separator is hidden on the final row only while the scrollbar is visible.
        bool isLast = m_queue.IsVisibleScrollBar() && m_queue.m_queueuItemMetaList.Last() == m_meta;
        transform.Find("BottomLine").gameObject.SetActive(!isLast);

        string io_path;
        string renderer_name;
        if (m_meta.RenderQueueItem.RenderInfo != null)
        {
            io_path = m_meta.RenderQueueItem.RenderInfo.config.IOPath;
            renderer_name = m_meta.RenderQueueItem.RenderInfo.config.IsAnim ? "Animation" : "PhotoReal";
        }
        else
        {
            io_path = m_meta.RenderQueueItem.PovExporter.conf.ioPath;
            renderer_name = "POV-Ray";
        }

        // The hover panel shows just the source model's file name, or "Untitled Model" when there
        // is no path.
        if (string.IsNullOrEmpty(io_path))
        {
            io_path = "Untitled Model";
        }
        else
        {
            io_path = Path.GetFileName(io_path);
        }

        m_thumbnail_OnHover_IoFileName.text = io_path;
        m_thumbnail_OnHover_RendererName.text = renderer_name;

        UpdateStatus();
        UpdateDragShadow();

        RenderPref.RendererT rendererType = m_meta.RenderQueueItem.RendererType;
        var imageFormatDescriptions = RenderPref.GetImageFormatOptionList(rendererType, true);
        m_formatPopupListRoot.subItems = imageFormatDescriptions;

        // POV-Ray jobs read size, path and format from the exporter config. Any other renderer
        // reads RenderInfo and uses the Eyesight format descriptions.
        if (rendererType == RenderPref.RendererT.POVRay)
        {
            PovConfig conf = m_meta.RenderQueueItem.PovExporter.conf;
            m_size.text = conf.ImageWidth + " x " + conf.ImageHeight;
            m_saveToPath.text = conf.filePath;
            
            m_formatPopupListRoot.valueLabel.text = RenderPref.ImageFormatDesc(RenderPref.GetImageFormatFromExtension(conf.ImageFormat), RenderPref.RendererT.POVRay);
        }
        else
        {
            RenderInfo renderInfo = m_meta.RenderQueueItem.RenderInfo;
            m_size.text = renderInfo.config.ImageWidth + " x " + renderInfo.config.ImageHeight;
            m_saveToPath.text = renderInfo.targetFile;

            m_formatPopupListRoot.valueLabel.text = RenderPref.ImageFormatDesc(renderInfo.config.ImageFormat, RenderPref.RendererT.Eyesight);
        }

        // For finished jobs, the path label's collider is resized to the printed text and shifted
        // by half the overflow. For example, text printed 300 wide on a label 200 wide gives
        // center.x 50, so the collider spans -100 to 200.
        if(m_meta.RenderQueueItem.QueueItemStatus == RenderStatus.Finished)
        {
            BoxCollider boxCollider = m_saveToPath.GetComponent<BoxCollider>();
            boxCollider.size = m_saveToPath.printedSize;
            Vector3 center = boxCollider.center;
            center.x = (boxCollider.size.x - m_saveToPath.width) * 0.5F;
            boxCollider.center = center;
        }

        m_formatLabelForDisabled.text = m_formatPopupListRoot.valueLabel.text;
    }
}
