/*
 * Connects a native macOS menu bar library, MenuBar, to the app, addressing menu items by their
 * visible titles. Start, only in the macOS player, builds the menu, fills Open Recent and
 * subscribes to recent-list, undo/redo and page-view selection events. Every frame Update drains
 * the library's command queue, sending Open Recent entries to the model loader and other items to
 * Ins_MenuHandler, then refreshes enabled states and labels. Selection changes only set a flag
 * that the next Update applies, while undo/redo items change directly on their event.
 */
using System.Runtime.InteropServices;
using Script.Services;
using Script.Supports;
using Studio.Application.Services.Backend;
using UndoRedo;
using UnityEngine;
using Zenject;

public class Ins_MenubarForMac : MonoBehaviour
{
    [DllImport("MenuBar")]
    static extern void initMenuBarForIns();

    [DllImport("MenuBar")]
    static extern void initMenuBarForBuild();

    [DllImport("MenuBar")]
    static extern int getCommandSize();

    [DllImport("MenuBar")]
    static extern System.IntPtr getCommand();

    [DllImport("MenuBar")]
    static extern void removeCommand();

    [DllImport("MenuBar")]
    static extern bool isInitialized();

    [DllImport("MenuBar")]
    static extern void enable(string target);

    [DllImport("MenuBar")]
    static extern void enableAction(string target);

    [DllImport("MenuBar")]
    static extern void disable(string target);

    [DllImport("MenuBar")]
    static extern void disableAction(string target);

    [DllImport("MenuBar")]
    static extern void setCheck(string target, bool state);

    [DllImport("MenuBar")]
    static extern void setName(string target, string newName);

    [DllImport("MenuBar")]
    static extern void addMenuItem(string target, string newMenuItemName, bool isRegisterToMap);

    [DllImport("MenuBar")]
    static extern void addSeparator(string target);

    [DllImport("MenuBar")]
    static extern void clearSubMenu(string target);

    [DllImport("MenuBar")]
    static extern void setVersion(string target);

    /// <summary>
    /// Set by the selection event and consumed once in Update, so several changes within one frame
    /// cause a single refresh.
    /// </summary>
    private bool isNeedToUpdateMenuBySeletionState = false;
    
    /// <summary>
    /// Filled by the injected Init; Start and OnDestroy use _undoRedoService, so injection has to
    /// happen before them.
    /// </summary>
    ILoadedFileService _loadedFileService;
    IUndoRedoService _undoRedoService;
    ICopyNPasteService _copyNPasteService;

