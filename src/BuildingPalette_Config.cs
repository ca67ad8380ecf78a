/*
 * Shows a draggable window listing the user's palettes as folder items, and its popup menu adds
 * palettes: an empty one, one imported from a wanted-list XML file (with or without quantities),
 * or a LEGO set through the welcome screen. Start places the window on the overlay panel, blocks
 * input behind it with a shadow, wires the handlers and builds the list. After that, the list is
 * rebuilt each time the palette database raises its change event. Each folder item's export event
 * leads to a save dialog and an async export that writes the palette back out as wanted-list XML.
 * OnDestroy removes the database subscription and disposes the shadow.
 */
using Cysharp.Threading.Tasks;
using Script.Services.WantedLists;
using Script.Supports;
using Script.UI_Script.PopUpDialog;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Studio.Application.Preferences;
using Studio.DataModel.Preferences;
using Studio.PreferencesFramework;
using Studio.Presentation.UI.Presenters.HomeScreen;
using Studio.View.Overlay;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using Studio.Application;
using Studio.Application.Services;
using Studio.Application.Utility;
using Studio.DataModel.BackendData;

public class BuildingPalette_Config : MonoBehaviour
{
    /// <summary>
    /// A single static instance holds the dialog content shown before switching to the welcome
    /// screen's LEGO sets tab, so every window uses the same data.
    /// </summary>
    private static readonly YesNoDialogInitializationData s_DialogData = new YesNoDialogInitializationData
    {
        Text = "This will bring up the 'Import LEGO Sets' tab of the welcome screen. " +
        "When you find a set you wish to import, select the \"Import as a palette\" option.",
        Title = "Switching to the Welcome Screen",
        YesText = "OK, proceed",
        NoText = "Cancel",
        CenterAlign = false,
        PanelForOverlay = PanelForOverlayT.PanelForOverlayDepth1,
        SpaceY = 0
    };
    /// <summary>
    /// When this is true the confirmation dialog is skipped. The dialog's checkbox writes it, and
    /// handleAddingMethodSelected reads it.
    /// </summary>
    private IPreference<bool> _dontShowAgainPreference;
    private IModelLibrary _modelLibrary;
    private IWantedListConverter _wantedListConverter;
    private IHomeScreenPresenter.Factory _homeScreenControllerFactory;
    private IOverlayShadowRoot _shadowRoot;
    private YesNoDialogWithDontShowAgainCheckBox_Factory _yesNoDialogFactory;
    private IFileSystemService _fileSystemService;
    private IWantedListPaletteCreator _wantedListPaletteCreator;

    /// <summary>
    /// Loads the window prefab from Resources, clones it and returns the component on the clone.
    /// </summary>
    public static BuildingPalette_Config Instantiate()
    {
        GameObject original = Resources.Load("PreferencesWindowForBuildingPalette") as GameObject;
        return Object.Instantiate(original).GetComponent<BuildingPalette_Config>();
    }

    public UIFlow flowlayout;
    public SBPopupListRoot m_popupListRoot;
    public UIScrollView m_scrollView;
    /// <summary>
    /// The folder-item prefab is cached here, loaded on the first instantiateFolderItem call and
    /// reused after that.
    /// </summary>
    private GameObject paletteItemPrefFab = null;
    /// <summary>
    /// BlockUIInput creates this input-blocking shadow, and OnDestroy disposes it.
    /// </summary>
    private IOverlayShadow _shadow;

    private void Start()
    {
        GameObject go_overlay_parent = GameObject.Find("PanelForOverlay");
        // The scale and position are reset after reparenting so the window sits at the overlay
        // panel's origin at unit scale, whatever its transform was before.
        transform.SetParent(go_overlay_parent.transform);
        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;

        var selfWidget = gameObject.GetComponent<UIWidget>();
        // Dragging the Title child moves the window, and the window widget is clamped inside the
        // first UIRoot's panel.
        var parentDrag = transform.Find("Title").GetComponent<UIDragObject>();
        parentDrag.restrictWithinPanel = true;
        parentDrag.contentRect = selfWidget;
        parentDrag.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        BlockUIInput(go_overlay_parent, selfWidget);

        initEventHandler();

        // This is the first fill of the list; later refreshes come from the database change event
        // subscribed in initEventHandler.
        updateFolderList();
    }

