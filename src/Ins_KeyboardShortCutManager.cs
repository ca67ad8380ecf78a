/*
 * Turns key presses into editor commands for the instruction editor. Start builds two maps: family
 * names to command lists for the shortcut settings UI, and lower-case key strings such as "ctrl+a"
 * to commands, loaded from preferences and then completed with static and platform defaults. OnGUI
 * catches raw key-down events, PreprocessKeyDownEvent fills in navigation key codes and drops a
 * repeated Cmd+V, and OnKey offers the key to the view stack before it reaches the onKey
 * subscribers and the command switch in handleKey. GetShortcutItem rebuilds the key string from
 * live modifier state, so a lookup only matches strings written in its Shift, Cmd, Ctrl, Alt
 * order. Init must inject the services before Start runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Script.InstructionMaker;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.Presentation.Events;
using Studio.UI;
using Studio.DataModel.Preferences.DataTypes;

/// <summary>
/// keyboard shortcut
/// </summary>
public class Ins_KeyboardShortCutManager : MonoBehaviour
{

    /// <summary>
    /// App Service : Callback to show notification command overwrite by conflicting.
    /// </summary>
    public static OverwriteNotoficationDelegate onShortcutOverwrited;


    /// <summary>
    /// Set in Start after the maps are built and cleared in OnDestroy, so it stays null until
    /// initDictionary has finished.
    /// </summary>
    public static Ins_KeyboardShortCutManager current;

    /// <summary>
    /// Enum for face types in brick creation
    /// </summary>
    private enum FaceTypeT
    {
        /// <summary>
        /// Chooses which face part file addBrick loads for one side of the six-sided shape.
        /// </summary>
        plane,
        stud,
        hole
    }
    /// <summary>
    ///  event to notified key code
    /// </summary>
    public static KeyCodeDelegate onKey;

    /// <summary>
    /// Service injected via Zenject - ready to use
    /// </summary>
    private Ins_PageDesignZoomController _insPageDesignZoomController;

    /// <summary>
    /// SignalBus injected by Zenject for publishing events
    /// </summary>
    private SignalBus _signalBus;
    
    /// <summary>
    /// Service injected by Zenject
    /// </summary>
    private IKeyboardShortcutsMapService _keyboardShortcutsMapService;
    
    /// <summary>
    /// View stack injected by Zenject
    /// </summary>
    private IViewStack _viewStack;

    /// <summary>
    /// Set by the first Command+V in PreprocessKeyDownEvent and cleared when a second one arrives
    /// within a second, so only one of each close pair of paste events gets through.
    /// </summary>
    private bool ignoreDuplicatedPaste = false;

    /// <summary>
    /// Holds the text-box check from the most recent OnKey call, which picks between handleKey and
    /// the text-box handlers.
    /// </summary>
    private bool isLastSelectedItemTextBox;

    /// <summary>
    /// Filled once by initDictionary; its keys are family names and its lists keep the order in
    /// which the commands were added, for display.
    /// </summary>
    private Dictionary<string, List<KeyboardShortcut>> m_familyNameToCustomShortcutItemListDic = new();
    /// <summary>
    /// Live lookup used by GetShortcutItem; keys are lower-case key strings such as
    /// "ctrl+alt+alpha1". initDictionary replaces it with the preference dictionary, and
    /// UpdateShortcut changes it in place.
    /// </summary>
    private Dictionary<string, KeyboardShortcut> m_keyStringToShortcutItemDic = new();

    /// <summary>
    /// Selection manager injected via Zenject
    /// </summary>
    private SelectionManager _selectionManager;
    /// <summary>
    /// Family name to custom shortcut item list dictionary
    /// </summary>
    public Dictionary<string, List<KeyboardShortcut>> FamilyNameToCustomShortcutItemListDic => m_familyNameToCustomShortcutItemListDic;
    
    /// <summary>
    /// Key string to shortcut item dictionary
    /// </summary>
    public Dictionary<string, KeyboardShortcut> KeyStringToShortcutItemDic => m_keyStringToShortcutItemDic;

    /// <summary>
    /// Built lazily by the property below and kept for the life of the component; it never reads
    /// user preferences.
    /// </summary>
    private Dictionary<string, KeyboardShortcut> m_DefaultKeyStringToShortcutItemDic;

    /// <summary>
    /// Default key string to shortcut item dictionary
    /// </summary>
    public Dictionary<string, KeyboardShortcut> DefaultKeyStringToShortcutItemDic{
        get{
            // The first read builds the defaults in the same order initDictionary uses for an
            // empty preference: static shortcuts, then platform keys, then duplicate removal.
            if(m_DefaultKeyStringToShortcutItemDic == null){
                m_DefaultKeyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcut>();
                InitStaticShortcuts(m_DefaultKeyStringToShortcutItemDic);
                // The Cmd table on macOS, both editor and player; every other platform gets the
                // Ctrl table.
                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer){

                    resetCustomShortcut_Mac(m_DefaultKeyStringToShortcutItemDic);

                }else{
                    resetCustomShortcut_Win(m_DefaultKeyStringToShortcutItemDic);
                }
                // Duplicate removal comes last so that a command bound by both the static map and
                // the platform table keeps only one non-static key string.
                removeDuplicatedKeyMap(m_DefaultKeyStringToShortcutItemDic);
            }
            return m_DefaultKeyStringToShortcutItemDic;
        }
    }

    /// <summary>
    /// Whether to ignore keyboard events
    /// </summary>
    public bool IgnoreEvent { get; set; }

    /// <summary>
    /// whether tutorial mode is on, in which case keyboard shortcut is disabled.
    /// </summary>
    public bool IsTutorialModeOn { get; set; } = false;


    /// <summary>
    /// Whether the Command key is pressed
    /// </summary>
    public static bool IsCommand
    {
        get
        {
            // The Command key is only reported on macOS, so on Windows GetShortcutItem never adds
            // "cmd+" to a key string and Cmd bindings can't match there.
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer){
                return Input.GetKey (KeyCode.LeftCommand) || Input.GetKey (KeyCode.RightCommand);
            }
            
            // Reads Input at the moment of the call rather than the modifiers of the GUI event, so
            // it shows the keys held during the frame in which the lookup runs.
            return false;
        }
    }

    /// <summary>
    /// Whether the Ctrl key is pressed
    /// </summary>
    public static bool IsCtrl
    {
        get
        {
            return Input.GetKey (KeyCode.LeftControl) || Input.GetKey (KeyCode.RightControl);
        }
    }

    /// <summary>
    /// Whether the left shift or right shift is pressed
    /// </summary>
    public static bool IsShift
    {
        get
        {
            return Input.GetKey (KeyCode.LeftShift) || Input.GetKey (KeyCode.RightShift);
        }
    }

    /// <summary>
    /// Whether the left alt or right alt is pressed
    /// </summary>
    public static bool IsAlt
    {
        get
        {
            return Input.GetKey (KeyCode.LeftAlt) || Input.GetKey (KeyCode.RightAlt);
        }
    }

    /// <summary>
    /// Builds the family lists and loads the user's key map, then fires
    /// KeyboardShortcutsUpdatedSignal. It relies on _signalBus and _keyboardShortcutsMapService
    /// from Init. It is meant to run once, because Dictionary.Add throws ArgumentException when a
    /// family name such as "File" is already present.
    /// </summary>
    private void initDictionary()
    {
        List<KeyboardShortcut> shortcutItemList = new();
        shortcutItemList = new List<KeyboardShortcut>();
        // The list is added to the dictionary before it is filled; the dictionary holds the
        // reference, so later Adds still show up under "File".
        m_familyNameToCustomShortcutItemListDic.Add("File", shortcutItemList);
        shortcutItemList.Add(KeyboardShortcut.Open);
        shortcutItemList.Add(KeyboardShortcut.Save);
        shortcutItemList.Add(KeyboardShortcut.SaveAs);
        shortcutItemList.Add(KeyboardShortcut.Exit);
        shortcutItemList.Add(KeyboardShortcut.Export);

        shortcutItemList = new List<KeyboardShortcut>();
        m_familyNameToCustomShortcutItemListDic.Add("Edit", shortcutItemList);
        shortcutItemList.Add(KeyboardShortcut.Undo);
        shortcutItemList.Add(KeyboardShortcut.Redo);
        shortcutItemList.Add(KeyboardShortcut.Delete);

        shortcutItemList = new List<KeyboardShortcut>();
        m_familyNameToCustomShortcutItemListDic.Add("Arrange", shortcutItemList);
        shortcutItemList.Add(KeyboardShortcut.BringForward);
        shortcutItemList.Add(KeyboardShortcut.BringToFront);
        shortcutItemList.Add(KeyboardShortcut.SendBackward);
        shortcutItemList.Add(KeyboardShortcut.SendToBack);

        // Other shortcut key for View family
        shortcutItemList = new List<KeyboardShortcut>();
        m_familyNameToCustomShortcutItemListDic.Add("View",shortcutItemList);
        shortcutItemList.Add(KeyboardShortcut.HideNavigatorPanel);
        shortcutItemList.Add(KeyboardShortcut.HideInspectorPanel);

        // Other shortcut key in toolbar

        shortcutItemList = new List<KeyboardShortcut>();
        m_familyNameToCustomShortcutItemListDic.Add("Toolbar",shortcutItemList);
        shortcutItemList.Add(KeyboardShortcut.SelectionToolDefault);
        shortcutItemList.Add(KeyboardShortcut.SelectionToolColor);
        shortcutItemList.Add(KeyboardShortcut.SelectionToolPart);
        shortcutItemList.Add(KeyboardShortcut.SelectionToolColorNPart);
        shortcutItemList.Add(KeyboardShortcut.SelectionToolConnected);
        shortcutItemList.Add(KeyboardShortcut.SelectionToolCycle);
        shortcutItemList.Add(KeyboardShortcut.SelectionToolInvertColor);

        shortcutItemList = new List<KeyboardShortcut>();
        m_familyNameToCustomShortcutItemListDic.Add("Step Editor", shortcutItemList);
        shortcutItemList.Add(KeyboardShortcut.InsertSubmodel);
        shortcutItemList.Add(KeyboardShortcut.ReleaseSubmodel);
        shortcutItemList.Add(KeyboardShortcut.SetOrigin);
        shortcutItemList.Add(KeyboardShortcut.SetAllBrickInRotationCenter);

        shortcutItemList = new List<KeyboardShortcut>();
        m_familyNameToCustomShortcutItemListDic.Add("Etc", shortcutItemList);
        shortcutItemList.Add(KeyboardShortcut.PreviousStep);
        shortcutItemList.Add(KeyboardShortcut.NextStep);
        shortcutItemList.Add(KeyboardShortcut.MoveBrickToPrevStep);
        shortcutItemList.Add(KeyboardShortcut.MoveBrickToNextStep);
        shortcutItemList.Add(KeyboardShortcut.MoveStepCardToFirst);
        shortcutItemList.Add(KeyboardShortcut.MoveStepCardToLast);
        shortcutItemList.Add(KeyboardShortcut.MoveSelectedBrickToPrevStep);
        shortcutItemList.Add(KeyboardShortcut.MoveSelectedBrickToNextStep);
        shortcutItemList.Add(KeyboardShortcut.CopySelectedBrickToPrevStep);
        shortcutItemList.Add(KeyboardShortcut.CopySelectedBrickToNextStep);


        // From here on the manager works on the dictionary that the preference returns, not on a
        // copy made here.
        m_keyStringToShortcutItemDic = Preferences.Instance.Ins_KeyboardShortcutPref.KeyStringToShortcutItemDic;
        bool wasEmptyAndBeenReset = false;

        // If dictionary is empty (either from preference or never saved), reset to defaults
        wasEmptyAndBeenReset = m_keyStringToShortcutItemDic.Count == 0;


        // Preference maps that are not empty but hold neither "a" nor "d" and no key for
        // PreviousStep or NextStep get the default step keys. For example, a saved map of only
        // "ctrl+s" gains "a" for PreviousStep and "d" for NextStep, while a map that binds "q" to
        // PreviousStep is left as it is.
        if(!wasEmptyAndBeenReset && !m_keyStringToShortcutItemDic.ContainsKey("a") && !m_keyStringToShortcutItemDic.ContainsKey("d")){
            bool previousShortcutNotInPreference = true;
            foreach(KeyValuePair<string, KeyboardShortcut> kv in m_keyStringToShortcutItemDic){
                if(kv.Value == KeyboardShortcut.PreviousStep || kv.Value == KeyboardShortcut.NextStep){
                    previousShortcutNotInPreference = false;
                    break;
                }
            }
            // The indexer overwrites rather than throws; the ContainsKey checks above already
            // showed that "a" and "d" are absent.
            if(previousShortcutNotInPreference){
                m_keyStringToShortcutItemDic["a"] =KeyboardShortcut.PreviousStep;
                m_keyStringToShortcutItemDic["d"] =KeyboardShortcut.NextStep;
            }
        }

        if(wasEmptyAndBeenReset){
            m_keyStringToShortcutItemDic.Clear();
        }

        // Static shortcuts are merged with TryAdd, so a key string the user has already bound
        // keeps the user's command.
        InitStaticShortcuts();

        // Platform defaults are only written into an empty map; a map the user has edited keeps
        // its own bindings for these commands.
        if(wasEmptyAndBeenReset){
            // add sharing key map.
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer){

                resetCustomShortcut_Mac();

            }else{
                resetCustomShortcut_Win();
            }
        }

        // Runs on every load, so a map that binds one non-static command to two key strings is cut
        // down to one of them before the UI is told to refresh.
        removeDuplicatedKeyMap();

        // Fire event to update UI
        _signalBus.Fire<KeyboardShortcutsUpdatedSignal>();
    }
    
    /// <summary>
    /// Initialize static shortcuts using the keyboard shortcuts map service
    /// </summary>
    /// <param name="keyStringToShortcutItemDic">Optional dictionary to populate. If null, uses m_keyStringToShortcutItemDic</param>
    private void InitStaticShortcuts(Dictionary<string, KeyboardShortcut> keyStringToShortcutItemDic = null)
    {
        // A null argument means the live map; the default-map property passes its own dictionary
        // so the live map is left alone.
        if(keyStringToShortcutItemDic == null){
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }
        
        foreach (var kv in _keyboardShortcutsMapService.StaticKeyStringToShortcutItemDic)
        {
            // TryAdd leaves an existing entry in place, so entries already in the target always
            // win over the service's static map.
            keyStringToShortcutItemDic.TryAdd(kv.Key, kv.Value);
        }
    }

    /// <summary>
    /// Writes the macOS default key strings in the lower-case format GetShortcutItem produces, e.g.
    /// "Cmd+" + "A" becomes "cmd+a". Dictionary.Add throws ArgumentException if a key string is
    /// already present, so none of these keys may exist in the target yet.
    /// </summary>
    private void resetCustomShortcut_Mac(Dictionary<string, KeyboardShortcut> keyStringToShortcutItemDic = null){

        if(keyStringToShortcutItemDic == null){
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }
        // KeyCode.A.ToString() gives "A", which ToLower turns into the plain key string "a" with
        // no modifiers.
        keyStringToShortcutItemDic.Add ((KeyCode.A.ToString ()??"").ToLower(), KeyboardShortcut.PreviousStep);
        keyStringToShortcutItemDic.Add ((KeyCode.D.ToString ()??"").ToLower(), KeyboardShortcut.NextStep);
        keyStringToShortcutItemDic.Add (("Cmd+" + KeyCode.A.ToString ()).ToLower(), KeyboardShortcut.MoveBrickToPrevStep);
        keyStringToShortcutItemDic.Add (("Cmd+" + KeyCode.D.ToString ()).ToLower(), KeyboardShortcut.MoveBrickToNextStep);
        // Alpha1 is the top-row 1 key, so the key string is "cmd+alt+alpha1", matching Cmd then
        // Alt as GetShortcutItem orders them.
        keyStringToShortcutItemDic.Add (("Cmd+Alt+" + KeyCode.Alpha1.ToString ()).ToLower(), KeyboardShortcut.HideNavigatorPanel);
        keyStringToShortcutItemDic.Add (("Cmd+Alt+" + KeyCode.Alpha2.ToString ()).ToLower(), KeyboardShortcut.HideInspectorPanel);
        keyStringToShortcutItemDic.Add ((KeyCode.V.ToString ()??"").ToLower(), KeyboardShortcut.SelectionToolDefault);
        keyStringToShortcutItemDic.Add (("shift+" + KeyCode.V.ToString()).ToLower(), KeyboardShortcut.SelectionToolCycle);
        // Shift comes before Cmd because GetShortcutItem puts the Shift prefix first;
        // "shift+cmd+v" is the only order a lookup can produce.
        keyStringToShortcutItemDic.Add (("shift+Cmd+" + KeyCode.V.ToString()).ToLower(), KeyboardShortcut.SelectionToolInvertColor);

    }
    /// <summary>
    /// The Windows twin of resetCustomShortcut_Mac, with "ctrl+" in place of "cmd+"; Ctrl+Alt+1
    /// becomes "ctrl+alt+alpha1". The same rule holds: Add throws on a key string that is already
    /// present.
    /// </summary>
    private void resetCustomShortcut_Win(Dictionary<string, KeyboardShortcut> keyStringToShortcutItemDic = null){
        
        if(keyStringToShortcutItemDic == null){
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }
        keyStringToShortcutItemDic.Add ((KeyCode.A.ToString ()??"").ToLower(), KeyboardShortcut.PreviousStep);
        keyStringToShortcutItemDic.Add ((KeyCode.D.ToString ()??"").ToLower(), KeyboardShortcut.NextStep);
        keyStringToShortcutItemDic.Add (("Ctrl+" + KeyCode.A.ToString ()).ToLower(), KeyboardShortcut.MoveBrickToPrevStep);
        keyStringToShortcutItemDic.Add (("Ctrl+" + KeyCode.D.ToString ()).ToLower(), KeyboardShortcut.MoveBrickToNextStep);
        keyStringToShortcutItemDic.Add (("Ctrl+Alt+" + KeyCode.Alpha1.ToString ()).ToLower(), KeyboardShortcut.HideNavigatorPanel);;
        keyStringToShortcutItemDic.Add (("Ctrl+Alt+" + KeyCode.Alpha2.ToString ()).ToLower(), KeyboardShortcut.HideInspectorPanel);
        keyStringToShortcutItemDic.Add ((KeyCode.V.ToString ()??"").ToLower(), KeyboardShortcut.SelectionToolDefault);
        keyStringToShortcutItemDic.Add (("shift+" + KeyCode.V.ToString()).ToLower(), KeyboardShortcut.SelectionToolCycle);
        keyStringToShortcutItemDic.Add (("shift+Ctrl+" + KeyCode.V.ToString()).ToLower(), KeyboardShortcut.SelectionToolInvertColor);

    }
    /// <summary>
    /// Keeps one key string per non-static command, the first one met in the dictionary's
    /// enumeration order, and removes the rest. For example, with "ctrl+a" and "ctrl+m" both mapped
    /// to MoveBrickToPrevStep, the one enumerated second is removed.
    /// </summary>
    private void removeDuplicatedKeyMap(Dictionary<string, KeyboardShortcut> keyStringToShortcutItemDic = null){
        if(keyStringToShortcutItemDic == null){
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        // Remove duplicate key shortcut item.
        var uniqueKeyMap = new Dictionary<KeyboardShortcut, string>();
        // First pass: collect duplicates
        // place holder list to remove key map in proper loop level.
        var duplicates = new List<string>();
        // Keys are only collected during this loop, because removing entries from a Dictionary
        // while enumerating it throws InvalidOperationException.
        foreach (var kv in keyStringToShortcutItemDic){
            // static shortcuts are allowed to share a command.
            if(kv.Value.IsStaticShortcut()){
                continue;
            }
            // uniqueKeyMap maps a command to the first key string seen for it; any later key
            // string for the same command is marked for removal.
            if (!uniqueKeyMap.ContainsKey(kv.Value))
                uniqueKeyMap[kv.Value] = kv.Key;
            else
                duplicates.Add(kv.Key);
        }

    
        // Second pass: remove duplicate from original dict
        foreach (var key in duplicates)
        {
            // Removing keys that are not present is a no-op, and each collected key is distinct,
            // so this pass can't fail.
            keyStringToShortcutItemDic.Remove(key);
        }
    }

    /// <summary>
    /// Returns false only when newKeyString is already bound to another command. A free key string,
    /// or one already bound to the same item, counts as valid, so reassigning a command its current
    /// key is allowed.
    /// </summary>
    public bool CheckIsValid(KeyboardShortcut item, string newKeyString){
        KeyboardShortcut existingCmd;
        if(m_keyStringToShortcutItemDic.TryGetValue(newKeyString, out existingCmd) && (existingCmd != item)){
            return false;
        }
        return true;
    }

    /// <summary>
    /// Replaces the live bindings with a copy of the given entries and keeps the same dictionary
    /// instance, so holders of KeyStringToShortcutItemDic see the change; the UI refresh signal
    /// fires afterwards.
    /// </summary>
    public void UpdateShortcut(Dictionary<string, KeyboardShortcut> keyStringToShortcutItemDic){

        // Clearing first means bindings absent from the argument are dropped and not merged; Add
        // can't throw here because the source keys are already unique.
        m_keyStringToShortcutItemDic.Clear();
        foreach(KeyValuePair<string, KeyboardShortcut> kv in keyStringToShortcutItemDic){
            m_keyStringToShortcutItemDic.Add(kv.Key, kv.Value);
        }

        // Fire event to update UI
        _signalBus.Fire<KeyboardShortcutsUpdatedSignal>();
    }

    /// <summary>
    /// New UI system does not recognice keyboard event anymore. therefore OnGUI() `Event.current` is used to detecting keyboard event.
    /// </summary>
    private void OnGUI(){
        // rawType is checked instead of type, so key-down events that another GUI element has
        // already marked as used are still processed.
        if (Event.current.rawType == EventType.KeyDown)
            PreprocessKeyDownEvent (Event.current);
    }

    /// <summary>
    /// Normalises a GUI key event before dispatch. Events without a character get their key code
    /// set from Input for navigation keys, and a second Command+V within one second is discarded; a
    /// None key code stops processing before OnKey.
    /// </summary>
    private void PreprocessKeyDownEvent(Event ev){
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer){
            bool isCmd  = ev.modifiers.HasFlag(EventModifiers.Command);
        }
        else{
            bool isCtrl = ev.modifiers.HasFlag(EventModifiers.Control);
        }

        bool isAlt  = ev.modifiers.HasFlag(EventModifiers.Alt);
        bool isShift = ev.modifiers.HasFlag (EventModifiers.Shift);
        // A character of 0 marks a key event with no text character; only those events have their
        // key code replaced from Input.
        if (ev.character == 0)
        {

            // The chain stops at the first match, so if several navigation keys go down in the
            // same frame only the first one listed here is kept.
            if(Input.GetKeyDown(KeyCode.LeftArrow)){
                ev.keyCode = KeyCode.LeftArrow;
            }else if(Input.GetKeyDown(KeyCode.RightArrow)){
                ev.keyCode = KeyCode.RightArrow;
            }else if(Input.GetKeyDown(KeyCode.UpArrow)){
                ev.keyCode = KeyCode.UpArrow;
            }else if(Input.GetKeyDown(KeyCode.DownArrow)){
                ev.keyCode = KeyCode.DownArrow;
            }else if(Input.GetKeyDown(KeyCode.Home)){
                ev.keyCode = KeyCode.Home;
            }else if(Input.GetKeyDown(KeyCode.End)){
                ev.keyCode = KeyCode.End;
            }else if(Input.GetKeyDown(KeyCode.PageUp)){
                ev.keyCode = KeyCode.PageUp;
            }else if(Input.GetKeyDown(KeyCode.PageDown)){
                ev.keyCode = KeyCode.PageDown;
            }

            bool isShiftPressed = Input.GetKey (KeyCode.LeftShift);
            // Matches only when Command is the only modifier flag, so Shift+Command+V never takes
            // part in the paste filter.
            if (ev.keyCode == KeyCode.V && ev.modifiers == EventModifiers.Command)
            {
                // Example: a first Command+V at 10.0 s records the time and sets the flag; a
                // second one at 10.4 s is dropped and clears the flag; a third at 10.8 s is
                // treated as a new paste and recorded again.
                if(ignoreDuplicatedPaste && RealTime.time - lastPasteTime < 1){
                    ignoreDuplicatedPaste = false;
                    ev.keyCode = KeyCode.None;
                    ev.modifiers = EventModifiers.None;
                }else{
                    lastPasteTime = RealTime.time;
                    ignoreDuplicatedPaste = true;
                }
            }
        }

        // Events whose key code is None end here, which includes the dropped paste and keys with a
        // character that carry no key code.
        if (ev.keyCode == KeyCode.None) return;
        OnKey (null, ev.keyCode);
    }

    /// <summary>
    /// RealTime.time of the last paste that was let through, compared with the one-second window
    /// above.
    /// </summary>
    private float lastPasteTime = 0;

    /// <summary>
    /// Dispatches one key in a fixed order: the view stack first as a shortcut command, then as a
    /// raw key, then onKey subscribers, then the command handlers. The first view stack handler
    /// that reports the event as handled ends the call, and later stages never see the key.
    /// </summary>
    public void OnKey(GameObject obj, KeyCode key)
    {
        // With IgnoreEvent set, nothing is sent anywhere, not even to onKey subscribers.
        if (IgnoreEvent) return;

        
        // try to consume event by view stack first
        KeyboardShortcut command;
        // Only keys bound to a command are offered as a shortcut event; unbound keys go straight
        // to the raw key event below.
        if (TryGetShortcutItem(key, out command))
        {
            using var ev = StudioKeyboardShortcutEvent.GetPooled(command);
            // The using declaration disposes the pooled event when this block ends, on both the
            // return and the fall-through path.
            if (_viewStack.HandleCustomEvent(ev, out _))
            {
                return;
            }
        }


        // Offered even when a shortcut event was sent and not handled above, so a view can react
        // to the bare key code instead of the command.
        using (var continuationEvent = NGUIKeyDownEvent.GetPooled(key))
        {
            if (_viewStack.HandleCustomEvent(continuationEvent, out _))
            {
                return;
            }
        }
            
        // Subscribers are called before the tag filter and the text-box check, so they receive
        // keys that the handlers below may skip.
        onKey?.Invoke(key);

        // While UICamera's tag filter holds any entry, the key goes no further than the onKey
        // subscribers.
        if (UICamera.filterEventNotifyByTag.Count != 0) return;

        // The focus check happens per key, so moving focus in or out of a text field changes the
        // handler from the next key on.
        isLastSelectedItemTextBox = IsFocusInTextBox();

        // On macOS a focused text box goes to handleKey_inTextBox_Mac, which has no body, so those
        // keys do nothing here beyond the stages above.
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer){
            if (!isLastSelectedItemTextBox)
                 handleKey (key);
            else
                 handleKey_inTextBox_Mac(key);
        }
        else{
            if (!isLastSelectedItemTextBox)
                handleKey (key);
            else
                handleKey_inTextBox_Window (key);
        }
    }

    /// <summary>
    /// True when NGUI's selected object carries a UIInput component; no selection at all counts as
    /// not typing.
    /// </summary>
    public static bool IsFocusInTextBox(){
        if (UICamera.selectedObject != null && UICamera.selectedObject.transform.GetComponent<UIInput>() != null)
            return true;
        else
            return false;
    }

    public void handleKey_inTextBox_Mac(KeyCode key)
    {
    }

    /// <summary>
    /// While a text field has focus, only Save, Save As and Open are acted on, through MenuHandler
    /// and not Ins_MenuHandler; every other command is ignored so the keys keep reaching the text
    /// field.
    /// </summary>
    public void handleKey_inTextBox_Window (KeyCode keycode) {
        // only need to update when command 'key' is used.
        KeyboardShortcut command = GetShortcutItem(keycode);

        // Checked after the lookup, so in tutorial mode even the three file commands are passed to
        // HandleUnSupportedShortcut, which does nothing.
        if (IsTutorialModeOn) {
            HandleUnSupportedShortcut (keycode);
            return;
        }

        switch (command) {
            case KeyboardShortcut.Save:
                if (MenuHandler.Current != null)
                    MenuHandler.Current.HandleSaveModel ();
                break;
            case KeyboardShortcut.SaveAs:
                if (MenuHandler.Current != null)
                    MenuHandler.Current.HandleSaveAsModel ();
                break;
            case KeyboardShortcut.Open:
                if (MenuHandler.Current != null)
                    MenuHandler.Current.HandleOpen (null);
                break;
        }
    }


    /// <summary>
    /// KeyboardShortcut.None doubles as "unbound", so a key string mapped to None reads as unbound
    /// as well.
    /// </summary>
    public bool TryGetShortcutItem(KeyCode keyCode, out KeyboardShortcut shortcut){
        shortcut = GetShortcutItem(keyCode);
        return shortcut != KeyboardShortcut.None;
    }

    /// <summary>
    /// Builds the lookup key from the key code and the modifiers held right now, always in Shift,
    /// Cmd, Ctrl, Alt order. For example, Shift and Ctrl held with V gives "Shift+Ctrl+V",
    /// lower-cased to "shift+ctrl+v", which matches the Windows SelectionToolInvertColor default.
    /// </summary>
    public KeyboardShortcut GetShortcutItem(KeyCode keycode){
        // Modifiers come from Input polling, not from the GUI event, so they reflect keys held
        // during this frame.
        bool isCommand = Ins_KeyboardShortCutManager.IsCommand;
        bool isShift = Ins_KeyboardShortCutManager.IsShift;
        bool isAlt = Ins_KeyboardShortCutManager.IsAlt;
        bool isCtrl = Ins_KeyboardShortCutManager.IsCtrl;

        string keyString = (isShift?"Shift+":"") + (isCommand?"Cmd+":"") + (isCtrl?"Ctrl+":"") + (isAlt?"Alt+":"") + keycode.ToString();
        keyString = keyString.ToLower().Trim();
        // Missing key strings give None and do not throw.
        return m_keyStringToShortcutItemDic.GetValueOrDefault(keyString, KeyboardShortcut.None);
    }

    /// <summary>
    /// Runs the command bound to the key when no text box has focus. Most cases check that the
    /// needed singleton exists or that the editor is in the right mode, and do nothing otherwise.
    /// </summary>
    public void handleKey(KeyCode keycode)
    {
        KeyboardShortcut command;
        if(!TryGetShortcutItem(keycode, out command)){
            return;
        }


        switch (command)
        {
            case KeyboardShortcut.Escape:
                    HandleEscape();
                    break;
                case KeyboardShortcut.Open:
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleOpen(null);
                    break;

                case KeyboardShortcut.Save:
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleSaveModel();
                    break;

                case KeyboardShortcut.SaveAs:
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleSaveAsModel();
                    break;

                case KeyboardShortcut.Exit:
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleExit(null);
                    break;
                case KeyboardShortcut.Export:
                    if (Ins_MainMenu.Current != null)
                        Ins_MainMenu.Current.OnClickExport();
                    break;
                case KeyboardShortcut.Undo:
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleUndo(null);
                    break;
                case KeyboardShortcut.Redo:
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleRedo(null);
                    break;
                case KeyboardShortcut.Cut:
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleCut(null);
                    break;
                case KeyboardShortcut.Copy:
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleCopy(null);
                    break;
                case KeyboardShortcut.Delete:
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleDelete(null);
                    break;
                case KeyboardShortcut.Paste:
                if (Ins_MenuHandler.Current != null)
                    Ins_MenuHandler.Current.HandlePaste(null);
                break;
            // In page design the zoom is set to 1.0 through the injected controller; in every
            // other mode the step editor viewport fits its view.
            case KeyboardShortcut.ZoomToFit:
                if(InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign){
                    _insPageDesignZoomController.TrySetZoomValue(1.0f);
                }else{
                    Ins_StepEditor_Viewport.Current.zoomToFit();
                    }
                break;
            // Sets the rotation origin to the viewport's last hit point, and only in step editor
            // mode.
            case KeyboardShortcut.SetOrigin:
                if (Ins_StepEditor_Viewport.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                    Ins_MenuHandler.Current.HandleSetAsOrigin (Ins_StepEditor_Viewport.Current.ViewportCameraRig.OrbitControl,
                        Ins_StepEditor_Viewport.Current.ViewportBrickControl.LastHittedPos);
                break;
            // Uses the centre of the current selection as the origin, so it does nothing with an
            // empty selection.
            case KeyboardShortcut.SetAllBrickInRotationCenter:
                if (InstructionModeUIManager.Current?.Mode == InstructionModeUIManager.ModeT.StepEditor && _selectionManager.SelectingCount > 0)
                    Ins_MenuHandler.Current.HandleSetAsOrigin (Ins_StepEditor_Viewport.Current.ViewportCameraRig.OrbitControl,
                        _selectionManager.CenterOfSelectingList);
                break;
            // The direction depends on Screen.fullScreen at the moment of the key, so one binding
            // both enters and leaves full screen.
            case KeyboardShortcut.ToggleFullscreen:
                if (Ins_MenuHandler.Current != null)
                {
                    if (!Screen.fullScreen)
                    {
                        Ins_MenuHandler.Current.HandleEnterFullScreen(null);
                    }
                    else
                    {
                        Ins_MenuHandler.Current.HandleExitFullScreen(null);
                    }
                }
                    break;

            case KeyboardShortcut.InsertSubmodel:
                if (Ins_MenuHandler.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                    Ins_MenuHandler.Current.HandleCreateIntoSubmodel(null);
                break;
            // The third argument is the live Shift state, so holding Shift changes how the release
            // is done.
            case KeyboardShortcut.ReleaseSubmodel:
                if (Ins_MenuHandler.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                    Ins_MenuHandler.Current.HandleReleaseSubmodel(null, false, IsShift);
                break;
            // In the step editor this moves to the previous step of the same parent model and
            // clears the selection; in page design it clicks the previous page card. Index 0 stops
            // in both modes. Example: steps [s0, s1, s2] with s1 current gives index 1, so s0
            // becomes current.
            case KeyboardShortcut.PreviousStep:
                    if(InstructionModeUIManager.Current != null)
                    if(InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor){
                        LDrawStep targetStep = Ins_StepEditor.Current.CurrentStep;
                        if(targetStep == null)
                            break;
                            
                        // Index lookup is by the step's position in its parent model, so only
                        // steps of the current model are visited.
                        int targetIdx = targetStep.ParentModel.Steps.IndexOf(targetStep);
                        if(targetIdx == 0)
                            break;
                        
                        LDrawStep tmpTargetStep = targetStep.ParentModel.Steps[targetIdx-1];
                        Ins_StepEditor.Current.CurrentStep = tmpTargetStep;
                        _selectionManager.clearSelection ();
                    }else if(InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign){
                        // Page cards are found by searching the list for the current card's
                        // metadata, and HandleOnClick then switches to the card chosen by index.
                        int targetIdx = Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.IndexOf(Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta);
                        if(targetIdx == 0)
                            break;
                        
                        Ins_PageDesign_PageCardList.Current.HandleOnClick(Ins_PageDesign_PageCardList.Current.m_pageCardMetaList[targetIdx-1]);
                    }
                    
                    break;
            // The mirror of PreviousStep: it stops at the last index, Count - 1. With three steps
            // and s2 current, index 2 equals 3 - 1, so nothing changes.
            case KeyboardShortcut.NextStep:
                    if(InstructionModeUIManager.Current != null)
                    if(InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor){
                        LDrawStep targetStep = Ins_StepEditor.Current.CurrentStep;
                        if(targetStep == null)
                            break;
                            
                        int targetIdx = targetStep.ParentModel.Steps.IndexOf(targetStep);
                        // Compares against Count - 1 so that index + 1 below is always a valid
                        // position in Steps.
                        if(targetIdx == (targetStep.ParentModel.Steps.Count - 1))
                            break;
                        
                        LDrawStep tmpTargetStep = targetStep.ParentModel.Steps[targetIdx+1];
                        Ins_StepEditor.Current.CurrentStep = tmpTargetStep;
                        _selectionManager.clearSelection ();

                    }else if(InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign){

                        
                        int targetIdx = Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.IndexOf(Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta);
                        if(targetIdx == (Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.Count - 1) )
                            break;
                        Ins_PageDesign_PageCardList.Current.HandleOnClick(Ins_PageDesign_PageCardList.Current.m_pageCardMetaList[targetIdx+1]);

                    }

                    break;
                // Passes the current step together with its index minus one to HandleMoveStepTo; a
                // step at index 3 is asked to move to 2, and one at 0 is asked for -1.
                case KeyboardShortcut.MoveBrickToPrevStep:
                    if(Ins_StepEditor.Current == null || InstructionModeUIManager.Current.Mode != InstructionModeUIManager.ModeT.StepEditor){
                        break;
                    }
                    Ins_StepEditor_StepCardItem.HandleMoveStepTo(Ins_StepEditor.Current.CurrentStep, Ins_StepEditor.Current.CurrentStep.ParentModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep)-1);

                    break;
                case KeyboardShortcut.MoveBrickToNextStep:
                    if(Ins_StepEditor.Current == null || InstructionModeUIManager.Current.Mode != InstructionModeUIManager.ModeT.StepEditor){
                        break;
                    }
                    Ins_StepEditor_StepCardItem.HandleMoveStepTo(Ins_StepEditor.Current.CurrentStep, Ins_StepEditor.Current.CurrentStep.ParentModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep)+1);

                    break;
                case KeyboardShortcut.MoveStepCardToFirst:
                    if(Ins_StepEditor.Current == null || InstructionModeUIManager.Current.Mode != InstructionModeUIManager.ModeT.StepEditor){
                        break;
                    }
                    Ins_StepEditor_StepCardItem.HandleMoveStepTo(Ins_StepEditor.Current.CurrentStep, 0);
                
                    break;
                case KeyboardShortcut.MoveStepCardToLast:
                    if(Ins_StepEditor.Current == null || InstructionModeUIManager.Current.Mode != InstructionModeUIManager.ModeT.StepEditor){
                        break;
                    }
                    // The target is Steps.Count, one past the last index; with five steps the call
                    // asks for position 5.
                    Ins_StepEditor_StepCardItem.HandleMoveStepTo(Ins_StepEditor.Current.CurrentStep, Ins_StepEditor.Current.CurrentStep.ParentModel.Steps.Count);
                    break;
                
                case KeyboardShortcut.MoveSelectedBrickToPrevStep:
                    if(Ins_StepEditor.Current == null || InstructionModeUIManager.Current.Mode != InstructionModeUIManager.ModeT.StepEditor){
                        break;
                    }
                    Ins_StepEditor_Viewport_UI.MoveSelectingBrickToPrevStep();
                    break;
                case KeyboardShortcut.MoveSelectedBrickToNextStep:
                    if(Ins_StepEditor.Current == null || InstructionModeUIManager.Current.Mode != InstructionModeUIManager.ModeT.StepEditor){
                        break;
                    }
                    Ins_StepEditor_Viewport_UI.MoveSelectingBrickToNextStep();
                    break;
                // The copy commands use the same move helpers as the two cases above, and the true
                // argument is the only difference.
                case KeyboardShortcut.CopySelectedBrickToPrevStep:
                    if(Ins_StepEditor.Current == null || InstructionModeUIManager.Current.Mode != InstructionModeUIManager.ModeT.StepEditor){
                        break;
                    }
                    Ins_StepEditor_Viewport_UI.MoveSelectingBrickToPrevStep(true);
                    break;
                case KeyboardShortcut.CopySelectedBrickToNextStep:
                    if(Ins_StepEditor.Current == null || InstructionModeUIManager.Current.Mode != InstructionModeUIManager.ModeT.StepEditor){
                        break;
                    }
                    Ins_StepEditor_Viewport_UI.MoveSelectingBrickToNextStep(true);
                    break;
                
                case KeyboardShortcut.HideNavigatorPanel:
                    Ins_MenuHandler.Current.HandleToggleNavigatorPanel ();
                    break;
                case KeyboardShortcut.HideInspectorPanel:
                    Ins_MenuHandler.Current.HandleToggleInspectorPanel ();
                    break;
                // Arrange commands are sent to the menu handler as menu label strings, the same
                // route a menu click takes.
                case KeyboardShortcut.BringForward:
                    Ins_MenuHandler.Current.handleMenuSelection("Bring Forward");
                    break;
                case KeyboardShortcut.BringToFront:
                    Ins_MenuHandler.Current.handleMenuSelection ("Bring to Front");
                    break;
                case KeyboardShortcut.SendBackward:
                    Ins_MenuHandler.Current.handleMenuSelection("Send Backward");
                    break;
                case KeyboardShortcut.SendToBack:
                    Ins_MenuHandler.Current.handleMenuSelection("Send to Back");
                    break;

                // Selection tools are changed by writing the mode into the preference config and
                // not by calling a tool directly.
                case KeyboardShortcut.SelectionToolDefault:
                   Preferences.Instance.BelleMexConfig.Ins_SelectionMode = SelectionModeType.Default;
                    break;
                case KeyboardShortcut.SelectionToolColor:
                   Preferences.Instance.BelleMexConfig.Ins_SelectionMode = SelectionModeType.Color;

                    break;
                case KeyboardShortcut.SelectionToolPart:
                   Preferences.Instance.BelleMexConfig.Ins_SelectionMode = SelectionModeType.Type;

                    break;
                case KeyboardShortcut.SelectionToolColorNPart:
                   Preferences.Instance.BelleMexConfig.Ins_SelectionMode = SelectionModeType.ColorNType;

                    break;
                case KeyboardShortcut.SelectionToolConnected:
                   Preferences.Instance.BelleMexConfig.Ins_SelectionMode = SelectionModeType.Connected;


                    break;
                // Cycles the mode instead of picking one, so repeated presses step through the
                // modes.
                case KeyboardShortcut.SelectionToolCycle:
                    HandleSelectionTool_Cycle();
                    break;
                case KeyboardShortcut.SelectionToolInvertColor:
                   if (Ins_MenuHandler.Current != null)
                       Ins_MenuHandler.Current.InvertSelection();

                    break;
        }
        

    }

    /// <summary>
    /// handle the logic and UI for selection tool. each hit to this method cycles through selection mode. 
    /// </summary>
    void HandleSelectionTool_Cycle(){
        // Moves to the next selection mode by numeric value and wraps after five. Example: a value
        // of 4 becomes 5, and 5 % 5 gives 0, so the cycle returns to the first value.
        int mode = (int)Preferences.Instance.BelleMexConfig.Ins_SelectionMode;
        mode ++;
        mode = mode % 5;
        Preferences.Instance.BelleMexConfig.Ins_SelectionMode = (SelectionModeType)mode;
        // Also switches the active tool to Select, so cycling the mode while another tool is
        // active brings the select tool back.
        Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
    }

    /// <summary>
    /// Escape only clears the selection through the injected SelectionManager.
    /// </summary>
    public void HandleEscape()
    {
        _selectionManager.clearSelection ();
    }

    private void HandleUnSupportedShortcut(KeyCode keycode)
    {
    }



    /// <summary>
    /// Clears the static reference so that other code stops reaching a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        current = null;
    }

    /// <summary>
    /// The maps are built before current is published, so code that reaches the manager through
    /// current finds them filled.
    /// </summary>
    void Start()
    {
         // Needs the services from Init; without them the first access to
         // _keyboardShortcutsMapService or _signalBus throws.
         initDictionary();
         current = this;
    }

    /// <summary>
    /// Builds a six-sided shape whose faces are all holes at the world origin, through addBrick.
    /// </summary>
    void testScript()
    {
        FaceTypeT[] faceTypeTs = new FaceTypeT[6];
        faceTypeTs[0] = FaceTypeT.hole;
        faceTypeTs[1] = FaceTypeT.hole;
        faceTypeTs[2] = FaceTypeT.hole;
        faceTypeTs[3] = FaceTypeT.hole;
        faceTypeTs[4] = FaceTypeT.hole;
        faceTypeTs[5] = FaceTypeT.hole;
        addBrick(faceTypeTs, Vector3.zero);

    }

    /// <summary>
    /// Adds one part per entry of shape, taking the part file from the face type and the position
    /// and rotation from the entry's index; indices past 5 get no position. Every face gets colour
    /// code 2 and is handed to BelleMex.Instance.addBrick.
    /// </summary>
    private void addBrick(FaceTypeT[] shape, Vector3 pos){

        for(int i = 0; i < shape.Length; i ++){
            LDrawPart _part = new LDrawPart();
            switch(shape[i]){
                case FaceTypeT.hole:
                    _part.PartName = "holeface.dat";
                    break;
                case FaceTypeT.stud:
                    _part.PartName = "studface.dat";
                    break;
                case FaceTypeT.plane:
                    _part.PartName = "planeface.dat";
                    break;
            }

            // The model is looked up by the file name chosen above; an entry that matches no case
            // leaves PartName unset before this lookup.
            _part.Model = ModelLibrary.Instance.GetModelForFileName(_part.PartName);

            // Offsets are relative to pos: 0 sits 20 units below it, 1 to 4 sit 10 below and 10
            // out along +z, -x, -z and +x, and 5 sits at pos turned 180 degrees about z.
            switch(i){
                // Face 0 gets only a position and no transform matrix, unlike faces 1 to 5.
                case 0:
                    _part.Position = pos + new Vector3(0, -20, 0);
                break;
                case 1:
                    _part.Position = pos + new Vector3(0, -10, 10);
                    _part.TransformMatrix = Matrix4x4.TRS(_part.Position, Quaternion.Euler(-90, 0, 0), Vector3.one);
                break;
                case 2:
                    _part.Position = pos + new Vector3(-10, -10, 0);
                    _part.TransformMatrix = Matrix4x4.TRS(_part.Position, Quaternion.Euler(0, 0, -90), Vector3.one);
                break;
                case 3:
                    _part.Position = pos + new Vector3(0, -10, -10);
                    _part.TransformMatrix = Matrix4x4.TRS(_part.Position, Quaternion.Euler(90, 0, 0), Vector3.one);
                break;
                case 4:
                    _part.Position = pos + new Vector3(10, -10, 0);
                    _part.TransformMatrix = Matrix4x4.TRS(_part.Position, Quaternion.Euler(0, 0, 90), Vector3.one);
                break;
                case 5:
                    _part.Position = pos + new Vector3(0, 0, 0);
                    _part.TransformMatrix = Matrix4x4.TRS(_part.Position, Quaternion.Euler(0, 0, 180), Vector3.one);
                break;
            }
            _part.ColorCode = 2;

            BelleMex.Instance.addBrick(_part);

        }

    }

    /// <summary>
    /// Initialize the component with Zenject dependency injection
    /// </summary>
    [Inject]
    public void Init(
        SignalBus signalBus,
        Ins_PageDesignZoomController insPageDesignZoomController,
        IKeyboardShortcutsMapService keyboardShortcutsMapService,
        IViewStack viewStack,
        SelectionManager selectionManager)
    {
        // Zenject calls this before Start; initDictionary and OnKey depend on every field set
        // here.
        _signalBus = signalBus;
        _insPageDesignZoomController = insPageDesignZoomController;
        _keyboardShortcutsMapService = keyboardShortcutsMapService;
        _viewStack = viewStack;
        _selectionManager = selectionManager;
    }

    /// <summary>
    /// Delegate for key code events
    /// </summary>
    public delegate void KeyCodeDelegate (KeyCode key);
    /// <summary>
    /// Delegate for overwrite notification events
    /// </summary>
    public delegate void OverwriteNotoficationDelegate(KeyboardShortcut command,string shortcut, KeyboardShortcut oldCommand);

};