    /// <summary>
    /// The item is always addressed by the title "Enter Full Screen"; the non-full-screen branch
    /// sets that same text back.
    /// </summary>
    void ChangeFullScreenLabel(bool isFullScreen)
    {
        string fromText = "Enter Full Screen";
        string toText = "Exit Full Screen";
        if (isFullScreen)
        {
            setName(fromText, toText);
        }
        else
        {
            setName(fromText, fromText);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Native calls are made only in a built macOS player; the editor and other platforms
        // return here.
        if (Application.isEditor)
        {
            return;
        }
        if (Application.platform != RuntimePlatform.OSXPlayer)
        {
            return;
        }
        // Each pass reads the front command, removes it, then handles it and re-reads the size, so
        // every queued command is handled once and an empty queue (size 0) does nothing.
        int size = getCommandSize();
        while (size > 0)
        {
            // Marshal.PtrToStringAnsi returns null for a zero pointer, which handleCommand
            // ignores.
            string command = Marshal.PtrToStringAnsi(getCommand());
            removeCommand();
            handleCommand(command);
            size = getCommandSize();
        }
        if (isNeedToUpdateMenuBySeletionState)
        {
            isNeedToUpdateMenuBySeletionState = false;
            updateMenuItemBySelectionState();
        }
        // General items are refreshed every frame, unlike undo/redo and selection items, which
        // wait for their events.
        updateMenuItemGeneral();
    }

    private void handleCommand(string command)
    {
        if (command == null)
        {
            return;
        }
        // While UICamera.filterEventNotifyByTag has any entry, menu commands are dropped, not
        // deferred.
        if (UICamera.filterEventNotifyByTag.Count != 0)
        {
            return;
        }

        // A command needs exactly three colon-separated fields with "Select" first; the middle
        // field is the menu path with one title per line, so "Select:Edit\nUndo:x" yields the
        // chain Edit, Undo and the clicked title Undo.
        string[] commandTokens = command.Split(':');
        if (commandTokens.Length != 3)
        {
            return;
        }

        if (!(commandTokens[0].Equals("Select")))
        {
            return;
        }

        string[] menuChainToken = commandTokens[1].Split('\n');
        // When the parent menu is Open Recent, the clicked title is a model path, since
        // updateOpenRecentMenu adds paths as item titles; the one exception is Clear Recent List.
        if (menuChainToken.Length > 1 && menuChainToken[menuChainToken.Length - 2].Equals("Open Recent"))
        {
            Preference.RecentlyOpenedModels recentlyOpenedModels = Preferences.Instance.RecentlyOpenedModels;
            string targetName = menuChainToken[menuChainToken.Length - 1];
            {
                if (targetName.Equals("Clear Recent List"))
                {
                    recentlyOpenedModels.Clear();
                    return;
                }
                BelleMexWrapper.Instance.openModelByPath(targetName);
                return;
            }
        }
        // Only the last title is passed on, so items with the same title in different menus reach
        // the handler the same way.
        string clickedMenuText = menuChainToken[menuChainToken.Length - 1];
        if (Ins_MenuHandler.Current != null)
        {
            Ins_MenuHandler.Current.handleMenuSelection(clickedMenuText);
        }
    }

    void updateLoginState()
    {
        if (BffAccessTokenService.Instance.IsLoggedIn)
        {
            setName("Log in...", BffAccessTokenService.Instance.LoggedInUser?.Username);
            enable("Log Out");
            disableAction("Log in...");
            enable("Upload to My Baseplate...");
            enable("Build Together");
        }
        else
        {
            setName("Log in...", "Log in...");
            disable("Log Out");
            enableAction("Log in...");
            disable("Upload to My Baseplate...");
            disable("Build Together");
        }
    }

    void updateOpenRecentMenu()
    {
        // The submenu is rebuilt from scratch, walking the list from last to first, so a list a,
        // b, c shows c, b, a; only the Clear Recent List item is added with registration to the
        // map.
        clearSubMenu("Open Recent");
        var list = Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList;
        for (int i = list.Count - 1; i >= 0; i--)
        {
            string curName = list[i];
            addMenuItem("Open Recent", curName, false);
        }
        if (list.Count != 0)
        {
            addSeparator("Open Recent");
        }
        addMenuItem("Open Recent", "Clear Recent List", true);
        if (Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count == 0)
        {
            disable("Clear Recent List");
        }
    }

    void updateMenuItemByUndoRedo()
    {
        // Runs on OnChanged, so these two items keep whatever state the native menu starts with
        // until the first undo/redo change.
        if (_undoRedoService.IsRedoStackEmpty)
        {
            disable("Redo");
        }
        else
        {
            enable("Redo");
        }
        if (_undoRedoService.IsUndoStackEmpty)
        {
            disable("Undo");
        }
        else
        {
            enable("Undo");
        }
    }

    void updateMenuItemGeneral()
    {
        if (_copyNPasteService.IsEmpty)
        {
            disable("Paste");
        }
        else
        {
            // Paste is also disabled while a text box has keyboard focus, even when the copy
            // service holds content.
            if (KeyboardShortCutManager.IsFocusInTextBox())
            {
                disable("Paste");
            }
            else
            {
                enable("Paste");
            }
        }

        // Both hide items are usable only in PageDesign mode; their labels switch to Show while
        // the panel is hidden but are still looked up by the Hide title.
        if (InstructionModeUIManager.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign)
        {
            enable("Hide Navigator");
            enable("Hide Inspector");
        }
        else
        {
            disable("Hide Navigator");
            disable("Hide Inspector");
        }
        if (Ins_PageDesign_Navigator.Current != null && Ins_PageDesign_Navigator.Current.IsHide)
        {
            setName("Hide Navigator", "Show Navigator");
        }
        else
        {
            setName("Hide Navigator", "Hide Navigator");
        }

        if (Ins_PageDesign_Properties.current != null && Ins_PageDesign_Properties.current.IsHide)
        {
            setName("Hide Inspector", "Show Inspector");
        }
        else
        {
            setName("Hide Inspector", "Hide Inspector");
        }
        // Only the Save calls check isInitialized; the other calls in this method do not.
        if (_loadedFileService.LoadedFile != null && _loadedFileService.LoadedFile.IsModified)
        {
            if (isInitialized())
            {
                enable("Save");
            }
        }
        else
        {
            if (isInitialized())
            {
                disable("Save");
            }
        }
        ChangeFullScreenLabel(Screen.fullScreen);
    }
    void updateMenuItemBySelectionState()
    {
        // With no page view the method returns, leaving the arrange, copy and delete items as they
        // were.
        if (Ins_PageDesign_PageView.Current == null)
        {
            return;
        }
        if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.None)
        {
            disable("Bring Forward");
            disable("Bring to Front");
            disable("Send Backward");
            disable("Send to Back");
        }
        else
        {
            enable("Bring Forward");
            enable("Bring to Front");
            enable("Send Backward");
            enable("Send to Back");
        }
        //copy
        if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Image ||
            Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Text ||
            Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Arrow ||
            Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SizeGuide ||
            Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.ColorGuide)
        {
            enable("Copy");
            enable("Cut");
        }
        else
        {
            disable("Copy");
            disable("Cut");
        }
        //delete
        if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Image ||
            Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Text ||
            Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Arrow ||
            Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SizeGuide ||
            Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.ColorGuide ||
            Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.BOM)
        {
            // Delete accepts BOM in addition to the five copyable types, so a selected BOM can be
            // deleted but not copied or cut.
            enable("Delete");
        }
        else
        {
            disable("Delete");
        }
    }

    /// <summary>
    /// Zenject injection point supplying the three services used by the menu updates.
    /// </summary>
    [Inject]
    public void Init(ILoadedFileService loadedFileService, IUndoRedoService undoRedoService, ICopyNPasteService copyNPasteService)
    {
        _loadedFileService = loadedFileService;
        _undoRedoService = undoRedoService;
        _copyNPasteService = copyNPasteService;
    }

    void Start()
    {
        if (Application.platform != RuntimePlatform.OSXPlayer)
        {
            return;
        }
        // The menu is built before subscribing and before the first Open Recent fill, which needs
        // the menu to exist.
        initMenuBarForIns();
        Preferences.Instance.RecentlyOpenedModels.Changed += updateOpenRecentMenu;
        updateOpenRecentMenu();
        _undoRedoService.OnChanged += updateMenuItemByUndoRedo;
        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleSelectingComponentChanged;
    }

    void OnDestroy()
    {
        // Unsubscribing runs on every platform, including those where Start returned early;
        // removing a handler that was never added has no effect in C#.
        _undoRedoService.OnChanged -= updateMenuItemByUndoRedo;
        Preferences.Instance.RecentlyOpenedModels.Changed -= updateOpenRecentMenu;
        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleSelectingComponentChanged;
    }

    void HandleSelectingComponentChanged()
    {
        isNeedToUpdateMenuBySeletionState = true;
    }
}