    protected void BlockUIInput(GameObject gameObjectForOverlay, UIWidget widgetMain)
    {
        int depthForOverlay = 0;
        if (gameObjectForOverlay != null)
        {
            UIPanel panelForOverlay = gameObjectForOverlay.GetComponent<UIPanel>();
            depthForOverlay = panelForOverlay.depth;
        }

        // The shadow goes one depth below the window, offset by the overlay panel's depth.
        // Example: widget depth 10 with overlay depth 5 gives 14; with no overlay object the depth
        // is 9.
        int depth = widgetMain.depth + depthForOverlay - 1;
        _shadow = _shadowRoot.Create(depth, tag, true);
    }

    private void OnClickNewEmptyPalette()
    {
        string newName = "Custom Palette";

        // Tries "Custom Palette" first, then "Custom Palette 1", "Custom Palette 2" and so on
        // until IsNewPaletteName accepts one. If the first two are taken, the name becomes "Custom
        // Palette 2".
        int tailNumber = 1;
        while (!PaletteDataBase.Instance.IsNewPaletteName(newName))
        {
            newName = "Custom Palette " + (tailNumber++);
        }

        var brickPalette = PaletteDataBase.Instance.CreateNewPalette(newName);

        var folderItem = instantiateFolderItem(brickPalette);

        // The new item opens straight into rename mode so the user can name it, and Reposition
        // lays it out in the flow.
        folderItem.OnClickRename();
        flowlayout.Reposition();
    }

    private void OnClickImportingWantedListXml(bool withQuantity = false)
    {
        // The callback runs with the chosen path; the file is opened through the file system
        // service, and withQuantity is passed on to the palette creator.
        FileBrowserHelper.Current.OpenDialog("Import a wanted list", new[] { "xml" }, "Import",
            delegate (string filePath)
            {
                WantedList wantedList;

                using (var reader = new StreamReader(_fileSystemService.GetFileStream(filePath)))
                {
                    using (var wantedListReader = new WantedListXmlReader(reader))
                    {
                        // A parse failure is logged and turned into null, so it reaches the same
                        // error message as an empty list.
                        try
                        {
                            wantedList = wantedListReader.Read();
                        }
                        catch (System.Exception ex)
                        {
                            Debug.LogError(ex);
                            wantedList = null;
                        }
                    }
                }

                // A parse failure, a missing item list or zero items shows the error window and
                // creates no palette.
                if (wantedList is null || wantedList.Items is null || wantedList.Items.Count == 0)
                {
                    OkayWindow.Instantiate("Invalid xml. \n" + "Please check the contents", "Error");
                    return;
                }

                // The palette takes the file's name without its extension. Example:
                // "lists/castle.xml" becomes "castle".
                wantedList.Name = Path.GetFileNameWithoutExtension(filePath);
                _wantedListPaletteCreator.CreatePaletteFromWantedList(wantedList, withQuantity);
            }
        );
    }



    /// <summary>
    /// palette追加メニューからの選択
    /// </summary>
    private void handleAddingMethodSelected(SBMenuItem item)
    {
        // Entries are matched on their exact menu text, including the trailing space in the LEGO
        // set entry, so a changed menu label stops matching. "Import a store inventory" does
        // nothing.
        if (item.OriginalText.Equals("Create an empty palette"))
        {
            OnClickNewEmptyPalette();
        }
        else if (item.OriginalText.Equals("Import a store inventory"))
        {
        }
        else if (item.OriginalText.Equals("Import a wanted list xml w/o quantity"))
        {
            OnClickImportingWantedListXml();
        }
        else if (item.OriginalText.Equals("Import a wanted list xml w/ quantity"))
        {
            OnClickImportingWantedListXml(true);
        }
        else if (item.OriginalText.Equals("Import a LEGO® set "))
        {
            if (_dontShowAgainPreference.Value)
            {
                OpenLEGOSetsTab();
            }
            else
            {
                // The window is hidden while the dialog is open. Cancel or "No" shows it again,
                // and the `if (gameObject)` check skips that when the window has already been
                // destroyed.
                gameObject.SetActive(false);
                
                var dialog = _yesNoDialogFactory.Create(s_DialogData);
                
                dialog.OnClickDontShowAgain += (value) =>
                {
                    // The checkbox value is saved as soon as it changes, whatever the user answers
                    // afterwards.
                    _dontShowAgainPreference.Value = value;
                };
                dialog.OnCancel += () =>
                {
                    if (gameObject)
                        gameObject.SetActive(true);
                };
                dialog.OnSubmit += (value) =>
                {
                    if (value)
                    {
                        // "Yes" goes to the tab, and OpenLEGOSetsTab destroys this window on the
                        // way.
                        OpenLEGOSetsTab();
                    }
                    else
                    {
                        if (gameObject)
                            gameObject.SetActive(true);
                    }
                };
                
            }
        }
    }

