/*
 * Shows one tab per open file in a scrolling flow row, with previous and next arrows, a home
 * button, and a new-model button placed after the last tab. The list of open files and the current
 * file live in TabbarManager; this component mirrors them in _tabbedLdrawFileToItem. Opening a
 * file takes two steps: FileLoadingSignal saves the step list state and sets _isNeedUpdate, then
 * FileFullyLoadedSignal promotes it to _isNeedUpdate2, and LateUpdate adds or selects the tab.
 * Arrows, tab clicks and closing switch files through BelleMex, then refresh arrows, scroll and
 * button position in UpdateTabItemButtons.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Studio.Presentation.UI.Presenters.HomeScreen;
using Script.Services;
using Zenject;
using System.Linq;
using Studio.Application.Signals.FileState;
using Script.StudioZenject.Signals.Model;
using Direction = UIScrollView.Movement;

public class Tabbar : MonoBehaviour
{
    [SerializeField]
    private SBButton _homeButton;
    [SerializeField] private UIFlow _flowLayout;
    [SerializeField] private GameObject _tabItemPrefab;
    [SerializeField] private TabBar_NavigationTab _prevTabButton;
    [SerializeField] private TabBar_NavigationTab _nextTabButton;
    [SerializeField] private SBButton _newModelButton;
    [SerializeField] private UIScrollView _scrollView;

    /// <summary>
    /// Filled by instantiateTabItem from TabbarManager's file list; an entry is removed only when
    /// its tab closes.
    /// </summary>
    private Dictionary<LDrawFile, Tabbar_TabItem> _tabbedLdrawFileToItem = new Dictionary<LDrawFile, Tabbar_TabItem>();

    public Dictionary<LDrawFile, Tabbar_TabItem> OpenedTabMap
    {
        get { return _tabbedLdrawFileToItem; }
    }

    public static Tabbar Current { get; private set; }

    /// <summary>
    /// Set when a file starts loading and cleared at full load.
    /// </summary>
    private bool _isNeedUpdate;
    /// <summary>
    /// Set only when a full load follows a loading signal; a full load without one leaves the tabs
    /// alone. LateUpdate consumes it.
    /// </summary>
    private bool _isNeedUpdate2;
    
    private IHomeScreenPresenter.Factory _homeScreenFactory;
    private BelleMex _belleMex;
    private GameWorld _gameWorld;
    private TabbarManager _tabbarManager;
    private ILoadedFileService _loadedFileService;
    private ILoadedFileServiceSetter _loadedFileServiceSetter;
    private Preferences _preferences;
    private SignalBus _signalBus;

    public void UpdateTabbarItemForCollaboration(LDrawFile targetFile, bool isCollaborated = true)
    {
        // Files without a tab are ignored.
        if (_tabbedLdrawFileToItem.ContainsKey(targetFile))
        {
            _tabbedLdrawFileToItem[targetFile].IsCollaboratedModel = isCollaborated;;
        }
    }

    void OnClickPrevTab()
    {
        if (_tabbarManager.tabbedLDrawFileList.Count == 0)
        {
            return;;
        }
        int idx = _tabbarManager.tabbedLDrawFileList.IndexOf(_tabbarManager.currentOpeningLDrawFile);
        // At the first tab there is no previous file, so nothing happens; the next-tab handler
        // stops the same way at the last tab.
        if (idx == 0)
        {
            return;
        }
        _tabbarManager.currentOpeningLDrawFile = _tabbarManager.tabbedLDrawFileList[idx - 1];
        _belleMex.OpenModelByLDrawFile(_tabbarManager.currentOpeningLDrawFile);
        UpdateTabItemButtons();
    }

    void OnClickNextTab()
    {
        if (_tabbarManager.tabbedLDrawFileList.Count == 0)
        {
            return;;
        }
        int idx = _tabbarManager.tabbedLDrawFileList.IndexOf(_tabbarManager.currentOpeningLDrawFile);
        if (idx == _tabbarManager.tabbedLDrawFileList.Count - 1)
        {
            return;
        }
        _tabbarManager.currentOpeningLDrawFile = _tabbarManager.tabbedLDrawFileList[idx + 1];
        _belleMex.OpenModelByLDrawFile(_tabbarManager.currentOpeningLDrawFile);
        UpdateTabItemButtons();
    }

    void UpdateTabItemsAfterCompleteOpenModel()
    {
        LDrawFile file = _loadedFileService.LoadedFile;
        // A file that already has a tab just gets its toggle selected, which skips re-adding it
        // and re-hiding its parts.
        if (_tabbarManager.tabbedLDrawFileList.Contains(file))
        {
            //탭 토글 바꿔주기
            Tabbar_TabItem tabItem;
            if (_tabbedLdrawFileToItem.TryGetValue(_loadedFileService.LoadedFile, out tabItem) == true)
            {
                tabItem.GetComponent<UIToggle>().Set(true, true);
            }
            return;
        }
        _tabbarManager.tabbedLDrawFileList.Add(file);
        instantiateTabItem(file);
        _tabbarManager.currentOpeningLDrawFile = file;
        UpdateTabItemButtons();

        // Parts flagged hidden in any submodel of the new file are collected and hidden together
        // once the tab exists.
        List<LDrawPart> hideparts = new List<LDrawPart>();
        foreach (LDrawModel model in _loadedFileService.LoadedFile.SubModels)
        {
            foreach (LDrawPart part in model.SubLDrawPartsList)
            {
                if (part.IsHided == true)
                {
                    hideparts.Add(part);
                }
            }
        }
        _belleMex.hideBricks(hideparts, true);
    }

    void OnClickTabItem(LDrawFile ldrawFile)
    {
        // Clicking the tab of the file that is already loaded does nothing, so that file is not
        // reopened.
        if (ReferenceEquals(_loadedFileService.LoadedFile, ldrawFile) == false)
        {
            _belleMex.OpenModelByLDrawFile(ldrawFile);
            _tabbarManager.currentOpeningLDrawFile = ldrawFile;
            UpdateTabItemButtons();
        }
    }

    void OnCloseTabItem(LDrawFile ldrawFile)
    {
        // Clears every per-file record for the closed file before FileClosedSignal is fired.
        _tabbarManager.tabbedLDrawFileList.Remove(ldrawFile);
        _tabbarManager.unregisterHiddenParts(ldrawFile);
        _tabbarManager.tabbedLdrawFileToPovExportDir.Remove(ldrawFile);
        _tabbedLdrawFileToItem.Remove(ldrawFile);

        _signalBus.Fire(new FileClosedSignal(ldrawFile.FilePath));

        //All closed
        if (_tabbarManager.tabbedLDrawFileList.Count == 0)
        {
            // With no tabs left, the current file and the loaded file are cleared, and the home
            // screen is created unless the game world is on its exit routine.
            _tabbarManager.currentOpeningLDrawFile = null;
            _signalBus.Fire<AllFilesClosedSignal>();

            _loadedFileServiceSetter.ClearLoadedFile();
            if (_gameWorld.IsOnExitRoutine == false)
            {
                _homeScreenFactory.Create();
            }
        }
        else if (ReferenceEquals(_loadedFileService.LoadedFile, ldrawFile) == true)
        {
            //open last file
            _tabbarManager.currentOpeningLDrawFile = _tabbarManager.tabbedLDrawFileList[_tabbarManager.tabbedLDrawFileList.Count - 1];
            // When the closed tab held the loaded file, the last remaining tab is opened; closing
            // a background tab keeps the current file.
            _belleMex.OpenModelByLDrawFile(_tabbarManager.currentOpeningLDrawFile);
        }

        _flowLayout.Reposition();
        _scrollView.UpdatePosition();

        Vector3 localPosition = _scrollView.transform.localPosition;
        float droppedValue = 0f;
        float maxWidth = _scrollView.panel.width;
        // Keeps the row's x within minX and 0 after a tab is removed. With an 800 wide panel and a
        // 1000 wide row, minX is -200, so x = -350 becomes -200. When the row is narrower than the
        // panel, minX is 0 and the row is pinned to the left.
        float minX = Mathf.Min(droppedValue, maxWidth - _flowLayout.width);
        if (localPosition.x < minX)
        {
            localPosition.x = minX;
            _scrollView.transform.localPosition = localPosition;
        }
        else if (localPosition.x > 0f)
        {
            localPosition.x = 0f;
            _scrollView.transform.localPosition = localPosition;
        }
        
        UpdateTabItemButtons();

        // A collaboration on the closed file is ended as well.
        if (CollaborationManager.current != null && ReferenceEquals(CollaborationManager.current.TargetFile, ldrawFile))
        {
            CollaborationManager.current.Close();
        }
    }

    private void OnUpdateTabItem(LDrawFile ldrawFile)
    {
        UpdateTabItemButtons();
    }
    
    void instantiateTabItem(LDrawFile newFile)
    {
        // Each tab is a prefab instance under the flow layout, with its scale reset to one after
        // parenting.
        GameObject tabItemObj = Instantiate(_tabItemPrefab, _flowLayout.transform);
        tabItemObj.transform.localScale = Vector3.one;

        Tabbar_TabItem tabItem = tabItemObj.GetComponent<Tabbar_TabItem>();
        tabItem.ActiveFile = newFile;
        // The new tab is selected at once; its close, click and label events feed back into this
        // component.
        tabItemObj.GetComponent<UIToggle>().Set(true, true);

        tabItem.onClose += OnCloseTabItem;
        tabItem.onClick += OnClickTabItem;
        tabItem.onUpdateLabel += OnUpdateTabItem;

        _flowLayout.Reposition();
        _tabbedLdrawFileToItem[newFile] = tabItem;

        //Reconnect Colloboration
        if (CollaborationManager.current != null && ReferenceEquals(newFile, CollaborationManager.current.TargetFile) && newFile != null)
        {
            // A tab created for the file the collaboration manager is targeting is flagged as
            // collaborated.
            tabItem.IsCollaboratedModel = true;
        }
    }

    void InitEventHandler()
    {
        _prevTabButton.OnClicked += OnClickPrevTab;
        _nextTabButton.OnClicked += OnClickNextTab;
        
        EventDelegate.Add(_newModelButton.onClick, () =>
        {
            MenuHandler.Current.HandleNew();
        });
        
        EventDelegate.Add(_homeButton.onClick, () =>
        {
            _homeScreenFactory.Create();
        });
        
        _signalBus.Subscribe<FileLoadingSignal>(HandleOpenLDrawFile);
        _signalBus.Subscribe<FileFullyLoadedSignal>(HandleOnCompleteOpenModel);
        _preferences.onScreenSizeChanged += UpdateTabItemButtons;
    }

    private void HandleOpenLDrawFile()
    {
        // Stores the collapsing state of the file that is still current, before the new file
        // loads.
        _tabbarManager.saveBelleMexState();
        _isNeedUpdate = true;
    }

    private void HandleOnCompleteOpenModel()
    {
        if (_isNeedUpdate)
        {
            _isNeedUpdate2 = true;
        }
        _isNeedUpdate = false;
    }

    /// <summary>
    /// Refreshes arrow states, scrolls the current tab into view and moves the new-model button.
    /// With no tabs, only the button is moved, to x = 0.
    /// </summary>
    void UpdateTabItemButtons()
    {
        if (_tabbarManager.tabbedLDrawFileList.Count == 0)
        {
            _newModelButton.transform.localPosition = new Vector3(0.0f, _newModelButton.transform.localPosition.y, _newModelButton.transform.localPosition.z);
            return;
        }
        _flowLayout.transform.localPosition = Vector3.zero;
        int idx = _tabbarManager.tabbedLDrawFileList.IndexOf(_tabbarManager.currentOpeningLDrawFile);

        // Arrows are disabled at the ends; with a single tab, idx 0 is also the last index, so
        // both arrows are disabled.
        if (idx == 0)
        {
            _prevTabButton.SetState(SBButtonColor.State.Disabled, false);
        }
        else
        {
            _prevTabButton.SetState(SBButtonColor.State.Normal, false);
        }

        if (idx == _tabbarManager.tabbedLDrawFileList.Count -1)
        {
            _nextTabButton.SetState(SBButtonColor.State.Disabled, false);
        }
        else
        {
            _nextTabButton.SetState(SBButtonColor.State.Normal, false);
        }

        //Update scroll view
        Tabbar_TabItem tabItem;
        if(_tabbedLdrawFileToItem.TryGetValue(_tabbarManager.currentOpeningLDrawFile, out tabItem) == false)
        {
            return;
        }

        Vector3 scrollPosition = _scrollView.transform.localPosition;
        int scrollViewWidth = (int)_scrollView.GetComponent<UIPanel>().width;

        Vector3 tabPosition = tabItem.transform.localPosition;
        int tabWidth = tabItem.GetComponent<UIWidget>().width;
         
        // The visible strip runs from -scrollPosition.x to that value plus the panel width. A tab
        // left of the strip is aligned to its left edge. A tab past the right edge is scrolled
        // just into view: with width 800, scroll x 0 and a tab at 700 of width 150, x drops by
        // 700+150+0-800 = 50, to -50.
        if ( tabPosition.x < -scrollPosition.x)
        {
            scrollPosition.x = -tabPosition.x;
            _scrollView.transform.localPosition = scrollPosition;
        }
        else if ( tabPosition.x + tabWidth > -scrollPosition.x + scrollViewWidth)
        {
            scrollPosition.x -= tabPosition.x + tabWidth + scrollPosition.x - scrollViewWidth;
            _scrollView.transform.localPosition = scrollPosition;
        }

        _flowLayout.Reposition();

        //Update new model button
        //마지막 탭의 위치에 따라 버튼의 위치도 바뀜
        if (_tabbedLdrawFileToItem.TryGetValue(_tabbarManager.tabbedLDrawFileList[_tabbarManager.tabbedLDrawFileList.Count - 1], out tabItem) == true)
        {
            // The button sits right after the last tab in panel space, but never further right
            // than 62 units left of the arrow buttons' parent.
            Vector3 position = new Vector3(Mathf.Min(scrollPosition.x + tabItem.transform.localPosition.x + tabItem.GetComponent<UIWidget>().width, _prevTabButton.transform.parent.localPosition.x - 62f), 0f, 0f);

            _newModelButton.transform.localPosition = position;
        }

        // Fired with an empty array after every refresh that reaches this point.
        _signalBus.Fire(new PrimitivesVisibilityChangedSignal(Array.Empty<LDrawPrimitive>()));
    }

    void Awake()
    {
        // Uses the injected services, so Init must have run before Awake.
        InitEventHandler();
        Current = this;
    }

    private void Start()
    {
        ReloadPrevTabbar();
    }

    private void OnDestroy()
    {
        _preferences.onScreenSizeChanged -= UpdateTabItemButtons;
        
        _signalBus.TryUnsubscribe<FileLoadingSignal>(HandleOpenLDrawFile);
        _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(HandleOnCompleteOpenModel);
    }

    void ReloadPrevTabbar()
    {
        // Recreates a tab for every file TabbarManager already lists; arrows and scroll are
        // refreshed only if the loaded file is one of them.
        foreach (var file in _tabbarManager.tabbedLDrawFileList)
        {
            instantiateTabItem(file);
        }
        var file2 = _loadedFileService.LoadedFile;
        if (_tabbarManager.tabbedLDrawFileList.Contains(file2))
        {
            //탭 토글 바꿔주기
            Tabbar_TabItem tabItem;
            if (_tabbedLdrawFileToItem.TryGetValue(file2, out tabItem) == true)
            {
                tabItem.GetComponent<UIToggle>().Set(true, true);
            }
            UpdateTabItemButtons();
        }
    }

    private void LateUpdate()
    {
        // Pending tab work waits until a file is loaded, then runs once, late in the frame.
        if (_loadedFileService.LoadedFile == null)
        {
            return;
        }
        if (_isNeedUpdate2)
        {
            UpdateTabItemsAfterCompleteOpenModel();
            _isNeedUpdate2 = false;
        }
    }

    /// <summary>
    /// Zenject method injection; it only stores the services.
    /// </summary>
    [Inject]
    public void Init(IHomeScreenPresenter.Factory homeScreenFactory, BelleMex belleMex, ILoadedFileService loadedFileService, ILoadedFileServiceSetter loadedFileServiceSetter, GameWorld gameWorld, TabbarManager tabbarManager, Preferences preferences, SignalBus signalBus)
    {
        _homeScreenFactory = homeScreenFactory;
        _belleMex = belleMex;
        _loadedFileService = loadedFileService;
        _loadedFileServiceSetter = loadedFileServiceSetter;
        _gameWorld = gameWorld;
        _tabbarManager = tabbarManager;
        _preferences = preferences;
        _signalBus = signalBus;
    }
}