    private void OpenLEGOSetsTab()
    {
        // Destroy is deferred to the end of the frame, so the presenter below is still created and
        // switched to the LEGO sets tab.
        OnHandleClose();

        var presenter = _homeScreenControllerFactory.Create();
        presenter.GoToLEGOSetsTab();
    }

    private void initEventHandler()
    {
        // The prefab needs a Title/CloseButton child. The popup's selection callback is assigned
        // here, which replaces any earlier handler instead of adding to it.
        var btn = transform.Find("Title").Find("CloseButton").GetComponent<UIButton>();
        EventDelegate.Add(btn.onClick, OnHandleClose);

        m_popupListRoot.onSelectMenuItem = handleAddingMethodSelected;

        // Palette databaseの変更を監視
        PaletteDataBase.Instance.OnPaletteDataBaseChanged += updateFolderList;
    }

    /// <summary>
    /// Creates one folder item parented under flowlayout, with its label and GameObject name set to
    /// the palette name. Callers have to call flowlayout.Reposition afterwards for it to be laid
    /// out.
    /// </summary>
    private BuildingPalette_FolderItem instantiateFolderItem(BrickPalette palette)
    {
        if (paletteItemPrefFab == null)
        {
            paletteItemPrefFab = Resources.Load("BuildingPalette_PaletteItem") as GameObject;
        }

        var folderItemObj = Instantiate(paletteItemPrefFab);
        var folderItem = folderItemObj.GetComponent<BuildingPalette_FolderItem>();

        var name = folderItemObj.transform.Find("Label").GetComponent<UILabel>();
        name.text = palette.Name;
        folderItemObj.name = palette.Name;

        folderItemObj.transform.SetParent(flowlayout.transform);
        folderItemObj.transform.localScale = Vector3.one;
        folderItemObj.transform.localPosition = Vector3.zero;
        folderItem.BrickPalette = palette;
        // A click on this item's export button starts the save-as-XML flow for its palette.
        folderItem.OnExportClicked += HandleExportingWantedListXML;

        return folderItem;
    }

    private void HandleExportingWantedListXML(BrickPalette brickPalette)
    {
        // ファイル保存ダイアログ
        FileBrowserHelper.Current.SaveAsDialog("Export as xml",
            new[] { "xml" }, "Export", "Palette_" + brickPalette.Name,
            delegate (string filePath)
            {
                ExportBrickPaletteAsWantedListXMLToFileSystemWithProgressBoxAsync(brickPalette, filePath).Forget();
            }
        );
    }

    private async UniTaskVoid ExportBrickPaletteAsWantedListXMLToFileSystemWithProgressBoxAsync(BrickPalette brickPalette, string filePath)
    {
        // Creates a progress box if none exists. The loop below polls it for an abort on each
        // bucket and on each frame it waits.
        if (ProgressBox.current == null)
        {
            ProgressBox.Instance(true, true);
        }
        ProgressBox.current.setProgressInfo(0, 1, "Exporting...");

        // Palette の初期化
        if (!brickPalette.IsPaletteReady)
        {
            // The palette is initialised only when it isn't ready, so that AllBucketItemList is
            // filled.
            brickPalette.InitPalette();
        }
        var buckets = brickPalette.AllBucketItemList;

        // <Part ver, count> の Dictionary を作る
        var part2Count = new Dictionary<LDrawPart, int>();
        foreach (var bucket in buckets)
        {
            // ProgressBox による abort check
            if (ProgressBox.current?.IsAborted ?? false)
            {
                break;
            }

            // LDrawPart を作る
            var ldrawPart = new LDrawPart(bucket.ModelFileName);
            ldrawPart.ColorCode = bucket.ColorCode;
            
            // A quantity of zero or less counts as 1. Dictionary.Add throws if an equal LDrawPart
            // key is already present.
            part2Count.Add(ldrawPart, bucket.qty > 0 ? bucket.qty : 1 );
            
            // モデルをロード
            while (!_modelLibrary.IsModelLoaded(bucket.ModelFileName))
            {
                // ProgressBox による abort check
                if (ProgressBox.current?.IsAborted ?? false)
                {
                    break;
                }
                
                await UniTask.Yield();
            }
        }

        // On abort the progress box is closed and no file is written.
        if (ProgressBox.current?.IsAborted ?? false)
        {
            ProgressBox.current?.Complete();
            return;
        }

        var wantedList = _wantedListConverter.ConvertToWantedList(part2Count, brickPalette.Name);
        
        // The writer is disposed asynchronously once the XML has been written. The progress box is
        // completed only after WriteAsync finishes.
        await using var stream = new StreamWriter(filePath);
        {
            using (var xmlWriter = new WantedListXmlWriter(stream))
            {
                await xmlWriter.WriteAsync(wantedList);
                if (ProgressBox.current != null)
                {
                    ProgressBox.current?.Complete();
                }
            }
        }
    }

    private void updateFolderList()
    {
        foreach (Transform transform in flowlayout.GetChildList())
        {
            // DestroyImmediate removes the old items at once, so Reposition below lays out only
            // the items built now.
            DestroyImmediate(transform.gameObject);
        }

        foreach (var palette in PaletteDataBase.Instance.Palettes)
        {
            // The built-in palettes (Recent, New Parts, Custom Parts, main, Hidden Parts), contest
            // palettes and My Collection palettes are left out, so only user palettes are listed.
            if (palette != PaletteDataBase.Instance.Recent
                && palette != PaletteDataBase.Instance.NewParts
                && palette != PaletteDataBase.Instance.CustomParts
                && palette != PaletteDataBase.Instance.MainPalette
                && palette != PaletteDataBase.Instance.HiddenParts
                && palette.IsAContestPalette == false
                && palette.IsMyCollectionPalette == false)
            {
                instantiateFolderItem(palette);
            }
        }

        flowlayout.Reposition();
        // The scroll view goes back to its start position each time the list is rebuilt.
        m_scrollView.ResetPosition();
    }

    void OnDestroy()
    {
        if (PaletteDataBase.Instance != null)
        {
            // Unsubscribing stops the database from calling updateFolderList on a destroyed
            // window. Disposing the shadow removes the input block.
            PaletteDataBase.Instance.OnPaletteDataBaseChanged -= updateFolderList;
        }
        _shadow?.Dispose();
    }

    /// <summary>
    /// Called by the close button and by OpenLEGOSetsTab.
    /// </summary>
    public void OnHandleClose()
    {
        Destroy(gameObject);
    }

    [Inject]
    public void Init(
        IHomeScreenPresenter.Factory homeScreenControllerFactory,
        YesNoDialogWithDontShowAgainCheckBox_Factory yesNoDialogFactory,
        YesNoDialogDontShowAgainPreferences dontShowAgainPreferences,
        IOverlayShadowRoot shadowRoot,
        IWantedListConverter wantedListConverter,
        IModelLibrary modelLibrary,
        IFileSystemService fileSystemService,
        IWantedListPaletteCreator wantedListPaletteCreator
    )
    {
        _homeScreenControllerFactory = homeScreenControllerFactory;
        _yesNoDialogFactory = yesNoDialogFactory;
        // Only the LEGO-set message preference is kept from the injected preferences object.
        _dontShowAgainPreference = dontShowAgainPreferences.DontShowLEGOSetPaletteMessage;
        _shadowRoot = shadowRoot;
        _wantedListConverter = wantedListConverter;
        _modelLibrary = modelLibrary;
        _fileSystemService = fileSystemService;
        _wantedListPaletteCreator = wantedListPaletteCreator;
    }
}
