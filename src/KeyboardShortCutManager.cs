/*
 * Turns key presses and the mouse side buttons into editor actions through a map from key strings
 * to shortcuts. Init stores the injected services, and Start builds the family lists and the live
 * map, which is the same dictionary object the preferences hold. It then subscribes to selection
 * and undo/redo changes. OnGUI passes each key-down through PreprocessKeyDownEvent into OnKey.
 * OnKey offers the press to the view stack, then to onKey subscribers, and finally to HandleKey or
 * one of the text-box handlers. Arrow moves and rotations turn keys into camera-relative world
 * axes and record them in undo actions that last until the selection changes or undo/redo runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using PriviNex.PartUtils;
using Cysharp.Threading.Tasks;
using Script.UI_Script.ActionPalette;
using Script.Services;
using Script.Supports;
using Script.UndoRedo.Selectables;
using Studio.Application.Configuration;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Signals;
using Studio.Connectivity;
using Studio.UI;
using Studio.DataModel.Model;
using Studio.DataModel.Preferences;
using Studio.DataModel.Preferences.DataTypes;
using Studio.Presentation.Events;
using Zenject;
using IUndoRedoService = UndoRedo.IUndoRedoService;
using IActionTrackingService = UndoRedo.IActionTrackingService;

/// <summary>
/// Routes keys and the mouse side buttons to editor actions. Start builds the family lists and the
/// working key map, so Init must have run before Start.
/// </summary>
public class KeyboardShortCutManager : MonoBehaviour {

    /// <summary>
    /// Handlers receive only the KeyCode, without the modifiers, so a subscriber that cares about
    /// modifiers has to read them itself, for example through IsCtrl or IsShift.
    /// </summary>
    public delegate void KeyCodeDelegate(KeyCode key);
    /// <summary>
    /// Subscribers see a key only after both view-stack passes leave it unhandled. They can stop
    /// the built-in handling by setting IsKeyHandled.
    /// </summary>
    public static event KeyCodeDelegate onKey;


    /// <summary>
    /// Set in Start and cleared in OnDestroy, so it is null before Start has run.
    /// </summary>
    public static KeyboardShortCutManager current;


    /// <summary>
    /// Cleared whenever UpdateShortcut replaces the map, so anything cached here must be rebuilt
    /// from the new map.
    /// </summary>
    Dictionary<KeyboardShortcut, String> _shortcutToKeyStringDic = new Dictionary<KeyboardShortcut, String>();


    /// <summary>
    /// Family name to the shortcuts shown under it. Filled once in initDictionary, and the order of
    /// each list is the order the shortcuts are added there.
    /// </summary>
    Dictionary<string, List<KeyboardShortcut>> m_familyNameToCustomShortcutItemListDic = new Dictionary<string, List<KeyboardShortcut>>();
    /// <summary>
    /// Returns the dictionary itself, not a copy, so a caller that edits these lists edits the
    /// lists this manager built.
    /// </summary>
    public Dictionary<string, List<KeyboardShortcut>> FamilyNameToCustomShortcutItemListDic { get { return m_familyNameToCustomShortcutItemListDic; } }

    /// <summary>
    /// Key string to shortcut. initDictionary replaces this with the preferences' own dictionary,
    /// so later edits change the stored preferences too.
    /// </summary>
    Dictionary<string, KeyboardShortcut> m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcut>();
    /// <summary>
    /// Returns the same object the preferences hold, so changes made through this property also
    /// reach the stored preferences. UpdateShortcut clears and refills that object in place, which
    /// keeps the sharing.
    /// </summary>
    public Dictionary<string, KeyboardShortcut> KeyStringToShortcutItemDic { get { return m_keyStringToShortcutItemDic; } }

    /// <summary>
    /// Built lazily on first access and never rebuilt. It does not follow later changes to the
    /// arrow or AWSD keyset preferences.
    /// </summary>
    Dictionary<string, KeyboardShortcut> m_DefaultKeyStringToShortcutItemDic;
    public Dictionary<string, KeyboardShortcut> DefaultKeyStringToShortcutItemDic {
        get {
            if (m_DefaultKeyStringToShortcutItemDic == null)
            {
                // A separate dictionary from the live map, so building the defaults never changes
                // the user's bindings or the stored preferences.
                m_DefaultKeyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcut>();
                // Static shortcuts go in first. The reset methods use Add, which throws if a
                // static entry already holds one of their key strings.
                InitStaticShortcuts(m_DefaultKeyStringToShortcutItemDic);

                // The platform only decides the modifier spelling: the Mac set uses "Cmd+" strings
                // and every other platform uses "Ctrl+".
                if (Application.platform == RuntimePlatform.OSXPlayer ||
                    Application.platform == RuntimePlatform.OSXEditor)
                {
                    resetCustomShortcut_Mac(m_DefaultKeyStringToShortcutItemDic);
                }
                else
                {
                    resetCustomShortcut_Win(m_DefaultKeyStringToShortcutItemDic);
                }
                // The defaults can hold two key strings for one non-static shortcut. Example: with
                // both keysets set to Move, the arrows and A/W/S/D both point at the four move
                // shortcuts, and this call keeps only the string the dictionary lists first for
                // each.
                removeDuplicatedKeyMap(m_DefaultKeyStringToShortcutItemDic);
            }
            return m_DefaultKeyStringToShortcutItemDic;
        }
    }

    /// <summary>
    /// When true, OnKey returns at once, so no view, subscriber or built-in handler sees the key.
    /// PreprocessKeyDownEvent still runs, including its paste-repeat bookkeeping, before reaching
    /// OnKey.
    /// </summary>
    public bool IgnoreEvent { get; set; }

    /// <summary>
    /// Read only in handleKey_inTextBox_Window. There it sends a text-box key press to
    /// HandleUnSupportedShortcut instead of the file commands.
    /// </summary>
    public bool IsTutorialModeOn { get; set; }

    /// <summary>
    /// Always false off macOS, so "Cmd+" strings can only match on a Mac.
    /// </summary>
    public static bool IsCommand
    {
        get
        {
            RuntimePlatform platform = Application.platform;
            // The platform is tested first, so on other platforms the Command keys are not polled
            // at all.
            return (platform == RuntimePlatform.OSXPlayer ||
                platform == RuntimePlatform.OSXEditor) &&
                (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand));
        }
    }

    /// <summary>
    /// Checked on every platform, so on a Mac the Control key still counts as Ctrl when the key
    /// string is built, separately from Cmd.
    /// </summary>
    public static bool IsCtrl
    {
        get
        {
            return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        }
    }

    /// <summary>
    /// Either Shift key counts, and the two are not told apart.
    /// </summary>
    public static bool IsShift
    {
        get
        {
            return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        }
    }

    /// <summary>
    /// Either Alt key counts. On a Mac these are the Option keys.
    /// </summary>
    public static bool IsAlt
    {
        get
        {
            return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        }
    }



    /// <summary>
    /// The Mosaic and InstMaker entries appear only when their feature flags are on at Start, and
    /// this method is not run again.
    /// </summary>
    void initDictionary()
    {
        // The variable is reused for each family, so every entry for a family must be added before
        // the variable is pointed at the next new list.
        var l_itemList = new List<KeyboardShortcut>();
        // Add throws if a family name already exists, so this method can run only once per
        // instance. Start is its only caller.
        m_familyNameToCustomShortcutItemListDic.Add("BrickControl", l_itemList);
        // The order of these Add calls is the order the shortcuts appear under BrickControl.
        l_itemList.Add(KeyboardShortcut.DeleteAllKey);
        l_itemList.Add(KeyboardShortcut.CancelKey);
        l_itemList.Add(KeyboardShortcut.AllSelectedKey);
        // The four plain move shortcuts go to HandleMove, which turns each one back into an arrow
        // key code to pick a camera-relative axis.
        l_itemList.Add(KeyboardShortcut.LeftKey);
        l_itemList.Add(KeyboardShortcut.RightKey);
        l_itemList.Add(KeyboardShortcut.ForwardKey);
        l_itemList.Add(KeyboardShortcut.BackwardKey);
        // The 90° and 45° rotations go to HandleRotateSelectingBricks with the matching arrow key
        // code and angle.
        l_itemList.Add(KeyboardShortcut.Forward90Key);
        l_itemList.Add(KeyboardShortcut.Backward90Key);
        l_itemList.Add(KeyboardShortcut.Left90Key);
        l_itemList.Add(KeyboardShortcut.Right90Key);
        l_itemList.Add(KeyboardShortcut.Forward45Key);
        l_itemList.Add(KeyboardShortcut.Backward45Key);
        l_itemList.Add(KeyboardShortcut.Left45Key);
        l_itemList.Add(KeyboardShortcut.Right45Key);

        // TranslateTransform and RotateTransform open action palettes. They are also the shortcuts
        // whose key strings the Move and Hinge migration below can take over.
        l_itemList.Add(KeyboardShortcut.TranslateTransform);
        l_itemList.Add(KeyboardShortcut.RotateTransform);
        l_itemList.Add(KeyboardShortcut.FreeRotateTransform);

        // All six align shortcuts go to HandleAlignSelectingBricks, which picks the world
        // direction from the shortcut and the camera.
        l_itemList.Add(KeyboardShortcut.AlignLeftKey);                                                                                                                                            //Align
        l_itemList.Add(KeyboardShortcut.AlignRightKey);
        l_itemList.Add(KeyboardShortcut.AlignTopKey);
        l_itemList.Add(KeyboardShortcut.AlignBottomKey);
        l_itemList.Add(KeyboardShortcut.AlignBackwardKey);
        l_itemList.Add(KeyboardShortcut.AlignForwardKey);

        // Split and Merge go straight to SplitMergeManager with no checks in this class.
        l_itemList.Add(KeyboardShortcut.Split);
        l_itemList.Add(KeyboardShortcut.Merge);

        // These two call the flexible brick manager directly. Neither has a default key in either
        // reset method.
        l_itemList.Add(KeyboardShortcut.LockFlexiblePart);
        l_itemList.Add(KeyboardShortcut.UnlockAllFlexiblePart);

        l_itemList = new List<KeyboardShortcut>();
        // In HandleKey every File entry goes through MenuHandler.Current and does nothing while
        // that is null.
        m_familyNameToCustomShortcutItemListDic.Add("File", l_itemList);
        l_itemList.Add(KeyboardShortcut.NewModel);
        l_itemList.Add(KeyboardShortcut.OpenFile);
        l_itemList.Add(KeyboardShortcut.SaveModel);
        l_itemList.Add(KeyboardShortcut.SaveAsModel);
        l_itemList.Add(KeyboardShortcut.Exit);
        l_itemList.Add(KeyboardShortcut.Import);
        l_itemList.Add(KeyboardShortcut.ImportSetList);
        l_itemList.Add(KeyboardShortcut.Import3DModel);

        // Only the family listing depends on this flag. HandleKey still dispatches ImportMosaic
        // and ExportAsMosaic if a key is bound to them.
        if (_featureFlags.GetFlag(OptionalFeature.Mosaic))
        {
            l_itemList.Add(KeyboardShortcut.ImportMosaic);
            l_itemList.Add(KeyboardShortcut.ExportAsMosaic);
        }

        l_itemList.Add(KeyboardShortcut.ExportAsLDraw);
        l_itemList.Add(KeyboardShortcut.ExportAsLxf);
        l_itemList.Add(KeyboardShortcut.ExportAsCollada);
        l_itemList.Add(KeyboardShortcut.SketchFab);
        l_itemList.Add(KeyboardShortcut.ExportAsPovRay);                                                                                                //POVRay書き出し
        l_itemList.Add(KeyboardShortcut.ExportAsCommaSeparatedList);                                                                                    //CSV書き出し
        l_itemList.Add(KeyboardShortcut.ExportAsWantedList);

        l_itemList = new List<KeyboardShortcut>();
        // Undo through Paste go through MenuHandler. MirroredPaste calls the copy-and-paste
        // service directly.
        m_familyNameToCustomShortcutItemListDic.Add("Edit", l_itemList);
        l_itemList.Add(KeyboardShortcut.Undo);
        l_itemList.Add(KeyboardShortcut.Redo);
        l_itemList.Add(KeyboardShortcut.Cut);                                                                                                   //Cut
        l_itemList.Add(KeyboardShortcut.Copy);                                                                                                 //copy
        l_itemList.Add(KeyboardShortcut.Delete);                                                                                                //delete
        l_itemList.Add(KeyboardShortcut.Paste);                                                                                                 //paste
        l_itemList.Add(KeyboardShortcut.MirroredPaste);                                                                                                 //paste
        l_itemList.Add(KeyboardShortcut.ZoomWindow);

        l_itemList = new List<KeyboardShortcut>();
        // Most Model entries go through MenuHandler. GotoFlexibleBrick is handled in HandleKey
        // itself, as a toggle into and out of a flexible brick.
        m_familyNameToCustomShortcutItemListDic.Add("Model", l_itemList);
        l_itemList.Add(KeyboardShortcut.AddStep);                                                                                                         //toggle addStep mode
        l_itemList.Add(KeyboardShortcut.CreateSubModel);                                                                                        //create submodel enable
        l_itemList.Add(KeyboardShortcut.EditSubModel);            //edit submodel
        l_itemList.Add(KeyboardShortcut.ReleaseSubModel);           //unlink submodel
        l_itemList.Add(KeyboardShortcut.ReleaseSubModelAsAll);
        l_itemList.Add(KeyboardShortcut.DisplayStudioModel);
        l_itemList.Add(KeyboardShortcut.GotoMainModel);
        l_itemList.Add(KeyboardShortcut.GotoUpperModel);
        l_itemList.Add(KeyboardShortcut.HideOrShowPart);
        l_itemList.Add(KeyboardShortcut.ShowAll);//Show All
        l_itemList.Add(KeyboardShortcut.ShowOnlySelectingBricks);
        l_itemList.Add(KeyboardShortcut.ShowModelInfo);//モデル情報
        // Listed under Model, but HandleKey works it directly on the selection and the flexible
        // brick manager.
        l_itemList.Add(KeyboardShortcut.GotoFlexibleBrick);

        l_itemList = new List<KeyboardShortcut>();
        // The seven camera entries further down all call one MenuHandler method, with an
        // orientation name as text.
        m_familyNameToCustomShortcutItemListDic.Add("View", l_itemList);
        l_itemList.Add(KeyboardShortcut.ZoomIn);
        l_itemList.Add(KeyboardShortcut.ZoomOut);
        l_itemList.Add(KeyboardShortcut.ZoomToFit);
        l_itemList.Add(KeyboardShortcut.SetAsOrigin);
        l_itemList.Add(KeyboardShortcut.SetAsOriginAndZoomToFit);
        l_itemList.Add(KeyboardShortcut.RecentWidget);
        l_itemList.Add(KeyboardShortcut.HideOrShowSidePanels);
        l_itemList.Add(KeyboardShortcut.FullScreen);
        l_itemList.Add(KeyboardShortcut.HideOrShowAllPanels);
        l_itemList.Add(KeyboardShortcut.GroundSurface);
        l_itemList.Add(KeyboardShortcut.Perspective);
        l_itemList.Add(KeyboardShortcut.CameraFront);
        l_itemList.Add(KeyboardShortcut.CameraBack);
        l_itemList.Add(KeyboardShortcut.CameraLeft);
        l_itemList.Add(KeyboardShortcut.CameraRight);
        l_itemList.Add(KeyboardShortcut.CameraTop);
        l_itemList.Add(KeyboardShortcut.CameraBottom);
        l_itemList.Add(KeyboardShortcut.CameraOrthogonal);
        // MouseBack and MouseForward are raised by HandleClickEvent from the side mouse buttons.
        // HandleKey has no case for them.
        l_itemList.Add(KeyboardShortcut.MouseBack);
        l_itemList.Add(KeyboardShortcut.MouseForward);

        l_itemList = new List<KeyboardShortcut>();
        // Account-related family. In HandleKey, LoginLogout chooses log in or log out from the
        // access token service's state at the moment of the press.
        m_familyNameToCustomShortcutItemListDic.Add("PriviNex", l_itemList);
        l_itemList.Add(KeyboardShortcut.LoginLogout);
        l_itemList.Add(KeyboardShortcut.UploadToMybaseplate);                                                                                                               //Mybaseplateにアップロード
        l_itemList.Add(KeyboardShortcut.GoToMybaseplate);                                                                                                               //Mybaseplateに行く
        l_itemList.Add(KeyboardShortcut.Build_Together);
        l_itemList.Add(KeyboardShortcut.AddToWantedList);

        l_itemList = new List<KeyboardShortcut>();
        // In HandleKey the selection-mode entries write SelectionMode. The tool entries write
        // ToolMode and are ignored while a brick is being dragged.
        m_familyNameToCustomShortcutItemListDic.Add("Toolbar", l_itemList);
        l_itemList.Add(KeyboardShortcut.SelectionTool);
        l_itemList.Add(KeyboardShortcut.ColorSelection);
        l_itemList.Add(KeyboardShortcut.LooseSelection);
        l_itemList.Add(KeyboardShortcut.ColorAndLooseSelection);
        l_itemList.Add(KeyboardShortcut.ConnectionSelection);
        l_itemList.Add(KeyboardShortcut.SelectionTool_Cycle);
        l_itemList.Add(KeyboardShortcut.Invert);
        l_itemList.Add(KeyboardShortcut.RotationSelection);
        l_itemList.Add(KeyboardShortcut.Move);
        l_itemList.Add(KeyboardShortcut.Hinge);
        l_itemList.Add(KeyboardShortcut.Clone);
        l_itemList.Add(KeyboardShortcut.Hide);
        l_itemList.Add(KeyboardShortcut.ConnectTool);
        l_itemList.Add(KeyboardShortcut.PaintBucket);                                                                                                              //PaintBucket
        l_itemList.Add(KeyboardShortcut.EyeDropper);                                                                                                              //EyeDropper
        l_itemList.Add(KeyboardShortcut.UseSnapIn);
        l_itemList.Add(KeyboardShortcut.CollisionCheck);
        l_itemList.Add(KeyboardShortcut.GridOff);                                                                                                           //GridOff
        l_itemList.Add(KeyboardShortcut.GridOne);                                                                                                           //Grid1
        l_itemList.Add(KeyboardShortcut.GridThree);                                                                                                         //Grid3
        l_itemList.Add(KeyboardShortcut.GridFree);                                                                                                          //Gridfree
        l_itemList.Add(KeyboardShortcut.Snap);
        l_itemList.Add(KeyboardShortcut.RenderImage_Eyesight);
        l_itemList.Add(KeyboardShortcut.RenderImage_Standard);
        // The flag only controls whether InstMaker is listed. HandleKey's InstMaker case reads no
        // flag.
        if (_featureFlags.GetFlag(OptionalFeature.InstMaker))
        {
            l_itemList.Add(KeyboardShortcut.InstMaker);
        }
        l_itemList.Add(KeyboardShortcut.ShowPreferences);

        l_itemList = new List<KeyboardShortcut>();
        // Expand, go back and search act on the building palette panel or its search box.
        // Expand-all and collapse-all go through MenuHandler.
        m_familyNameToCustomShortcutItemListDic.Add("BuildingPalette", l_itemList);
        l_itemList.Add(KeyboardShortcut.BP_Expand);                                                                                                          //BP_Expand
        l_itemList.Add(KeyboardShortcut.BP_GoBack);
        l_itemList.Add(KeyboardShortcut.BP_Search);
        l_itemList.Add(KeyboardShortcut.BP_ExpandAll);
        l_itemList.Add(KeyboardShortcut.BP_CollapseAll);

        l_itemList = new List<KeyboardShortcut>();
        // Four groups of nine follow. HandleKey finds the slot by subtracting each group's first
        // enum value, so each group's nine values must stay consecutive.
        m_familyNameToCustomShortcutItemListDic.Add("ColorPalette", l_itemList);
        l_itemList.Add(KeyboardShortcut.CP_SelectCurrentColor);
        l_itemList.Add(KeyboardShortcut.CP_SelectBuildingPaletteColor);
        l_itemList.Add(KeyboardShortcut.CP_SelectFavoriteColor1);
        l_itemList.Add(KeyboardShortcut.CP_SelectFavoriteColor2);
        l_itemList.Add(KeyboardShortcut.CP_SelectFavoriteColor3);
        l_itemList.Add(KeyboardShortcut.CP_SelectFavoriteColor4);
        l_itemList.Add(KeyboardShortcut.CP_SelectFavoriteColor5);
        l_itemList.Add(KeyboardShortcut.CP_SelectFavoriteColor6);
        l_itemList.Add(KeyboardShortcut.CP_SelectFavoriteColor7);
        l_itemList.Add(KeyboardShortcut.CP_SelectFavoriteColor8);
        l_itemList.Add(KeyboardShortcut.CP_SelectFavoriteColor9);

        // The "used colour" slots index the loaded model's current colour list, not the
        // favourites.
        l_itemList.Add(KeyboardShortcut.CP_SelectColorUsedColor1);
        l_itemList.Add(KeyboardShortcut.CP_SelectColorUsedColor2);
        l_itemList.Add(KeyboardShortcut.CP_SelectColorUsedColor3);
        l_itemList.Add(KeyboardShortcut.CP_SelectColorUsedColor4);
        l_itemList.Add(KeyboardShortcut.CP_SelectColorUsedColor5);
        l_itemList.Add(KeyboardShortcut.CP_SelectColorUsedColor6);
        l_itemList.Add(KeyboardShortcut.CP_SelectColorUsedColor7);
        l_itemList.Add(KeyboardShortcut.CP_SelectColorUsedColor8);
        l_itemList.Add(KeyboardShortcut.CP_SelectColorUsedColor9);

        // The replace variants send the colour only to the building palette tile.
        l_itemList.Add(KeyboardShortcut.CP_ReplaceFavoriteColor1);
        l_itemList.Add(KeyboardShortcut.CP_ReplaceFavoriteColor2);
        l_itemList.Add(KeyboardShortcut.CP_ReplaceFavoriteColor3);
        l_itemList.Add(KeyboardShortcut.CP_ReplaceFavoriteColor4);
        l_itemList.Add(KeyboardShortcut.CP_ReplaceFavoriteColor5);
        l_itemList.Add(KeyboardShortcut.CP_ReplaceFavoriteColor6);
        l_itemList.Add(KeyboardShortcut.CP_ReplaceFavoriteColor7);
        l_itemList.Add(KeyboardShortcut.CP_ReplaceFavoriteColor8);
        l_itemList.Add(KeyboardShortcut.CP_ReplaceFavoriteColor9);

        // The same as the group above, but indexing the loaded model's colours.
        l_itemList.Add(KeyboardShortcut.CP_ReplaceColorUsedColor1);
        l_itemList.Add(KeyboardShortcut.CP_ReplaceColorUsedColor2);
        l_itemList.Add(KeyboardShortcut.CP_ReplaceColorUsedColor3);
        l_itemList.Add(KeyboardShortcut.CP_ReplaceColorUsedColor4);
        l_itemList.Add(KeyboardShortcut.CP_ReplaceColorUsedColor5);
        l_itemList.Add(KeyboardShortcut.CP_ReplaceColorUsedColor6);
        l_itemList.Add(KeyboardShortcut.CP_ReplaceColorUsedColor7);
        l_itemList.Add(KeyboardShortcut.CP_ReplaceColorUsedColor8);
        l_itemList.Add(KeyboardShortcut.CP_ReplaceColorUsedColor9);


        l_itemList = new List<KeyboardShortcut>();
        // The remaining shortcuts that belong to no other family.
        m_familyNameToCustomShortcutItemListDic.Add("Etc", l_itemList);
        l_itemList.Add(KeyboardShortcut.CloseModel);
        l_itemList.Add(KeyboardShortcut.Render3DOnlyCurrentStep);
        l_itemList.Add(KeyboardShortcut.PreviousStep3D);//PrevStep3D
        l_itemList.Add(KeyboardShortcut.NextStep3D);//NextStep3D
        l_itemList.Add(KeyboardShortcut.Search_PartNotFromBuildingPalette);
        l_itemList.Add(KeyboardShortcut.Search_Warning);
        l_itemList.Add(KeyboardShortcut.ToggleParts);
        l_itemList.Add(KeyboardShortcut.ToggleStabilityTestLdr03);
        // HandleKey reloads the part info and then redraws the gallery panel.
        l_itemList.Add(KeyboardShortcut.RefreshPartElementOpenDataCache);
        l_itemList.Add(KeyboardShortcut.Ruler);

        // This shares the preferences dictionary by reference. An empty count here means no saved
        // map exists yet.
        m_keyStringToShortcutItemDic = _preferences.KeyboardShortcutPref.KeyStringToShortcutItemDic;
        bool tmpB = false;
        // This is captured before InitStaticShortcuts adds entries. If it were checked afterwards,
        // the count would no longer be zero even on a first run.
        tmpB = m_keyStringToShortcutItemDic.Count == 0;

        // Static entries go in before the platform defaults. The reset that follows uses Add, so
        // on a first run it relies on the static set sharing no key string with the defaults.
        InitStaticShortcuts();


        if (Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.OSXEditor)
        {
            // A first run gets the full defaults and UpdateDate 1, so the migration branch below
            // is skipped.
            if (tmpB)
            {
                // This fills the live map, which is the preferences dictionary, so the defaults
                // become the saved map.
                resetCustomShortcut_Mac();
                _preferences.KeyboardShortcutPref.UpdateDate = 1;
            }
            else if (_preferences.KeyboardShortcutPref.UpdateDate < 1)
            {
                //マックのV1以前は、ファイル>設定でキーアサインを再設定してしまったユーザがいるため再度追加。
                _preferences.KeyboardShortcutPref.UpdateDate = 1;

                //新規追加項目の追加
                m_keyStringToShortcutItemDic[KeyCode.Space.ToString().ToLower()] = KeyboardShortcut.DeleteAllKey;

                // The migration uses the indexer rather than Add, so a user binding on the same
                // key string is overwritten instead of throwing.
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.A).ToString().ToLower()] = KeyboardShortcut.AllSelectedKey;

                // Concatenating the enum uses its name, so this key is "cmd+f". ToString on the
                // string changes nothing, and ToLower gives the stored form.
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.F).ToString().ToLower()] = KeyboardShortcut.BP_Search;

                // KeyCode.Equals gives the enum name, so the key string is "cmd+equals", not the
                // "=" character.
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.Equals).ToString().ToLower()] = KeyboardShortcut.ZoomIn;

                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.Minus).ToString().ToLower()] = KeyboardShortcut.ZoomOut;

                // The top-row zero key is KeyCode.Alpha0, so this key string is "cmd+alpha0".
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.Alpha0).ToString().ToLower()] = KeyboardShortcut.ZoomToFit;

                // Tab has no modifier, so this same key string is what a Tab press inside a text
                // box looks up.
                m_keyStringToShortcutItemDic[KeyCode.Tab.ToString().ToLower()] = KeyboardShortcut.BP_Expand;


                // Stored key strings are matched only by exact text after lower-casing. Here that
                // text is "shift+cmd+equals", so the modifier order must match what the map
                // service builds for a press.
                m_keyStringToShortcutItemDic[("Shift+Cmd+" + KeyCode.Equals).ToString().ToLower()] = KeyboardShortcut.BP_ExpandAll;

                m_keyStringToShortcutItemDic[("Shift+Cmd+" + KeyCode.Minus).ToString().ToLower()] = KeyboardShortcut.BP_CollapseAll;
            }
        }
        else
        {
            // On Windows the reset sets UpdateDate to 1 first, so the separate if below is then
            // false, matching the Mac else-if.
            if (tmpB)
            {
                // The map is empty here, so none of the Add calls in the reset can hit an existing
                // user entry.
                resetCustomShortcut_Win();
                _preferences.KeyboardShortcutPref.UpdateDate = 1;
            }

            if (_preferences.KeyboardShortcutPref.UpdateDate < 1)
            {
                //ウィンドウズのV1以前は、ファイル>設定でキーアサインを再設定してしまったユーザがいるため再度追加。
                _preferences.KeyboardShortcutPref.UpdateDate = 1;

                //新規追加項目の追加
                m_keyStringToShortcutItemDic[KeyCode.Space.ToString().ToLower()] = KeyboardShortcut.DeleteAllKey;

                // The same values as the Mac migration with Ctrl in place of Cmd. Example: this
                // key string becomes "ctrl+a".
                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.A).ToString().ToLower()] = KeyboardShortcut.AllSelectedKey;

                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.F).ToString().ToLower()] = KeyboardShortcut.BP_Search;

                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.Equals).ToString().ToLower()] = KeyboardShortcut.ZoomIn;

                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.Minus).ToString().ToLower()] = KeyboardShortcut.ZoomOut;

                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.Alpha0).ToString().ToLower()] = KeyboardShortcut.ZoomToFit;

                // The same plain Tab binding as on Mac.
                m_keyStringToShortcutItemDic[KeyCode.Tab.ToString().ToLower()] = KeyboardShortcut.BP_Expand;


                // Lower-cased, this key string becomes "shift+ctrl+equals".
                m_keyStringToShortcutItemDic[("Shift+Ctrl+" + KeyCode.Equals).ToString().ToLower()] = KeyboardShortcut.BP_ExpandAll;

                m_keyStringToShortcutItemDic[("Shift+Ctrl+" + KeyCode.Minus).ToString().ToLower()] = KeyboardShortcut.BP_CollapseAll;
            }
        }

        // Reverse lookup where the first key string seen for each shortcut wins, because TryAdd
        // ignores later ones.
        var tmpDic = new Dictionary<KeyboardShortcut, string>();
        foreach (var pair in m_keyStringToShortcutItemDic)
        {
            // Example: if "r" and "shift+r" both map to RotateTransform, only the one the
            // dictionary lists first is recorded as Rotate's key string.
            tmpDic.TryAdd(pair.Value, pair.Key);
        }

        // The Hinge entry is moved onto the key string of RotateTransform only when Hinge's
        // recorded key string is empty and Rotate's is not. This reassigns that key, so Rotate
        // loses it.
        if (
            tmpDic.TryGetValue(KeyboardShortcut.Hinge, out var hingeKey) &&
            string.IsNullOrEmpty(hingeKey) &&
            tmpDic.TryGetValue(KeyboardShortcut.RotateTransform, out var rotateKey) &&
            !string.IsNullOrEmpty(rotateKey)
        )
        {
            // This runs only when Hinge has an entry whose key string is empty. If Hinge has no
            // entry at all, TryGetValue fails and RotateTransform keeps its key.
            m_keyStringToShortcutItemDic[rotateKey] = KeyboardShortcut.Hinge;
        }

        // Same rule for Move, which takes over TranslateTransform's key string.
        if (
            tmpDic.TryGetValue(KeyboardShortcut.Move, out var moveKey) &&
            string.IsNullOrEmpty(moveKey) &&
            tmpDic.TryGetValue(KeyboardShortcut.TranslateTransform, out var translateKey) &&
            !string.IsNullOrEmpty(translateKey)
        )
        {
            // As with Hinge, a Move that has no entry at all fails TryGetValue, so
            // TranslateTransform keeps its key.
            m_keyStringToShortcutItemDic[translateKey] = KeyboardShortcut.Move;
        }

        // Runs after the migrations so that any second key they gave a non-static shortcut is
        // removed.
        removeDuplicatedKeyMap();

        // Listeners rebuild from the final map, so this fires only after every change above.
        _signalBus.Fire<KeyboardShortcutsUpdatedSignal>();
    }

    /// <summary>
    /// With no argument this works on the live map. It adds each static entry only where that key
    /// string is still free.
    /// </summary>
    void InitStaticShortcuts(Dictionary<string, KeyboardShortcut> keyStringToShortcutItemDic=null)
    {
        // A null argument selects the live map. The default-map builder passes its own dictionary
        // so that it can reuse this code.
        if (keyStringToShortcutItemDic == null) {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        // An Escape entry marks a map that already holds the static shortcuts, so no static
        // entries are added at all, including any new ones.
        if (keyStringToShortcutItemDic.ContainsKey(KeyCode.Escape.ToString().ToLower()))
        {
            // Disable update statick key
            return;
        }

        foreach (var pair in _keyboardShortcutsMapService.StaticKeyStringToShortcutItemDic)
        {
            // TryAdd keeps any existing entry, so a user binding on a static key string wins over
            // the static default.
            keyStringToShortcutItemDic.TryAdd(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// Mac defaults use "Cmd+" strings. Add throws on an existing key, so this needs a map that
    /// holds none of these key strings.
    /// </summary>
    void resetCustomShortcut_Mac(Dictionary<string, KeyboardShortcut> keyStringToShortcutItemDic = null)
    {
        // A null argument selects the live map, as in InitStaticShortcuts.
        if (keyStringToShortcutItemDic == null) {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        // Plain Space goes to DeleteAllKey, which HandleKey sends to HandleForceReleaseBrick to
        // drop a dragged brick where it is.
        keyStringToShortcutItemDic.Add(KeyCode.Space.ToString().ToLower(), KeyboardShortcut.DeleteAllKey);
        // Stored keys are lower case, so this key string is "cmd+a".
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.A).ToString().ToLower(), KeyboardShortcut.AllSelectedKey);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.F).ToString().ToLower(), KeyboardShortcut.BP_Search);

        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Equals).ToString().ToLower(), KeyboardShortcut.ZoomIn);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Minus).ToString().ToLower(), KeyboardShortcut.ZoomOut);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Alpha0).ToString().ToLower(), KeyboardShortcut.ZoomToFit);
        // Tab has no modifier. On Mac a text box still lets it through while it maps to BP_Expand.
        keyStringToShortcutItemDic.Add(KeyCode.Tab.ToString().ToLower(), KeyboardShortcut.BP_Expand);

        keyStringToShortcutItemDic.Add(("Shift+Cmd+" + KeyCode.Equals).ToString().ToLower(), KeyboardShortcut.BP_ExpandAll);
        keyStringToShortcutItemDic.Add(("Shift+Cmd+" + KeyCode.Minus).ToString().ToLower(), KeyboardShortcut.BP_CollapseAll);

        // With the Move keyset the arrows translate. Otherwise they rotate 90° and Shift+arrow
        // rotates 45°.
        if (_preferences.BelleMexConfig.KeysetForArrow == KeySetT.Move)
        {
            // With the Move keyset each arrow calls HandleMove, which moves the selection one grid
            // unit, or pans the camera when nothing is selected.
            keyStringToShortcutItemDic.Add(KeyCode.UpArrow.ToString().ToLower(), KeyboardShortcut.ForwardKey);
            keyStringToShortcutItemDic.Add(KeyCode.RightArrow.ToString().ToLower(), KeyboardShortcut.RightKey);
            keyStringToShortcutItemDic.Add(KeyCode.LeftArrow.ToString().ToLower(), KeyboardShortcut.LeftKey);
            keyStringToShortcutItemDic.Add(KeyCode.DownArrow.ToString().ToLower(), KeyboardShortcut.BackwardKey);
        }
        else
        {
            //デフォルトはマウスの方向に対して回転
            keyStringToShortcutItemDic.Add(KeyCode.UpArrow.ToString().ToLower(), KeyboardShortcut.Forward90Key);
            keyStringToShortcutItemDic.Add(KeyCode.RightArrow.ToString().ToLower(), KeyboardShortcut.Right90Key);
            keyStringToShortcutItemDic.Add(KeyCode.LeftArrow.ToString().ToLower(), KeyboardShortcut.Left90Key);
            keyStringToShortcutItemDic.Add(KeyCode.DownArrow.ToString().ToLower(), KeyboardShortcut.Backward90Key);


            // "shift+" followed by the enum name and lower-casing gives "shift+uparrow". The
            // prefix's case does not matter because the whole string is lower-cased.
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.UpArrow).ToString().ToLower(), KeyboardShortcut.Forward45Key);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.RightArrow).ToString().ToLower(), KeyboardShortcut.Right45Key);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.LeftArrow).ToString().ToLower(), KeyboardShortcut.Left45Key);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.DownArrow).ToString().ToLower(), KeyboardShortcut.Backward45Key);
        }

        // AWSD gets its own mode only when it differs from the arrows' mode, so the two sets never
        // point at the same shortcuts.
        if (_preferences.BelleMexConfig.KeysetForAWSD != _preferences.BelleMexConfig.KeysetForArrow)
        {
            // Only the Move value is tested here. Any other AWSD keyset falls to the rotation
            // bindings in the else branch.
            if (_preferences.BelleMexConfig.KeysetForAWSD == KeySetT.Move)
            {
                // Trace: arrows set to Rotate and AWSD set to Move give a/d/w/s the move
                // shortcuts, so the fallback below finds "a" and adds nothing.
                keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcut.LeftKey);
                keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcut.RightKey);
                keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcut.ForwardKey);
                keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcut.BackwardKey);
            }
            else
            {
                //デフォルトはマウスの方向に対して回転
                keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcut.Left90Key);
                keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcut.Right90Key);
                keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcut.Forward90Key);
                keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcut.Backward90Key);

                // The Shift+letter variants exist only in the rotate mode, giving the 45° steps.
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.A).ToString().ToLower(), KeyboardShortcut.Left45Key);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.D).ToString().ToLower(), KeyboardShortcut.Right45Key);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.W).ToString().ToLower(), KeyboardShortcut.Forward45Key);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.S).ToString().ToLower(), KeyboardShortcut.Backward45Key);
            }
        }
        // If the branch above added nothing, A/W/S/D fall back to plain movement whatever the
        // keyset says. "a" is checked as the marker for all four.
        if (!keyStringToShortcutItemDic.ContainsKey(KeyCode.A.ToString().ToLower()))
        {
            // Arrowキーと割り当てが衝突している場合は登録しない。
            keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcut.LeftKey);
            // Trace: with both keysets set to Move, the branch above is skipped, so the letters
            // get the same move shortcuts as the arrows. removeDuplicatedKeyMap later keeps one
            // key string for each.
            keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcut.RightKey);
            keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcut.ForwardKey);
            keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcut.BackwardKey);
        }

        // Plain T and R open the move and rotation action palettes.
        keyStringToShortcutItemDic.Add(KeyCode.T.ToString().ToLower(), KeyboardShortcut.TranslateTransform);
        keyStringToShortcutItemDic.Add(KeyCode.R.ToString().ToLower(), KeyboardShortcut.RotateTransform);

        // "cmd+t" is a different key string from plain "t", so adding a step does not clash with
        // TranslateTransform.
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.T).ToString().ToLower(), KeyboardShortcut.AddStep);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.G).ToString().ToLower(), KeyboardShortcut.CreateSubModel);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.U).ToString().ToLower(), KeyboardShortcut.ReleaseSubModel);
        // Lower-cased, this key string becomes "shift+cmd+u", the all-levels variant of the
        // release below Cmd+U.
        keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.U).ToString().ToLower(), KeyboardShortcut.ReleaseSubModelAsAll);
        // The key string is "cmd+alt+g". It differs from Cmd+G, which creates a submodel.
        keyStringToShortcutItemDic.Add(("Cmd+Alt+" + KeyCode.G).ToString().ToLower(), KeyboardShortcut.DisplayStudioModel);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.L).ToString().ToLower(), KeyboardShortcut.HideOrShowPart);
        keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.L).ToString().ToLower(), KeyboardShortcut.ShowAll);
        // KeyCode.Slash gives "cmd+slash".
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Slash).ToString().ToLower(), KeyboardShortcut.HideOrShowAllPanels);
        // Cmd+B toggles the ground. Plain B is bound below to RotationSelection.
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.B).ToString().ToLower(), KeyboardShortcut.GroundSurface);

        // Keypad 1 to 7 select the fixed camera views, in the same order as the View family list.
        keyStringToShortcutItemDic.Add(KeyCode.BackQuote.ToString().ToLower(), KeyboardShortcut.Perspective);
        keyStringToShortcutItemDic.Add(KeyCode.Keypad1.ToString().ToLower(), KeyboardShortcut.CameraFront);
        keyStringToShortcutItemDic.Add(KeyCode.Keypad2.ToString().ToLower(), KeyboardShortcut.CameraBack);
        keyStringToShortcutItemDic.Add(KeyCode.Keypad3.ToString().ToLower(), KeyboardShortcut.CameraLeft);
        keyStringToShortcutItemDic.Add(KeyCode.Keypad4.ToString().ToLower(), KeyboardShortcut.CameraRight);
        keyStringToShortcutItemDic.Add(KeyCode.Keypad5.ToString().ToLower(), KeyboardShortcut.CameraTop);
        keyStringToShortcutItemDic.Add(KeyCode.Keypad6.ToString().ToLower(), KeyboardShortcut.CameraBottom);
        keyStringToShortcutItemDic.Add(KeyCode.Keypad7.ToString().ToLower(), KeyboardShortcut.CameraOrthogonal);

        // V sets the default selection mode, Shift+V cycles through modes, and Shift+Cmd+V inverts
        // the selection.
        keyStringToShortcutItemDic.Add(KeyCode.V.ToString().ToLower(), KeyboardShortcut.SelectionTool);
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.V).ToString().ToLower(), KeyboardShortcut.SelectionTool_Cycle);
        keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.V).ToString().ToLower(), KeyboardShortcut.Invert);
        // Plain B sets rotation selection, which also forces the Select tool in HandleKey.
        keyStringToShortcutItemDic.Add(KeyCode.B.ToString().ToLower(), KeyboardShortcut.RotationSelection);
        keyStringToShortcutItemDic.Add(KeyCode.M.ToString().ToLower(), KeyboardShortcut.Move);
        keyStringToShortcutItemDic.Add(KeyCode.H.ToString().ToLower(), KeyboardShortcut.Hinge);
        keyStringToShortcutItemDic.Add(KeyCode.C.ToString().ToLower(), KeyboardShortcut.Clone);
        // Plain L picks the Hide tool. The separate key string "cmd+l" toggles visibility of
        // parts.
        keyStringToShortcutItemDic.Add(KeyCode.L.ToString().ToLower(), KeyboardShortcut.Hide);
        // Lower-cased, this becomes "cmd+alt+c", which toggles collision checking.
        keyStringToShortcutItemDic.Add(("Cmd+alt+" + KeyCode.C).ToString().ToLower(), KeyboardShortcut.CollisionCheck);

        // Plain F sets the orbit origin at the hovered hit point, and Shift+F also zooms to the
        // selection.
        keyStringToShortcutItemDic.Add(KeyCode.F.ToString().ToLower(), KeyboardShortcut.SetAsOrigin);
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.F).ToString().ToLower(), KeyboardShortcut.SetAsOriginAndZoomToFit);
        // "alt+s" and "alt+m" differ from plain S and M, which are bound to movement and the Move
        // tool.
        keyStringToShortcutItemDic.Add(("alt+" + KeyCode.S).ToString().ToLower(), KeyboardShortcut.Split);
        keyStringToShortcutItemDic.Add(("alt+" + KeyCode.M).ToString().ToLower(), KeyboardShortcut.Merge);
        // Cmd+R goes back in the building palette. Plain R stays with RotateTransform.
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.R).ToString().ToLower(), KeyboardShortcut.BP_GoBack);
        // Unlike the Windows defaults, no ToggleParts binding is added on Mac.
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.W).ToString().ToLower(), KeyboardShortcut.CloseModel);
    }

    /// <summary>
    /// Windows defaults mirror the Mac set with "Ctrl+" in place of "Cmd+". The same rule applies:
    /// Add throws on an existing key string.
    /// </summary>
    void resetCustomShortcut_Win(Dictionary<string, KeyboardShortcut> keyStringToShortcutItemDic = null)
    {
        // A null argument selects the live map.
        if (keyStringToShortcutItemDic == null) {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        // Same order and shortcuts as the Mac set. The two differ only in the modifier word and in
        // the ToggleParts entry.
        keyStringToShortcutItemDic.Add(KeyCode.Space.ToString().ToLower(), KeyboardShortcut.DeleteAllKey);
        // Lower-cased, this key string becomes "ctrl+a".
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.A).ToString().ToLower(), KeyboardShortcut.AllSelectedKey);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.F).ToString().ToLower(), KeyboardShortcut.BP_Search);

        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Equals).ToString().ToLower(), KeyboardShortcut.ZoomIn);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Minus).ToString().ToLower(), KeyboardShortcut.ZoomOut);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Alpha0).ToString().ToLower(), KeyboardShortcut.ZoomToFit);
        keyStringToShortcutItemDic.Add(KeyCode.Tab.ToString().ToLower(), KeyboardShortcut.BP_Expand);

        keyStringToShortcutItemDic.Add(("Shift+Ctrl+" + KeyCode.Equals).ToString().ToLower(), KeyboardShortcut.BP_ExpandAll);
        keyStringToShortcutItemDic.Add(("Shift+Ctrl+" + KeyCode.Minus).ToString().ToLower(), KeyboardShortcut.BP_CollapseAll);

        // The arrow keyset rule is the same as on Mac: Move gives translation, and anything else
        // gives 90° and 45° rotations.
        if (_preferences.BelleMexConfig.KeysetForArrow == KeySetT.Move)
        {
            keyStringToShortcutItemDic.Add(KeyCode.UpArrow.ToString().ToLower(), KeyboardShortcut.ForwardKey);
            keyStringToShortcutItemDic.Add(KeyCode.RightArrow.ToString().ToLower(), KeyboardShortcut.RightKey);
            keyStringToShortcutItemDic.Add(KeyCode.LeftArrow.ToString().ToLower(), KeyboardShortcut.LeftKey);
            keyStringToShortcutItemDic.Add(KeyCode.DownArrow.ToString().ToLower(), KeyboardShortcut.BackwardKey);
        }
        else
        {
            //デフォルトはマウスの方向に対して回転
            keyStringToShortcutItemDic.Add(KeyCode.UpArrow.ToString().ToLower(), KeyboardShortcut.Forward90Key);
            keyStringToShortcutItemDic.Add(KeyCode.RightArrow.ToString().ToLower(), KeyboardShortcut.Right90Key);
            keyStringToShortcutItemDic.Add(KeyCode.LeftArrow.ToString().ToLower(), KeyboardShortcut.Left90Key);
            keyStringToShortcutItemDic.Add(KeyCode.DownArrow.ToString().ToLower(), KeyboardShortcut.Backward90Key);


            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.UpArrow).ToString().ToLower(), KeyboardShortcut.Forward45Key);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.RightArrow).ToString().ToLower(), KeyboardShortcut.Right45Key);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.LeftArrow).ToString().ToLower(), KeyboardShortcut.Left45Key);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.DownArrow).ToString().ToLower(), KeyboardShortcut.Backward45Key);
        }

        // AWSD gets its own bindings only when its keyset differs from the arrows' keyset.
        if (_preferences.BelleMexConfig.KeysetForAWSD != _preferences.BelleMexConfig.KeysetForArrow)
        {
            if (_preferences.BelleMexConfig.KeysetForAWSD == KeySetT.Move)
            {
                // Move keyset for the letters: a/d/w/s call HandleMove through the four move
                // shortcuts.
                keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcut.LeftKey);
                keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcut.RightKey);
                keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcut.ForwardKey);
                keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcut.BackwardKey);
            }
            else
            {
                //デフォルトはマウスの方向に対して回転
                keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcut.Left90Key);
                keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcut.Right90Key);
                keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcut.Forward90Key);
                keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcut.Backward90Key);

                // Shift+letter rotates by 45°, as on Mac.
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.A).ToString().ToLower(), KeyboardShortcut.Left45Key);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.D).ToString().ToLower(), KeyboardShortcut.Right45Key);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.W).ToString().ToLower(), KeyboardShortcut.Forward45Key);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.S).ToString().ToLower(), KeyboardShortcut.Backward45Key);
            }
        }
        if (!keyStringToShortcutItemDic.ContainsKey(KeyCode.A.ToString().ToLower()))
        {
            // Arrowキーと割り当てが衝突している場合は登録しない。
            keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcut.LeftKey);
            // The same fallback as on Mac: with both keysets equal, the letters move, whatever
            // that keyset is.
            keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcut.RightKey);
            keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcut.ForwardKey);
            keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcut.BackwardKey);
        }

        // Plain T and R open the move and rotation palettes.
        keyStringToShortcutItemDic.Add(KeyCode.T.ToString().ToLower(), KeyboardShortcut.TranslateTransform);
        keyStringToShortcutItemDic.Add(KeyCode.R.ToString().ToLower(), KeyboardShortcut.RotateTransform);

        // Lower-cased, this becomes "ctrl+t", which adds a step.
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.T).ToString().ToLower(), KeyboardShortcut.AddStep);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.G).ToString().ToLower(), KeyboardShortcut.CreateSubModel);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.U).ToString().ToLower(), KeyboardShortcut.ReleaseSubModel);
        // Lower-cased, this becomes "shift+ctrl+u". The Mac set spells the same binding
        // "shift+cmd+u".
        keyStringToShortcutItemDic.Add(("Shift+Ctrl+" + KeyCode.U).ToString().ToLower(), KeyboardShortcut.ReleaseSubModelAsAll);
        keyStringToShortcutItemDic.Add(("Ctrl+Alt+" + KeyCode.G).ToString().ToLower(), KeyboardShortcut.DisplayStudioModel);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.L).ToString().ToLower(), KeyboardShortcut.HideOrShowPart);
        keyStringToShortcutItemDic.Add(("shift+Ctrl+" + KeyCode.L).ToString().ToLower(), KeyboardShortcut.ShowAll);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Slash).ToString().ToLower(), KeyboardShortcut.HideOrShowAllPanels);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.B).ToString().ToLower(), KeyboardShortcut.GroundSurface);

        // Backquote and the keypad keys are the same as on Mac, because they use no modifier.
        keyStringToShortcutItemDic.Add(KeyCode.BackQuote.ToString().ToLower(), KeyboardShortcut.Perspective);
        keyStringToShortcutItemDic.Add(KeyCode.Keypad1.ToString().ToLower(), KeyboardShortcut.CameraFront);
        keyStringToShortcutItemDic.Add(KeyCode.Keypad2.ToString().ToLower(), KeyboardShortcut.CameraBack);
        keyStringToShortcutItemDic.Add(KeyCode.Keypad3.ToString().ToLower(), KeyboardShortcut.CameraLeft);
        keyStringToShortcutItemDic.Add(KeyCode.Keypad4.ToString().ToLower(), KeyboardShortcut.CameraRight);
        keyStringToShortcutItemDic.Add(KeyCode.Keypad5.ToString().ToLower(), KeyboardShortcut.CameraTop);
        keyStringToShortcutItemDic.Add(KeyCode.Keypad6.ToString().ToLower(), KeyboardShortcut.CameraBottom);
        keyStringToShortcutItemDic.Add(KeyCode.Keypad7.ToString().ToLower(), KeyboardShortcut.CameraOrthogonal);

        // The selection and tool letters match the Mac set one for one.
        keyStringToShortcutItemDic.Add(KeyCode.V.ToString().ToLower(), KeyboardShortcut.SelectionTool);
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.V).ToString().ToLower(), KeyboardShortcut.SelectionTool_Cycle);
        keyStringToShortcutItemDic.Add(("shift+Ctrl+" + KeyCode.V).ToString().ToLower(), KeyboardShortcut.Invert);
        keyStringToShortcutItemDic.Add(KeyCode.B.ToString().ToLower(), KeyboardShortcut.RotationSelection);
        keyStringToShortcutItemDic.Add(KeyCode.M.ToString().ToLower(), KeyboardShortcut.Move);
        keyStringToShortcutItemDic.Add(KeyCode.H.ToString().ToLower(), KeyboardShortcut.Hinge);
        keyStringToShortcutItemDic.Add(KeyCode.C.ToString().ToLower(), KeyboardShortcut.Clone);
        keyStringToShortcutItemDic.Add(KeyCode.L.ToString().ToLower(), KeyboardShortcut.Hide);
        keyStringToShortcutItemDic.Add(("Ctrl+alt+" + KeyCode.C).ToString().ToLower(), KeyboardShortcut.CollisionCheck);
        // Windows-only binding. The Mac defaults leave ToggleParts unbound.
        keyStringToShortcutItemDic.Add(("Ctrl+alt+" + KeyCode.F12).ToString().ToLower(), KeyboardShortcut.ToggleParts);

        // Plain F and Shift+F set the orbit origin, as on Mac.
        keyStringToShortcutItemDic.Add(KeyCode.F.ToString().ToLower(), KeyboardShortcut.SetAsOrigin);
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.F).ToString().ToLower(), KeyboardShortcut.SetAsOriginAndZoomToFit);
        keyStringToShortcutItemDic.Add(("alt+" + KeyCode.S).ToString().ToLower(), KeyboardShortcut.Split);
        keyStringToShortcutItemDic.Add(("alt+" + KeyCode.M).ToString().ToLower(), KeyboardShortcut.Merge);
        // Ctrl+R goes back in the building palette. Plain R stays with RotateTransform.
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.R).ToString().ToLower(), KeyboardShortcut.BP_GoBack);
        // Ctrl+W closes the current model tab.
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.W).ToString().ToLower(), KeyboardShortcut.CloseModel);
    }

    /// <summary>
    /// Keeps one key string per non-static shortcut and removes the other key strings. Static
    /// shortcuts may keep several keys.
    /// </summary>
    void removeDuplicatedKeyMap(Dictionary<string, KeyboardShortcut> keyStringToShortcutItemDic = null)
    {
        // A null argument selects the live map, as in the other helpers.
        if (keyStringToShortcutItemDic == null) {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        // For each non-static shortcut, this records the first key string met while walking the
        // map.
        var keyStringMap = new Dictionary<KeyboardShortcut, string>();
        var deleteTargetKeyStringList = new List<string>();

        foreach (var pair in keyStringToShortcutItemDic)
        {
            // IsStaticShortcut decides which shortcuts are exempt. Only non-static values are
            // counted.
            if (!pair.Value.IsStaticShortcut()) {
                if (!keyStringMap.ContainsKey(pair.Value)) {
                    // The first key string seen is kept, and any later one for the same shortcut
                    // is queued for removal.
                    keyStringMap[pair.Value] = pair.Key;
                }
                else
                {
                    // The entries are collected first and removed after the loop, because removing
                    // during enumeration would throw.
                    deleteTargetKeyStringList.Add(pair.Key);
                }
            }
        }

        // Example: with "uparrow" and "w" both mapping to ForwardKey, the one enumerated later is
        // removed, and the other stays.
        foreach (var keyString in deleteTargetKeyStringList)
        {
            keyStringToShortcutItemDic.Remove(keyString);
        }
    }

    /// <summary>
    /// 入力されたショートカットを割り当て可能かどうか判定
    /// </summary>
    public bool CheckIsValid(KeyboardShortcut item, string newKeyString)
    {
        // A key string is valid if it is free, or if it already belongs to the same shortcut, as
        // when a binding is re-entered unchanged.
        if (m_keyStringToShortcutItemDic.TryGetValue(newKeyString, out var currentItem))
        {
            // Only the live map is checked. A string that is free there is accepted even if the
            // static set or the defaults would use it.
            if (currentItem != item)
            {
                return false;
            }
        }
        // This does not check whether item already holds another key string, so the caller decides
        // what happens to the old one.
        return true;
    }

    /// <summary>
    /// ショートカットを更新する
    /// </summary>
    public void UpdateShortcut(Dictionary<string, KeyboardShortcut> keyStringToShortcutItemDic)
    {
        // 再設定するので一旦クリア
        m_keyStringToShortcutItemDic.Clear();

        // 辞書は複製し、参照を分ける（参照を渡さない）
        foreach (var pair in keyStringToShortcutItemDic)
        {
            // Add throws on a duplicate key. The argument is itself a dictionary, so its keys are
            // already unique.
            m_keyStringToShortcutItemDic.Add(pair.Key, pair.Value);
        }

        _shortcutToKeyStringDic.Clear();

        // Fired after the refill, so listeners see the new bindings. Clear keeps the same
        // dictionary object, so the preferences that share it hold the new map too.
        _signalBus.Fire<KeyboardShortcutsUpdatedSignal>();
    }


    /// <summary>
    /// The order matters. First the mapped shortcut is offered to the view stack, then the raw key,
    /// then onKey subscribers, then the built-in handling.
    /// </summary>
    public void OnKey(GameObject obj, KeyCode key)
    {
        // This check comes before IsKeyHandled is reset, so an ignored press leaves the flag as
        // the previous press set it.
        if (IgnoreEvent) {
            return;
        }

        // This is a static flag shared by every handler in one key press, so it is reset before
        // any of them can set it.
        IsKeyHandled = false;

        //IsKeyHandledの設定に依存しないカスタム処理
        if (TryGetShortcutItem(key, out var shortcut))
        {
            // The using block disposes the pooled event on every exit, including the early return.
            using (var evt = StudioKeyboardShortcutEvent.GetPooled(shortcut))
            {
                // If a view consumes the shortcut, the raw key event for the same press is never
                // raised.
                if (_viewStack.HandleCustomEvent(evt, out _))
                {
                    return;
                }
            }
        }

        // The raw key goes to views whether or not any shortcut matched, so views can react to
        // unbound keys.
        using (var evt = NGUIKeyDownEvent.GetPooled(key))
        {
            if (_viewStack.HandleCustomEvent(evt, out _))
            {
                return;
            }
        }

        //サブスクライバーによる追加のパターン対応
        onKey?.Invoke(key);

        // A subscriber that set IsKeyHandled skips the dialog check and all the built-in handling
        // below.
        if (IsKeyHandled) {
            return;
        }

        // Ignore KeyEvent when Dialog is showing
        if (UICamera.filterEventNotifyByTag.Count > 0) {
            // Views and onKey subscribers above have already received the key. While the filter
            // list is non-empty, only the built-in handling is skipped.
            return;
        }

        // 処理はMacとWindowsそれぞれに分離する
        if (IsFocusInTextBox())
        {
            // In a text box only a few shortcuts run, so typed letters are not taken as tool or
            // movement keys.
            if (Application.platform == RuntimePlatform.OSXPlayer ||
                Application.platform == RuntimePlatform.OSXEditor)
            {
                handleKey_inTextBox_Mac(key);
            }
            else
            {
                handleKey_inTextBox_Window(key);
            }
        }
        else
        {
            // Outside a text box, every mapped shortcut goes to HandleKey.
            HandleKey(key);
        }
    }


    /// <summary>
    /// Focus counts as in a text box when NGUI's selected object has a UIInput component.
    /// </summary>
    public static bool IsFocusInTextBox()
    {
        // GetComponent looks only at the selected object itself, not at its parents or children.
        if (UICamera.selectedObject != null && UICamera.selectedObject.transform.GetComponent<UIInput>() != null)
        {
            return true;
        }
        return false;
    }


    //TextBoxでの操作Mac
    public void handleKey_inTextBox_Mac(KeyCode key)
    {
        // Tab still works inside a text box, but only while it is bound to BP_Expand.
        if (key == KeyCode.Tab) {
            // GetShortcutItem includes the current modifiers, so Tab passes only when the exact
            // key string pressed maps to BP_Expand.
            if (this.GetShortcutItem(key) == KeyboardShortcut.BP_Expand) {
                HandleKey(key);
            }
        }

        // Every other key, including Cmd shortcuts, does nothing here. Unlike on Windows, the file
        // commands are not handled in a Mac text box.
        if (key == KeyCode.Escape)
        {
            // Escape leaves the text box by selecting the first child of "Viewports". If that
            // object does not exist, Find returns null and the next line throws.
            GameObject Viewports = GameObject.Find("Viewports");
            // Selecting another object takes focus away from the text box, so later keys go
            // through HandleKey again.
            UICamera.selectedObject = Viewports.transform.GetChild(0).gameObject;

            return;
        }
    }

    /// <summary>
    /// Turns an arrow key into a world axis that matches how the camera is facing. Keys other than
    /// the four arrows return zero.
    /// </summary>
    public Vector3 getRelativeAxisForTranslation(KeyCode keycode)
    {
        //CameraControllerの視点方向を加味した向きに移動する

        Transform camTransform = _viewportsManager.CurrentViewport.ViewportCameraRig.RaycastCamera.transform;
        // Zero is what any key other than the four arrows returns.
        Vector3 axis = Vector3.zero;
        // Up/Down and Left/Right each use their own test. Both fall back on the axis that the
        // camera's direction lines up with best.
        switch (keycode)
        {
            case KeyCode.UpArrow:
            case KeyCode.DownArrow:
                {
                    // The dot product with world up is close to ±1 when the camera looks straight
                    // down or up, and 0 when it is level.
                    float horAxisDotUp = Vector3.Dot(camTransform.forward, Vector3.up);         //z方向が画面に平行か垂直かを判定
                    // With a level camera these two values are not used. With a tilted camera they
                    // decide between the x and z axes.
                    float horAxisDotLeft = Vector3.Dot(camTransform.forward, Vector3.left);     //x方向が画面に平行かを判定
                    float horAxisDotForward = Vector3.Dot(camTransform.forward, Vector3.forward);     //z方向が画面に垂直かを判定

                    // The default is vertical: Up gives down and Down gives up. The inverted-orbit
                    // flag and the Down flip below can each reverse it.
                    axis = Vector3.down;

                    //画面を上から見た状態
                    if (Mathf.Abs(horAxisDotUp) > 0.3f)
                    {
                        // Example: forward = (0, -0.7, 0.7) gives dotForward 0.7, larger than
                        // dotLeft 0, so Up moves along +z.
                        if (Mathf.Abs(horAxisDotForward) > Mathf.Abs(horAxisDotLeft))
                        {
                            // A negative value means the camera faces toward -z, so Up moves
                            // toward the camera's far side along -z.
                            if (horAxisDotForward < 0)
                            {
                                axis = Vector3.back;
                            }
                            else
                            {
                                axis = Vector3.forward;
                            }
                        }
                        else
                        {
                            // Example: forward = (-0.7, -0.7, 0) gives dotLeft 0.7, more than
                            // dotForward 0. dotLeft is not negative, so Up moves along world left.
                            if (horAxisDotLeft < 0)
                            {
                                axis = Vector3.right;
                            }
                            else
                            {
                                axis = Vector3.left;
                            }
                        }
                    }

                    else
                    {
                        // A level camera (|dotUp| ≤ 0.3) keeps the vertical axis, and the orbit
                        // inversion flag decides whether Up means world down or world up.
                        if (_viewportsManager.CurrentViewport.ViewportCameraRig.OrbitControl.m_isInverted)
                        {
                            axis *= -1;
                        }
                    }

                    // This is applied after every branch, so for the same camera Down is always
                    // the exact opposite of Up.
                    if (keycode == KeyCode.DownArrow)
                    {
                        axis *= -1;
                    }
                }
                break;

            case KeyCode.LeftArrow:
            case KeyCode.RightArrow:
                {
                    //CameraControllerの視点方向を加味した向きに移動する
                    float horAxisDot = Vector3.Dot(camTransform.right * -1, Vector3.left);

                    // Example: right = (1,0,0). Negated it gives dotLeft 1 and dotForward 0, so
                    // Left moves along world left and Right along world right.
                    float horAxisDotForward = Vector3.Dot(camTransform.right * -1, Vector3.forward);     //z方向が画面に垂直かを判定

                    // Ties go to the x axis, because the test is a strict greater-than.
                    if (Mathf.Abs(horAxisDotForward) > Mathf.Abs(horAxisDot))
                    {
                        if (horAxisDotForward < 0)
                        {
                            axis = Vector3.back;
                        }
                        else
                        {
                            axis = Vector3.forward;
                        }
                    }
                    else
                    {
                        if (horAxisDot < 0)
                        {
                            axis = Vector3.right;
                        }
                        else
                        {
                            axis = Vector3.left;
                        }
                    }
                    // Right is the negation of Left, so the two keys always move in opposite
                    // directions.
                    if (keycode == KeyCode.RightArrow)
                    {
                        axis *= -1;
                    }
                }
                break;
        }
        // HandleAlignSelectingBricks compares this result with exact unit vectors. That works
        // because each branch assigns one of them, possibly negated.
        return axis;
    }

    //CameraControllerの視点方向を加味した向きに回転する
    public static Vector3 getRelativeAxisForRotation(KeyCode keycode, Transform cameraTransform)
    {
        // Each case picks a world axis from the camera's orientation and then flips it by the key,
        // so paired keys always rotate in opposite directions.
        switch (keycode)
        {
            case KeyCode.UpArrow:
            case KeyCode.DownArrow:
                {
                    // Picks the horizontal world direction closest to the camera's right. Example:
                    // right = (1,0,0) keeps left, so Up returns right and Down returns left.
                    Vector3 axis_UpDown = Vector3.left;
                    // The four dot products compare the camera's right with world right, back,
                    // left and forward. The largest wins, and ties keep the earlier candidate.
                    float cosine1 = Vector3.Dot(cameraTransform.right, Vector3.right);
                    float cosine2 = Vector3.Dot(cameraTransform.right, Vector3.back);
                    // Example: right = (0,0,-1) gives 1 against back, more than 0 against right,
                    // so the axis becomes forward and Up returns back.
                    if (cosine2 > cosine1) { cosine1 = cosine2; axis_UpDown = Vector3.forward; }
                    cosine2 = Vector3.Dot(cameraTransform.right, Vector3.left);
                    if (cosine2 > cosine1) { cosine1 = cosine2; axis_UpDown = Vector3.right; }
                    cosine2 = Vector3.Dot(cameraTransform.right, Vector3.forward);
                    if (cosine2 > cosine1) { cosine1 = cosine2; axis_UpDown = Vector3.back; }

                    return axis_UpDown * (keycode == KeyCode.UpArrow ? -1 : 1);
                }
            case KeyCode.E:
            case KeyCode.Q:
                {

                    // Q/E use the same search with each candidate turned 90°, giving a horizontal
                    // axis at right angles to the Up/Down axis.
                    float cosine1 = Vector3.Dot(cameraTransform.right, Vector3.right);
                    // The candidates are checked in the same order as for Up/Down, but each winner
                    // is turned 90°: right gives forward, back gives right, left gives back and
                    // forward gives left.
                    Vector3 axis_UpDown = Vector3.forward;
                    float cosine2 = Vector3.Dot(cameraTransform.right, Vector3.back);
                    if (cosine2 > cosine1) { cosine1 = cosine2; axis_UpDown = Vector3.right; }
                    cosine2 = Vector3.Dot(cameraTransform.right, Vector3.left);
                    if (cosine2 > cosine1) { cosine1 = cosine2; axis_UpDown = Vector3.back; }
                    cosine2 = Vector3.Dot(cameraTransform.right, Vector3.forward);
                    if (cosine2 > cosine1) { cosine1 = cosine2; axis_UpDown = Vector3.left; }
                    // Q negates the axis and E keeps it. Example: right = (1,0,0) gives forward,
                    // so E returns forward and Q returns back.
                    return axis_UpDown * (keycode == KeyCode.Q ? -1 : 1);


                }
            case KeyCode.LeftArrow:
            case KeyCode.RightArrow:
                {
                    // The vertical axis is whichever of up and down points along the camera's up,
                    // so left and right rotation stays consistent when the camera is upside down.
                    Vector3 axis_LeftRight = Vector3.down;
                    // Example: camera up (0,1,0) gives -1 against down and 1 against up, so up
                    // wins. Left then returns down and Right returns up.
                    float cosine1 = Vector3.Dot(cameraTransform.up, Vector3.down);
                    float cosine2 = Vector3.Dot(cameraTransform.up, Vector3.up);
                    if (cosine2 > cosine1) { cosine1 = cosine2; axis_LeftRight = Vector3.up; }
                    return axis_LeftRight * (keycode == KeyCode.LeftArrow ? -1 : 1);
                }
        }
        // Keys not listed, such as W/A/S/D, return zero. HandleRotateSelectingBricks is only ever
        // given arrow codes by HandleKey.
        return Vector3.zero;
    }

    /// <summary>
    /// Arrow keys pan the camera only when nothing is selected and a viewport exists. Each press
    /// pans by 30.
    /// </summary>
    void HandleViewportPanning(KeyCode keyCode)
    {

        // Selectables are not checked here, but HandleMove calls this only when both selection
        // lists are empty.
        if (_selectionManager.SelectingCount == 0 && _viewportsManager.CurrentViewport != null)
        {
            switch (keyCode)
            {
                case KeyCode.LeftArrow:
                    // Each pan vector points opposite to the key's direction: Left pans by +30 on
                    // x and Up by -30 on y.
                    _viewportsManager.CurrentViewport.ViewportCameraRig.OrbitControl.pan(Vector2.right * 30);
                    return;

                case KeyCode.RightArrow:
                    _viewportsManager.CurrentViewport.ViewportCameraRig.OrbitControl.pan(Vector2.left * 30);
                    return;

                case KeyCode.UpArrow:
                    _viewportsManager.CurrentViewport.ViewportCameraRig.OrbitControl.pan(Vector2.down * 30);
                    return;

                case KeyCode.DownArrow:
                    _viewportsManager.CurrentViewport.ViewportCameraRig.OrbitControl.pan(Vector2.up * 30);
                    return;

            }
        }
    }

    //TextBoxでの操作Window
    private void handleKey_inTextBox_Window(KeyCode keycode)
    {
        // Only file commands and Tab are honoured in a text box, so other bindings keep working as
        // text input.
        KeyboardShortcut keyboardShortcut = GetShortcutItem(keycode);

        // This unsubscribes OnKey from NGUI. Nothing shown here subscribes it again, so later NGUI
        // key presses stop reaching this manager.
        if (IsTutorialModeOn) {
            // HandleUnSupportedShortcut ignores its argument. The key itself is not handled.
            HandleUnSupportedShortcut(keycode);
            return;
        }

        // Only these five shortcuts have cases. Every other mapped key falls out of the switch and
        // is left to the text box.
        switch (keyboardShortcut)
        {

            case KeyboardShortcut.NewModel:
                // Each file command returns at once when MenuHandler exists, and does nothing when
                // it does not.
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleNew();
                    return;
                }
                break;

            case KeyboardShortcut.SaveModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSaveModel();
                    return;
                }
                break;

            case KeyboardShortcut.SaveAsModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSaveAsModel();
                    return;
                }
                break;

            case KeyboardShortcut.OpenFile:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleOpen();
                    return;
                }
                break;

            // BP_Expand runs only when the key is Tab. Another key bound to BP_Expand does nothing
            // in a text box.
            case KeyboardShortcut.BP_Expand:
                if (keycode == KeyCode.Tab)
                {
                    HandleKey(keycode);
                }
                break;
        }
    }


    /// <summary>
    /// OnKey uses this to decide whether to raise the shortcut event before the raw key event.
    /// </summary>
    public bool TryGetShortcutItem(KeyCode keyCode, out KeyboardShortcut shortcut)
    {
        shortcut = GetShortcutItem(keyCode);
        // _None is the "no binding" value, so a shortcut enum must never use it for a real action.
        return shortcut != KeyboardShortcut._None;
    }

    /// <summary>
    /// Modifier state is read at call time, so the lookup must run while the key press is still
    /// current.
    /// </summary>
    public KeyboardShortcut GetShortcutItem(KeyCode keycode)
    {
        // On other platforms cmd is always false, so the key string never gets a Cmd part there.
        bool cmd = IsCommand;
        bool shift = IsShift;
        bool alt = IsAlt;
        bool ctrl = IsCtrl;

        // Builds the key string in the same form as the stored keys, for example lower-case
        // "ctrl+a", so the map lookup can match.
        string shortcutString = _keyboardShortcutsMapService.GetShortcutString(keycode, cmd, shift, alt, ctrl);

        // An unbound string gives _None instead of throwing, so callers only need to compare with
        // _None.
        return m_keyStringToShortcutItemDic.GetValueOrDefault(shortcutString, KeyboardShortcut._None);
    }

    public void HandleKey(KeyCode keycode)
    {
        // The lookup runs again with the modifiers held now, so a text-box caller gets the same
        // mapping OnKey found.
        KeyboardShortcut itemType = GetShortcutItem(keycode);

        // Unbound keys end here, without touching any selection or tool state.
        if (itemType == KeyboardShortcut._None) return;

        // macから受け取ったKeyEventと、内部のCustomEvent(Unity)とで重複が起きるのを避けるための処理
        if (Application.platform == RuntimePlatform.OSXPlayer && itemType.IsHandledBySystemMenubar()) return;


        // Nothing follows the switch, so a case that ends in return and a case that breaks both
        // end HandleKey.
        switch (itemType)
        {
            case KeyboardShortcut.DeleteAllKey:
                // Space ends a brick drag in place. It does nothing when no drag is active.
                this.HandleForceReleaseBrick();
                break;

            case KeyboardShortcut.CancelKey:
                // HandleEscape runs through the innermost operation first, so one press ends one
                // thing.
                HandleEscape();
                break;

            case KeyboardShortcut.AllSelectedKey:
                // Selection scope follows what is being edited, not always the whole model.
                HandleSelectAllParts();
                break;

            case KeyboardShortcut.ForwardKey:
                // The move shortcuts are turned back into arrow codes because HandleMove gets its
                // camera-relative axis from an arrow.
                HandleMove(KeyCode.UpArrow);
                break;

            case KeyboardShortcut.RightKey:
                HandleMove(KeyCode.RightArrow);
                break;

            case KeyboardShortcut.LeftKey:
                HandleMove(KeyCode.LeftArrow);
                break;

            case KeyboardShortcut.BackwardKey:
                HandleMove(KeyCode.DownArrow);
                break;

            case KeyboardShortcut.Forward90Key:
                // 90 for the plain shortcuts and 45 for the Shift variants in the defaults. The
                // arrow code picks the rotation axis.
                HandleRotateSelectingBricks(90, KeyCode.UpArrow);
                break;

            case KeyboardShortcut.Right90Key:
                HandleRotateSelectingBricks(90, KeyCode.RightArrow);
                break;

            case KeyboardShortcut.Left90Key:
                HandleRotateSelectingBricks(90, KeyCode.LeftArrow);
                break;

            case KeyboardShortcut.Backward90Key:
                HandleRotateSelectingBricks(90, KeyCode.DownArrow);
                break;

            case KeyboardShortcut.Forward45Key:
                HandleRotateSelectingBricks(45, KeyCode.UpArrow);
                break;

            case KeyboardShortcut.Right45Key:
                HandleRotateSelectingBricks(45, KeyCode.RightArrow);
                break;

            case KeyboardShortcut.Left45Key:
                HandleRotateSelectingBricks(45, KeyCode.LeftArrow);
                break;

            case KeyboardShortcut.Backward45Key:
                HandleRotateSelectingBricks(45, KeyCode.DownArrow);
                break;

            case KeyboardShortcut.RotateTransform:
                // The rotation palette opens only when something is selected and, with a flexible
                // brick active, only for an end sub-part.
                HandleShowActionPalette_Rotation();
                break;

            case KeyboardShortcut.FreeRotateTransform:
                // Does nothing with an empty selection, because SelectingList[0] is read only
                // after the count check.
                if (_selectionManager.SelectingCount > 0)
                {
                    // Only the first selected part is opened for free rotation.
                    BelleMexWrapper.Instance.EditAssemblyBrick(_selectionManager.SelectingList[0], true);
                }
                break;

            case KeyboardShortcut.AlignTopKey:
            case KeyboardShortcut.AlignBottomKey:
            case KeyboardShortcut.AlignLeftKey:
            case KeyboardShortcut.AlignRightKey:
            case KeyboardShortcut.AlignForwardKey:
            case KeyboardShortcut.AlignBackwardKey:
                // One method covers all six, because the shortcut itself tells which side to
                // align.
                HandleAlignSelectingBricks(itemType);  //アラインの操作は2系統共有している
                break;

            case KeyboardShortcut.Split:
                HandleSplit();
                break;

            case KeyboardShortcut.Merge:
                HandleMerge();
                break;

            case KeyboardShortcut.LockFlexiblePart:
                // Locks or unlocks the control points of the flexible part, as the flexible brick
                // manager decides.
                _flexibleBrickManager.LockOrUnlockFlexiblePartControlPoints();
                break;

            case KeyboardShortcut.UnlockAllFlexiblePart:
                _flexibleBrickManager.UnlockAllFlexiblePartControlPoints();
                break;

            case KeyboardShortcut.TranslateTransform:
                // No selection check here. The action palette service opens the move tool as it
                // is.
                HandleShowActionPalette_Translation();
                break;

            case KeyboardShortcut.NewModel:
                // Like every MenuHandler case, this returns after the call and breaks when
                // MenuHandler.Current is null.
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleNew();
                    return;
                }
                break;

            case KeyboardShortcut.OpenFile:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleOpen();
                    return;
                }
                break;

            case KeyboardShortcut.CloseModel:
                // Closes the current tab only when at least one file is open and the tab bar
                // exists.
                if (_tabbarManager.tabbedLDrawFileList.Count > 0 && Tabbar.Current != null)
            {
                    // Closes the tab of the file currently open, looked up through the tab bar's
                    // map of open tabs.
                    Tabbar.Current.OpenedTabMap[_tabbarManager.currentOpeningLDrawFile].close();
                    return;
                }
                break;

            case KeyboardShortcut.SaveModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSaveModel();
                    return;
                }
                break;

            case KeyboardShortcut.SaveAsModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSaveAsModel();
                    return;
                }
                break;

            case KeyboardShortcut.Exit:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExit();
                    return;
                }
                break;

            case KeyboardShortcut.Import:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleImportModel();
                    return;
                }
                break;

            case KeyboardShortcut.ImportSetList:
                if (MenuHandler.Current != null)
                {
                    // Imports a set list through MenuHandler.
                    MenuHandler.Current.HandleImportLEGOSet();
                    return;
                }
                break;

            case KeyboardShortcut.Import3DModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleImport3DModel();
                    return;
                }
                break;

            case KeyboardShortcut.ImportMosaic:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleImportMosaic();
                    return;
                }
                break;

            case KeyboardShortcut.ExportAsMosaic:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsMosick();
                    return;
                }
                break;

            case KeyboardShortcut.ExportAsLDraw:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsLDraw();
                    return;
                }
                break;

            case KeyboardShortcut.ExportAsLxf:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsLxf();
                    return;
                }
                break;

            case KeyboardShortcut.ExportAsCollada:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsCollada();
                    return;
                }
                break;

            case KeyboardShortcut.SketchFab:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportToSketchFab();
                    return;
                }
                break;

            case KeyboardShortcut.ExportAsPovRay:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsPovRay();
                    return;
                }
                break;

            case KeyboardShortcut.ExportAsCommaSeparatedList:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsCSV();
                    return;
                }
                break;

            case KeyboardShortcut.ExportAsWantedList:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsWantedListXML();
                    return;
                }
                break;

            case KeyboardShortcut.BP_Search:
                // Puts focus in the building palette search box. Later keys then count as text-box
                // keys.
                SearchBox.Current.setFocus(true);
                return;

            case KeyboardShortcut.Undo:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleUndo();
                    return;
                }
                break;

            case KeyboardShortcut.Redo:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleRedo();
                    return;
                }
                break;

            case KeyboardShortcut.Cut:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleCut();
                    return;
                }
                break;

            case KeyboardShortcut.Copy:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleCopy();
                    return;
                }
                break;

            case KeyboardShortcut.Delete:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleDelete();
                    return;
                }
                break;

            case KeyboardShortcut.ZoomWindow:
                // This re-enters OnKey with Delete, so the press goes through the full pipeline
                // and any Delete binding.
                OnKey(null, KeyCode.Delete);
                // It breaks rather than returns after the nested OnKey call. The nested call
                // resets IsKeyHandled itself.
                break;

            case KeyboardShortcut.Paste:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandlePaste();
                    return;
                }
                break;

            case KeyboardShortcut.MirroredPaste:
                // Goes straight to the copy-and-paste service, so it does not depend on
                // MenuHandler.Current.
                IBuildModeCopyNPasteService.Instance.MirroredPaste();
                break;

            case KeyboardShortcut.AddStep:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleAddStep();
                    return;
                }
                break;

            case KeyboardShortcut.CreateSubModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleCreateIntoSubmodel();
                    return;
                }
                break;

            case KeyboardShortcut.EditSubModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleEditSubmodelOrAssemblyOrFlexiblePart();
                    return;
                }
                break;

            case KeyboardShortcut.ReleaseSubModel:
                if (MenuHandler.Current != null)
                {
                    // The second argument is false here and true for ReleaseSubModelAsAll. The two
                    // shortcuts differ only in that flag.
                    MenuHandler.Current.HandleReleaseSubmodel(null, false);
                    return;
                }
                break;

            case KeyboardShortcut.ReleaseSubModelAsAll:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleReleaseSubmodel(null, true);
                    return;
                }
                break;

            case KeyboardShortcut.DisplayStudioModel:
                if (MenuHandler.Current != null)
            {
                    MenuHandler.Current.HandleViewSubmodel();
                    return;
                }
                break;

            case KeyboardShortcut.GotoMainModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleReturnToMainModel();
                    return;
                }
                break;

            case KeyboardShortcut.GotoUpperModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleReturnToUpperModel();
                    return;
                }
                break;

            case KeyboardShortcut.HideOrShowPart:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleHideOrShow();
                    return;
                }
                break;

            case KeyboardShortcut.ShowAll:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleShowAll();
                    return;
                }
                break;

            case KeyboardShortcut.ShowOnlySelectingBricks:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleShowOnlySelectedBricks();
                    return;
                }
                break;

            case KeyboardShortcut.ShowModelInfo:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleModelInfo();
                    return;
                }
                break;

            case KeyboardShortcut.ZoomIn:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleZoomIn();
                    return;
                }
                break;

            case KeyboardShortcut.ZoomOut:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleZoomOut();
                    return;
                }
                break;

            case KeyboardShortcut.ZoomToFit:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleZoomToFit();
                    return;
                }
                break;

            case KeyboardShortcut.SetAsOrigin:
                // Sets the origin at the last hit point of the viewport under the cursor, and does
                // nothing if the cursor is outside all viewports.
                if (MenuHandler.Current != null && _viewportsManager.IsHoverViewport)
                {
                    MenuHandler.Current.HandleSetAsOrigin(_viewportsManager.HoverViewport.ViewportCameraRig.OrbitControl, _viewportsManager.HoverViewport.ViewportBrickControl.LastHitPos);
                    return;
                }

                break;

            case KeyboardShortcut.SetAsOriginAndZoomToFit:
                // This tests HoverViewport for null rather than IsHoverViewport. The origin still
                // goes to the hovered viewport's orbit control.
                if (MenuHandler.Current != null && _viewportsManager.HoverViewport != null)
                {
                    if (_selectionManager.SelectingCount > 0)
                    {
                        // Selected bricks use the centre in submodel space, mapped to world space
                        // by the parent matrix. Selectables give their centre as it is.
                        MenuHandler.Current.HandleSetAsOrigin(_viewportsManager.HoverViewport.ViewportCameraRig.OrbitControl, SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(_selectionManager.CenterOfSelectingList));
                        MenuHandler.Current.HandleZoomToFit(null, true);
                    }
                    else if (_selectionManager.SelectingListSelectables.Count > 0)
                    {
                        MenuHandler.Current.HandleSetAsOrigin(_viewportsManager.HoverViewport.ViewportCameraRig.OrbitControl, _selectionManager.CenterOfSelectingListSelectables);
                        MenuHandler.Current.HandleZoomToFit(null, true);
                    }

                    // It returns even when nothing is selected, so with an empty selection the key
                    // does nothing.
                    return;
                }

                break;

            case KeyboardShortcut.FullScreen:
                if (MenuHandler.Current != null)
                {
                    // The toggle is decided from Screen.fullScreen at the moment of the press.
                    if (!Screen.fullScreen)
                        MenuHandler.Current.HandleEnterFullScreen();
                    else
                        MenuHandler.Current.HandleExitFullScreen();

                    return;
                }
                break;

            case KeyboardShortcut.RecentWidget:
                if (MenuHandler.Current != null)
            {
                    // Passes the recent-widget hidden value as it is now, and MenuHandler acts on
                    // that value.
                    MenuHandler.Current.HandleSetRecentWidget(_recentWidgetPreferences.IsHidden.Value);
                    return;
                }
                break;

            case KeyboardShortcut.HideOrShowSidePanels:
                if (MenuHandler.Current != null)
                {
                    // Passes whether the right panel is currently minimized.
                    MenuHandler.Current.HandleShowHideSidePanelPanels(_preferences.LayoutInfo.IsRightPanelMinimized);
                    return;
                }
                break;

            case KeyboardShortcut.HideOrShowAllPanels:
                if (MenuHandler.Current != null)
                {
                    // Hides every panel unless both are already minimized, in which case it shows
                    // them all.
                    if (!(_preferences.LayoutInfo.IsBuildingPalettePanelMinimized && _preferences.LayoutInfo.IsRightPanelMinimized))
                    {
                        MenuHandler.Current.HandleHideAllPanels();
                    }
                    else
                    {
                        MenuHandler.Current.HandleShowAllPanels();
                    }
                    return;
                }
                break;

            case KeyboardShortcut.GroundSurface:
                if (MenuHandler.Current != null)
                {
                    // The ground toggle reads the base plate's hidden value at the moment of the
                    // press.
                    if (!_basePlatePreferences.IsHidden.Value)
                        MenuHandler.Current.HandleHideGround();
                    else
                        MenuHandler.Current.HandleShowGround();
                    return;
                }
                break;

            case KeyboardShortcut.Perspective:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandlePerspective();
                    return;
                }
                break;

            case KeyboardShortcut.CameraFront:
                if (MenuHandler.Current != null)
                {
                    // The seven camera cases differ only in this orientation name.
                    MenuHandler.Current.HandleSetCameraOrientation("Front");
                    return;
                }
                break;

            case KeyboardShortcut.CameraBack:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Back");
                    return;
                }
                break;

            case KeyboardShortcut.CameraLeft:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Left");
                    return;
                }
                break;

            case KeyboardShortcut.CameraRight:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Right");
                    return;
                }
                break;

            case KeyboardShortcut.CameraTop:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Top");
                    return;
                }
                break;

            case KeyboardShortcut.CameraBottom:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Bottom");
                    return;
                }
                break;

            case KeyboardShortcut.CameraOrthogonal:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Orthogonal");
                    return;
                }
                break;

            case KeyboardShortcut.LoginLogout:
                if (MenuHandler.Current != null)
                {
                    // A logged-in state leads to logging out. Otherwise the same key logs in.
                    if (_bffAccessTokenService.IsLoggedIn)
                    {
                        MenuHandler.Current.HandleLogOut();
                        return;
                    }

                    MenuHandler.Current.HandleLogIn();
                    return;
                }
                break;

            case KeyboardShortcut.UploadToMybaseplate:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleUploadToMyBaseplate();
                    return;
                }
                break;

            case KeyboardShortcut.GoToMybaseplate:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleGotoMyBaseplate();
                    return;
                }
                break;

            case KeyboardShortcut.Build_Together:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleBuildTogether();
                    return;
                }
                break;

            case KeyboardShortcut.AddToWantedList:
                if (MenuHandler.Current != null)
                {
                    // Forget starts the async call without waiting for it, so HandleKey returns
                    // while it is still running.
                    MenuHandler.Current.HandleAddToWantedList().Forget();
                    return;
                }
                break;

            case KeyboardShortcut.SelectionTool:
                // Only the selection mode changes here. The tool mode is left as it was, unlike
                // RotationSelection and the cycle shortcut.
                _preferences.BelleMexConfig.SelectionMode = SelectionModeType.Default;
                break;

            case KeyboardShortcut.ColorSelection:
                // Like SelectionTool, this changes only the selection mode and leaves the tool as
                // it was.
                _preferences.BelleMexConfig.SelectionMode = SelectionModeType.Color;
                break;

            case KeyboardShortcut.LooseSelection:
                _preferences.BelleMexConfig.SelectionMode = SelectionModeType.Type;
                break;

            case KeyboardShortcut.ColorAndLooseSelection:
                _preferences.BelleMexConfig.SelectionMode = SelectionModeType.ColorNType;
                break;

            case KeyboardShortcut.ConnectionSelection:
                _preferences.BelleMexConfig.SelectionMode = SelectionModeType.Connected;
                break;

            case KeyboardShortcut.SelectionTool_Cycle:
                // Cycles through the selection modes and forces the Select tool.
                HandleSeletionTool_Cycle();
                break;

            case KeyboardShortcut.RotationSelection:
                _preferences.BelleMexConfig.SelectionMode = SelectionModeType.Rotate;
                _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
                break;

            case KeyboardShortcut.Invert:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.InvertSelection();
                    return;
                }
                break;

            case KeyboardShortcut.Move:
                // Tool changes are ignored while a brick is being dragged, so the drag is not left
                // without its tool.
                if (_selectionManager.IsOnDraggingBrick) break;
                // Each tool case writes ToolMode only, and only when no brick is being dragged.
                _preferences.BelleMexConfig.ToolMode = ToolModeT.Move;
                break;

            case KeyboardShortcut.Hinge:
                if (_selectionManager.IsOnDraggingBrick) break;
                _preferences.BelleMexConfig.ToolMode = ToolModeT.Hinge;
                break;

            case KeyboardShortcut.Clone:
                if (_selectionManager.IsOnDraggingBrick) break;
                _preferences.BelleMexConfig.ToolMode = ToolModeT.Clone;
                break;

            case KeyboardShortcut.Hide:
                if (_selectionManager.IsOnDraggingBrick) break;
                _preferences.BelleMexConfig.ToolMode = ToolModeT.Hide;
                break;

            case KeyboardShortcut.ConnectTool:
                if (_selectionManager.IsOnDraggingBrick) break;
                _preferences.BelleMexConfig.ToolMode = ToolModeT.ConnectTool;
                break;

            case KeyboardShortcut.PaintBucket:
                if (_selectionManager.IsOnDraggingBrick) break;
                _preferences.BelleMexConfig.ToolMode = ToolModeT.PaintBucket;
                break;

            case KeyboardShortcut.EyeDropper:
                if (_selectionManager.IsOnDraggingBrick) break;
                _preferences.BelleMexConfig.ToolMode = ToolModeT.EyeDropper;
                break;

            case KeyboardShortcut.CollisionCheck:
                // Each press flips the stored flag.
                _preferences.BelleMexConfig.UseCollisionCheck = !_preferences.BelleMexConfig.UseCollisionCheck;
                break;

            case KeyboardShortcut.UseSnapIn:
                _preferences.BelleMexConfig.UseSnapIn = !_preferences.BelleMexConfig.UseSnapIn;                                  //snapin
                break;

            case KeyboardShortcut.GridOff:
                // The grid shortcuts set a fixed grid type instead of cycling. HandleMove then
                // reads its step length from that grid type.
                _preferences.BelleMexConfig.GridType = GridType.None;
                break;

            case KeyboardShortcut.GridOne:
                _preferences.BelleMexConfig.GridType = GridType.One;
                break;

            case KeyboardShortcut.GridThree:
                _preferences.BelleMexConfig.GridType = GridType.Three;
                break;

            case KeyboardShortcut.GridFree:
                _preferences.BelleMexConfig.GridType = GridType.Free;
                break;

            case KeyboardShortcut.Snap:
                // Snaps the selected bricks through the wrapper singleton.
                BelleMexWrapper.Instance.snapInSelectedBricks(true);
                break;

            case KeyboardShortcut.BP_GoBack:
                // Switches the building palette mode and returns.
                BuildingPalettePanel.Current.SwitchBuildingPaletteMode();
                return;

            case KeyboardShortcut.Ruler:
                if (_selectionManager.IsOnDraggingBrick) break;
                // The Ruler tool has the same drag guard as the tool cases above.
                _preferences.BelleMexConfig.ToolMode = ToolModeT.Ruler;
                break;

            case KeyboardShortcut.RenderImage_Eyesight:
                if (MenuHandler.Current != null) {
                    MenuHandler.Current.HandleRenderImage_Eyesight();
                    return;
                }

                break;

            case KeyboardShortcut.RenderImage_Standard:
                // Queues a render request, with no MenuHandler check.
                RenderImageWindow.AddToQueue();
                break;

            case KeyboardShortcut.InstMaker:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleInstMaker();
                    return;
                }

                break;

            case KeyboardShortcut.ShowPreferences:                  //設定を表示
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandlePreferences();
                    return;
                }
                break;

            case KeyboardShortcut.PreviousStep3D:
                if (StepList.current != null)
                {
                    // Moves one step back. Without a step list the case returns, which ends
                    // HandleKey just as break would.
                    StepList.current.MoveCurrentStep(-1);
                    break;
                }
                return;

            case KeyboardShortcut.NextStep3D:
                if (StepList.current != null)
                {
                    // Moves one step forward, with the same null rule as the previous step.
                    StepList.current.MoveCurrentStep(+1);
                    break;
                }
                return;

            case KeyboardShortcut.Render3DOnlyCurrentStep:
                // Flips whether only the current step is shown in 3D.
                _preferences.BelleMexConfig.IsShowByStep = !_preferences.BelleMexConfig.IsShowByStep;
                break;

            case KeyboardShortcut.Search_Warning:
                // Skips the search if the same keyword is already active, so repeating the key
                // does not search again.
                if (StepList_SearchBox.SearchKeyword == "=warning()") {
                    return;
                }

                if (StepList_SearchBox.Current != null)
                {
                    // Runs the warning search in the step list search box.
                    StepList_SearchBox.Current.Search("=warning()");
                    break;
                }
                return;

            case KeyboardShortcut.Search_PartNotFromBuildingPalette:
                if (StepList_SearchBox.SearchKeyword == "=!CurrentBuildingPalette()") {
                    return;
                }

                if (StepList_SearchBox.Current != null)
                {
                    // Runs the search for parts not taken from the current building palette.
                    StepList_SearchBox.Current.Search("=!CurrentBuildingPalette()");
                    break;
                }
                return;

            case KeyboardShortcut.BP_Expand:
                if (BuildingPalettePanel.Current != null)
                {
                    // Expands or collapses the building palette panel.
                    BuildingPalettePanel.Current.ExpandOrCollapse();
                    return;
                }
                break;

            case KeyboardShortcut.BP_ExpandAll:
                // true expands every bucket and false, in the next case, collapses them.
                MenuHandler.Current.HandleExpandOrCollapseAllBuckets(true);
                break;

            case KeyboardShortcut.BP_CollapseAll:
                MenuHandler.Current.HandleExpandOrCollapseAllBuckets(false);
                break;

            case KeyboardShortcut.ToggleParts:
                // BrickTexture.ShowPartId is static, so this flips one value shared by all brick
                // textures.
                BrickTexture.ShowPartId = !BrickTexture.ShowPartId;
                break;

            case KeyboardShortcut.ToggleStabilityTestLdr03:
                // Passes 0 to the stability test, with no other setting from this class.
                MenuHandler.Current.HandleStabilityTest(0);
                break;

            case KeyboardShortcut.RefreshPartElementOpenDataCache:
                // Reload comes first and redraw second, so the gallery draws the refreshed data.
                PartInfoService.Instance.loadRenderRotationInfo(null, true);
                GalleryPanel.current.ReDraw();
                break;

            case KeyboardShortcut.GotoFlexibleBrick:                  //FlexibleBrickに行き来
                // One press enters a flexible brick when exactly one flexible brick is selected,
                // and the next press leaves it.
                if (_selectionManager.SelectingCount == 1 && _selectionManager.SelectingList[0].Model.IsFlexibleBrick && _flexibleBrickManager.ActiveFlexibleBrick == null)
                {
                    // Only the first item is read, because the condition above demands exactly one
                    // selected brick.
                    var selectingPart = _selectionManager.SelectingList[0];
                    // A part that is still being placed by drag and drop or dragging is not
                    // entered.
                    if (DragDropBrick.draggingDragDropBrick != null || _selectionManager.DraggingBrick == selectingPart)
                    {
                        //Drag&Dropによる配置中であれば行わない
                        return;
                    }

                    // Open action palettes are closed before the flexible brick is entered.
                    _actionPaletteService.DestroyAllActionPalettes();

                    BelleMexWrapper.Instance.ActivateFlexibleBrick(selectingPart);
                }
                else if (_flexibleBrickManager.ActiveFlexibleBrick != null)
                {
                    // Closing the palettes first matches the entering branch above, so no palette
                    // stays open across the change.
                    _actionPaletteService.DestroyAllActionPalettes();
                    _flexibleBrickManager.DeactivateFlexibleBrick();
                    return;
                }
                // When neither branch applies, for example with several bricks selected and no
                // flexible brick active, the key does nothing.
                break;

            case KeyboardShortcut.CP_SelectCurrentColor:
                // Needs the right panel expanded. While it is minimized the key is ignored.
                if (CP_CurrentColor.Current != null && !_preferences.LayoutInfo.IsRightPanelMinimized)
                {
                    CP_CurrentColor.Current.OnClickCurrentColor();
                    return;
                }
                break;

            case KeyboardShortcut.CP_SelectBuildingPaletteColor:
                // Fires only while the building palette's colour finder is closed, its tile exists
                // and its panel is expanded.
                if (ColorFinderForBuildingPalette.Current == null &&
                    ColorTileForBuildingPalette.Current != null &&
                    !_preferences.LayoutInfo.IsBuildingPalettePanelMinimized)
                {
                    ColorTileForBuildingPalette.Current.OnClick();
                    return;
                }
                break;

            case KeyboardShortcut.CP_SelectFavoriteColor1:
            case KeyboardShortcut.CP_SelectFavoriteColor2:
            case KeyboardShortcut.CP_SelectFavoriteColor3:
            case KeyboardShortcut.CP_SelectFavoriteColor4:
            case KeyboardShortcut.CP_SelectFavoriteColor5:
            case KeyboardShortcut.CP_SelectFavoriteColor6:
            case KeyboardShortcut.CP_SelectFavoriteColor7:
            case KeyboardShortcut.CP_SelectFavoriteColor8:
            case KeyboardShortcut.CP_SelectFavoriteColor9:
                {
                    // This relies on the nine enum values being consecutive. Example:
                    // CP_SelectFavoriteColor3 minus CP_SelectFavoriteColor1 gives index 2.
                    var colorIndex = (int)itemType - (int)KeyboardShortcut.CP_SelectFavoriteColor1;
                    // Slots past the end of the favourites list do nothing.
                    if (_preferences.ColorPalette.MyFavoriteColors.Count > colorIndex)
                    {
                        // colorIndex is checked against Count just above, so this read is within
                        // range.
                        var favColor = _preferences.ColorPalette.MyFavoriteColors[colorIndex];

                        // With the building palette's colour finder open, the colour goes to that
                        // tile. Otherwise it becomes the selected colour.
                        if (ColorFinderForBuildingPalette.Current != null &&
                            ColorTileForBuildingPalette.Current != null &&
                            !_preferences.LayoutInfo.IsBuildingPalettePanelMinimized)
                        {
                            // All three conditions must hold. If any one fails, the colour goes to
                            // the selected-colour service instead.
                            ColorTileForBuildingPalette.Current.HandleColorSelected(favColor);
                        }
                        else
                        {
                            _selectedColorService.SelectColor(favColor);
                        }
                    }
                }
                break;

            case KeyboardShortcut.CP_SelectColorUsedColor1:
            case KeyboardShortcut.CP_SelectColorUsedColor2:
            case KeyboardShortcut.CP_SelectColorUsedColor3:
            case KeyboardShortcut.CP_SelectColorUsedColor4:
            case KeyboardShortcut.CP_SelectColorUsedColor5:
            case KeyboardShortcut.CP_SelectColorUsedColor6:
            case KeyboardShortcut.CP_SelectColorUsedColor7:
            case KeyboardShortcut.CP_SelectColorUsedColor8:
            case KeyboardShortcut.CP_SelectColorUsedColor9:
                {
                    // Example: CP_SelectColorUsedColor1 gives 0, the first of the loaded model's
                    // current colours.
                    var colorIndex = (int)itemType - (int)KeyboardShortcut.CP_SelectColorUsedColor1;
                    // Indexes past the loaded model's colour list are ignored.
                    if (_loadedModelColorService.CurrentColors.Count <= colorIndex)
                    {
                        // Break leaves the switch, which also ends HandleKey, so an out-of-range
                        // slot does nothing.
                        break;
                    }

                    var usedColor = _loadedModelColorService.CurrentColors[colorIndex];

                    if (ColorFinderForBuildingPalette.Current != null &&
                        ColorTileForBuildingPalette.Current != null &&
                        !_preferences.LayoutInfo.IsBuildingPalettePanelMinimized)
                    {
                        // The same routing as the favourites: the palette tile while the finder is
                        // open, otherwise the selected colour.
                        ColorTileForBuildingPalette.Current.HandleColorSelected(usedColor);
                    }
                    else
                    {
                        _selectedColorService.SelectColor(usedColor);
                    }
                }
                break;

            case KeyboardShortcut.CP_ReplaceFavoriteColor1:
            case KeyboardShortcut.CP_ReplaceFavoriteColor2:
            case KeyboardShortcut.CP_ReplaceFavoriteColor3:
            case KeyboardShortcut.CP_ReplaceFavoriteColor4:
            case KeyboardShortcut.CP_ReplaceFavoriteColor5:
            case KeyboardShortcut.CP_ReplaceFavoriteColor6:
            case KeyboardShortcut.CP_ReplaceFavoriteColor7:
            case KeyboardShortcut.CP_ReplaceFavoriteColor8:
            case KeyboardShortcut.CP_ReplaceFavoriteColor9:
                {
                    // The same slot arithmetic as the select variants, based on
                    // CP_ReplaceFavoriteColor1.
                    var colorIndex = (int)itemType - (int)KeyboardShortcut.CP_ReplaceFavoriteColor1;
                    if (_preferences.ColorPalette.MyFavoriteColors.Count > colorIndex)
                    {
                        var favColor = _preferences.ColorPalette.MyFavoriteColors[colorIndex];

                        // The replace variants act only on the building palette tile. If there is
                        // no tile, nothing happens.
                        if (ColorTileForBuildingPalette.Current != null &&
                            !_preferences.LayoutInfo.IsBuildingPalettePanelMinimized)
                        {
                            // The finder does not need to be open here, unlike the select
                            // variants.
                            ColorTileForBuildingPalette.Current.HandleColorSelected(favColor);
                        }
                    }
                }
                break;

            case KeyboardShortcut.CP_ReplaceColorUsedColor1:
            case KeyboardShortcut.CP_ReplaceColorUsedColor2:
            case KeyboardShortcut.CP_ReplaceColorUsedColor3:
            case KeyboardShortcut.CP_ReplaceColorUsedColor4:
            case KeyboardShortcut.CP_ReplaceColorUsedColor5:
            case KeyboardShortcut.CP_ReplaceColorUsedColor6:
            case KeyboardShortcut.CP_ReplaceColorUsedColor7:
            case KeyboardShortcut.CP_ReplaceColorUsedColor8:
            case KeyboardShortcut.CP_ReplaceColorUsedColor9:
                {
                    // Example: CP_ReplaceColorUsedColor4 gives index 3 into the model's colour
                    // list.
                    var colorIndex = (int)itemType - (int)KeyboardShortcut.CP_ReplaceColorUsedColor1;
                    if (_loadedModelColorService.CurrentColors.Count <= colorIndex)
                    {
                        break;
                    }

                    var usedColor = _loadedModelColorService.CurrentColors[colorIndex];

                    if (ColorTileForBuildingPalette.Current != null &&
                        !_preferences.LayoutInfo.IsBuildingPalettePanelMinimized)
                    {
                        // As with the favourite replace, nothing happens without an expanded
                        // palette tile.
                        ColorTileForBuildingPalette.Current.HandleColorSelected(usedColor);
                    }
                }
                break;
        }
    }


    //ツール切り替えを0-1-2-3-4-0-の順に切り替える
    private void HandleSeletionTool_Cycle()
    {
        // Steps through modes 0 to 4 and wraps around. Example: 4 + 1 = 5, and 5 % 5 gives 0. Any
        // mode value above 4 also wraps into that range.
        var nextMode = (int)_preferences.BelleMexConfig.SelectionMode + 1;

        // Example: mode 2 gives 3, and 3 % 5 stays 3.
        nextMode = nextMode % 5;

        _preferences.BelleMexConfig.SelectionMode = (SelectionModeType)nextMode;

        // It also sets the Select tool, as RotationSelection does.
        _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
    }

    //全てのパーツを選択する
    void HandleSelectAllParts()
    {
        // Inside an assembly or a submodel being edited, only its sub-bricks are selected, not
        // every brick in the model.
        if (AssemblyManager.Instance.EditingPart != null) {
            // Assembly editing is tested first, so it wins when both managers report an editing
            // part.
            _selectionManager.addToSelection(AssemblyManager.Instance.EditingPart.AllSubBricks, false);
            return;
        }

        if (SubModelEditingManager.Instance.EditingPart != null)
        {
            // Only the sub-bricks of the submodel being edited are selected.
            _selectionManager.addToSelection(SubModelEditingManager.Instance.EditingPart.AllSubBricks, false);
            return;
        }

        // A drag-and-drop placement is cancelled even when a later step returns early.
        _selectionManager.addToSelection(BelleMex.Instance.getAllBricks());
    }

    //ESCKeyの扱いは統括している
    public void HandleEscape()
    {
        // A drag-and-drop placement is cancelled first, and the steps below still run after it.
        if (DragDropBrick.draggingDragDropBrick != null)
        {
            DragDropBrick.draggingDragDropBrick.handleCancel();
        }
        // An open building palette takes Escape first, and the rest of the Escape handling does
        // not run.
        if (BuildingPalettePanel.Current.IsExpanding) {
            // An expanded building palette collapses, and nothing else is undone by this press.
            BuildingPalettePanel.Current.collapse();
            return;
        }

        // When called from HandleKey through OnKey this is false, because OnKey returns earlier
        // when a subscriber sets it. Other callers can still see it set.
        if (!IsKeyHandled)
        {
            // Each case ends only the innermost operation in progress: a flexible-brick
            // control-point drag first, then a brick drag, then the ruler or the selection.
            if (_flexibleBrickManager.DraggingMass != null)
            {
                // Clears the control-point drag together with the brick-drag state. The return
                // skips the Select-mode line at the end.
                _flexibleBrickManager.DraggingMass = null;
                _selectionManager.IsOnDraggingBrick = false;
                _selectionManager.DraggingBrick = null;
                return;
            }
            else if (_selectionManager.IsOnDraggingBrick &&
                _flexibleBrickManager.ActiveFlexibleBrick == null)
            {
                // Undo drops the dragged brick, then the drag flag is cleared.
                _undoRedoService.Undo();
                // Undo runs before the tool and drag flag are reset. The Select assignment after
                // the branches then runs a second time.
                _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
                _selectionManager.IsOnDraggingBrick = false;
            }
            else
            {
                if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Ruler)
                {
                    // The Ruler takes precedence over clearing, so with the Ruler tool the
                    // selection is kept.
                    RulerTool.Destroy();
                }
                else if (_selectionManager.SelectingCount != 0)
                {
                    // The step list's selection is cleared along with the brick selection, when a
                    // step list exists.
                    _selectionManager.clearSelection();

                    if (StepList.current != null)
                    {
                        StepList.current.clearSelctingStepList();
                    }
                }
            }
            // Every path that gets here leaves the tool in Select mode.
            _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
        }
    }

    /// <summary>
    /// Space places the brick being dragged at its current spot. It does nothing when no drag is
    /// active.
    /// </summary>
    public void HandleForceReleaseBrick(KeyCode keyCode = KeyCode.None)
    {
        // Without an active drag, Space does nothing.
        if (!_selectionManager.IsOnDraggingBrick) {
            return;
        }

        if (DragDropBrick.draggingDragDropBrick != null)
        {
            // Drag-and-drop bricks are placed first, then the drag is ended. Both branches end the
            // drag.
            DragDropBrick.draggingDragDropBrick.HandlePlaceBrick(null, true);
            // The drag-and-drop brick is placed before the viewport ends the drag.
            _viewportsManager.CurrentViewport.ViewportBrickControl.DragEndBrickAction(true);
            return;
        }

        // A plain drag only needs the drag to be ended.
        _viewportsManager.CurrentViewport.ViewportBrickControl.DragEndBrickAction(true);
    }


    private void HandleShowActionPalette_Rotation()
    {
        // Any open palette is closed first, even when no rotation tool opens afterwards.
        _actionPaletteService.DestroyAllActionPalettes();

        // Any one of the three kinds of selection is enough to continue.
        if (_selectionManager.SelectingCount == 0 &&
            _selectionManager.SelectingListSelectables.Count == 0 &&
            _selectionManager.SelectingSubBrick == null)
        {
            return;
        }

        // FlexibleBrickがアクティブな場合は、endSubpart以外は回転させない
        if (_flexibleBrickManager.ActiveFlexibleBrick != null && !_flexibleBrickManager.IsEndSubPartSelected(out var endSubPart))
        {
            // With a flexible brick active, only an end sub-part can open the rotation tool.
            return;
        }

        // Reached only with something selected, after any older palettes were closed above.
        _actionPaletteService.ActivateRotationTool();
    }

    private void HandleShowActionPalette_Translation()
    {
        // No selection check here. Opening the move tool is left to the action palette service.
        _actionPaletteService.ActivateMoveTool();
    }

    /// <summary>
    /// Rotates the selection by a fixed step around a camera-relative world axis, through the
    /// current pointing position.
    /// </summary>
    private void HandleRotateSelectingBricks(float degree, KeyCode keyCode)
    {
        // Open palettes are closed before rotating, whether or not anything is rotated afterwards.
        _actionPaletteService.DestroyAllActionPalettes();

        // Continues when a sub-brick is selected even if both lists are empty. That case is the
        // flexible end-node path below.
        if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingListSelectables.Count == 0)
        {
            if (_selectionManager.SelectingSubBrick == null)
            {
                return;
            }
        }

        // In the step editor, the step editor's viewport camera sets the axis instead of the main
        // viewport's camera.
        var cameraTransform = Ins_StepEditor.Current == null ?
            _viewportsManager.CurrentViewport.ViewportCameraRig.RaycastCamera.transform :
            Ins_StepEditor_Viewport.Current.ViewportCameraRig.RaycastCamera.transform;

        // Without a sub-brick this is the normal path. With one, only an end node of the active
        // flexible brick is rotated.
        if (_selectionManager.SelectingSubBrick == null)
        {
            if (_flexibleBrickManager.ActiveFlexibleBrick != null)
            {
                // With a flexible brick active and no sub-brick selected, nothing rotates.
                return;
            }

            // One undo action covers a run of key presses. It is reset to null when the selection
            // changes or after undo/redo, and the next press starts a new one.
            if (transformBricksAction == null && !_selectionManager.IsOnDraggingBrick && _selectionManager.SelectingCount > 0)
            {
                // Created and registered before any rotation in this press. The same object is
                // updated after each later press until HandleSelectionStateChanged clears it.
                transformBricksAction = new TransformBricksAction(_selectionManager.SelectingList);
                _actionTrackingService.AddAction(transformBricksAction);
            }

            // The old and new transform maps start out the same. UpdateNewTransformsToCurrent
            // fills in the new ones after rotating.
            if (_transformSelectablesAction == null && !_selectionManager.IsOnDraggingBrick && _selectionManager.SelectingListSelectables.Count > 0)
            {
                var oldTransformMapping = new Dictionary<ISelectable, Matrix4x4>();
                foreach (var selectable in _selectionManager.SelectingListSelectables) {
                    // Each matrix is built from position, rotation and scale, so the stored state
                    // holds the full transform.
                    oldTransformMapping[selectable] = Matrix4x4.TRS(selectable.Position, selectable.Rotation, selectable.Scale);
                }
                _transformSelectablesAction = new TransformSelectablesAction(oldTransformMapping, new Dictionary<ISelectable, Matrix4x4>(oldTransformMapping));
            }

            // The axis depends on the camera and the arrow key, not on the selection.
            Vector3 rotAxis = getRelativeAxisForRotation(keyCode, cameraTransform);         //回転軸の決定

            // The pivot is the pointing position, so rotation happens around where the cursor
            // points rather than around the selection's centre.
            Vector3 pivot = _selectionManager.PointingPosInWorld;

            // Read once here and used for both the bricks and the selectables below.
            var parentCombinedMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;

            if (_selectionManager.SelectingCount > 0)
            {
                // Bricks live in submodel space, so the world axis and the pointed (world) pivot go
                // through the inverse parent matrix. The degree value is not changed.
                BelleMexWrapper.Instance.rotateBricks(_selectionManager.SelectingList, parentCombinedMatrix.inverse.MultiplyVector(rotAxis), degree, parentCombinedMatrix.inverse.MultiplyPoint3x4(pivot), true);
            }

            if (_selectionManager.SelectingListSelectables.Count > 0)
            {
                // The pivot is mapped to world space for selectables. Each one moves around that
                // point and turns by the same quaternion.
                var oldPivot = parentCombinedMatrix.MultiplyPoint3x4(pivot);
                // Example: 90° about up turns an offset of (1,0,0) from the pivot into (0,0,-1).
                var quaternion = Quaternion.AngleAxis(degree, rotAxis);

                foreach (var selectable in _selectionManager.SelectingListSelectables) {
                    var deltaPosition = selectable.Position - oldPivot;
                    deltaPosition = quaternion * deltaPosition;
                    selectable.Position = oldPivot + deltaPosition;

                    // Applying the rotation on the left turns each selectable about world axes,
                    // not its own.
                    selectable.Rotation = quaternion * selectable.Rotation;
                }
            }

            // The drag start points are reset to the rotated position, so a drag in progress
            // continues from there without jumping.
            _selectionManager.updateDraggingTransform();

            if (_selectionManager.DraggingBrick != null)
            {
                // Brick positions are in submodel space, hence the parent matrix. The hit start is
                // set to the same point.
                _selectionManager.StartBrickPosInWorld = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(
                                                                SelectionManager.Instance.DraggingBrick.Position);
                _selectionManager.StartHitPosInWorld = _selectionManager.StartBrickPosInWorld;
            }
            else if (_selectionManager.DraggingSelectable != null)
            {
                // Selectable positions are used as they are, with no parent matrix.
                _selectionManager.StartBrickPosInWorld = _selectionManager.DraggingSelectable.Position;
                _selectionManager.StartHitPosInWorld = _selectionManager.StartBrickPosInWorld;
            }
            // ?. skips these updates when no action was created, for example during a drag.
            transformBricksAction?.UpdateToTransform(_selectionManager.SelectingList);
            _transformSelectablesAction?.UpdateNewTransformsToCurrent();
        }
        else if (_flexibleBrickManager.IsEndNode(_selectionManager.SelectingSubBrick))
        {
            // rotateBricks takes a list, so the single end node is wrapped in one.
            var subBricks = new List<LDrawPart>() { _selectionManager.SelectingSubBrick };
            // The end node rotates in the active flexible brick's local space. This matrix takes
            // world vectors into that space.
            Matrix4x4 transformationForLocal = (SubModelEditingManager.Instance.ParentCombinedTransformMatrix * _flexibleBrickManager.ActiveFlexibleBrick.TransformMatrix).inverse;

            // The pivot is the end node's control point, found by GetMass with a zero offset, in
            // the flexible brick's local space.
            Vector3 controlPointPos = _flexibleBrickManager.GetMass(_selectionManager.SelectingSubBrick, Vector3.zero).Pos;

            // The Begin and End calls bracket the rotation so it becomes one undo step.
            _flexibleBrickManager.FlexibleBrickUndoHandler.BeginTransforming();

            // The last argument is false here and true for normal bricks.
            BelleMexWrapper.Instance.rotateBricks(
                subBricks,
                transformationForLocal.MultiplyVector(getRelativeAxisForRotation(keyCode, cameraTransform)), degree, controlPointPos, false);

            // Must follow the rotation so that both calls bracket the same change.
            _flexibleBrickManager.FlexibleBrickUndoHandler.EndTransforming();

            _selectionManager.updateDraggingTransform();

            if (_selectionManager.DraggingBrick != null)
            {
                // The drag start is recomputed from the dragged control point, taken into world
                // space through both matrices.
                _selectionManager.StartBrickPosInWorld = (SubModelEditingManager.Instance.ParentCombinedTransformMatrix * _flexibleBrickManager.ActiveFlexibleBrick.TransformMatrix).MultiplyPoint3x4(_flexibleBrickManager.DraggingMass.Pos);
                _selectionManager.StartHitPosInWorld = _selectionManager.PointingPosInWorld;
            }
        }

        // A repeated drag-and-drop placement keeps the new rotation for the next brick.
        if (DragDropBrick.draggingDragDropBrick != null && _selectionManager.DraggingBrick != null)
        {
            // Copies the dragged brick's current matrix after either path has rotated it.
            DragDropBrick.draggingDragDropBrick.RepeatRotationMatrix = _selectionManager.DraggingBrick.TransformMatrix;
        }
    }


    /// <summary>
    /// Moves the selection one grid unit along a camera-relative axis. With nothing selected, the
    /// arrows pan the camera instead.
    /// </summary>
    private void HandleMove(KeyCode keyCode)
    {
        // With nothing selected, the arrows pan the view instead of moving anything.
        if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingListSelectables.Count == 0)
        {
            HandleViewportPanning(keyCode);
            return;
        }

        // The same undo bookkeeping as rotation, so a run of arrow moves and rotations on one
        // selection share one action.
        if (transformBricksAction == null && !_selectionManager.IsOnDraggingBrick && _selectionManager.SelectingCount > 0)
        {
            transformBricksAction = new TransformBricksAction(_selectionManager.SelectingList);
            _actionTrackingService.AddAction(transformBricksAction);
        }

        if (_transformSelectablesAction == null && !_selectionManager.IsOnDraggingBrick && _selectionManager.SelectingListSelectables.Count > 0)
        {
            var oldTransformMapping = new Dictionary<ISelectable, Matrix4x4>();
            foreach (var selectable in _selectionManager.SelectingListSelectables) {
                oldTransformMapping[selectable] = Matrix4x4.TRS(selectable.Position, selectable.Rotation, selectable.Scale);
            }
            _transformSelectablesAction = new TransformSelectablesAction(oldTransformMapping, new Dictionary<ISelectable, Matrix4x4>(oldTransformMapping));
        }

        // The axis comes from the camera and the arrow code, so the same key can move along
        // different world axes.
        Vector3 translateAxis = getRelativeAxisForTranslation(keyCode);

        // Vertical moves use the Y grid unit and horizontal moves the XZ unit. Any axis with a y
        // part counts as vertical.
        float unitLength = translateAxis.y != 0 ? _preferences.BelleMexConfig.GridType.UnitValueY() : _preferences.BelleMexConfig.GridType.UnitValueXZ();

        // Example: a unit axis with no y part gives exactly one XZ grid step. GridType supplies
        // the unit value.
        Vector3 moveAmount = translateAxis * unitLength;

        if (_selectionManager.SelectingCount > 0)
        {
            // Moving the first selected brick moves the whole selection. The world step goes into
            // submodel space first.
            BelleMexWrapper.Instance.translateSelectingBricks(_selectionManager.SelectingList[0], _selectionManager.SelectingList[0].Position + SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyVector(moveAmount), false);
        }

        foreach (var selectable in _selectionManager.SelectingListSelectables) {
            // Selectables move by the world step directly, with no submodel transform.
            selectable.Position += moveAmount;
        }

        // Records the new end state after the move. ?. skips the update when no action exists.
        transformBricksAction?.UpdateToTransform(_selectionManager.SelectingList);
        _transformSelectablesAction?.UpdateNewTransformsToCurrent();
    }

    //PartList等での選択物の変更処理
    void HandleSelectionStateChanged()
    {
        // Clearing these makes the next key move or rotation start a new undo action.
        transformBricksAction = null;
        // Both are cleared together, so bricks and selectables start new actions at the same time.
        _transformSelectablesAction = null;
    }

    private void HandleUnSupportedShortcut(KeyCode keycode)
    {

        // Removing a handler that is not subscribed has no effect, so calling this more than once
        // is harmless.
        UICamera.onKey -= OnKey;
    }

    private void OnDestroy()
    {
        // This undoes the subscriptions made in Start, so callbacks do not reach a destroyed
        // object.
        EventDelegate.Remove(_selectionManager.onChanged, new EventDelegate.Callback(this.HandleSelectionStateChanged));

        // This matches the += in Start.
        _undoRedoService.OnUndoRedo -= this.HandleSelectionStateChanged;

        // Code that reads current sees null after this object is destroyed.
        current = null;
    }


    /// <summary>
    /// Static and reset on each OnKey call. It tells later stages that an earlier handler has
    /// already taken the key.
    /// </summary>
    public static bool IsKeyHandled;

    private IActionPaletteService _actionPaletteService;
    private ISelectedColorService _selectedColorService;
    private Studio.Application.Preferences.IBasePlatePreferences _basePlatePreferences;
    private Studio.Application.Services.Backend.IBffAccessTokenService _bffAccessTokenService;
    /// <summary>
    /// Supplies the static shortcut set and builds the key string for each press from the key and
    /// modifiers.
    /// </summary>
    private Studio.Application.Services.IKeyboardShortcutsMapService _keyboardShortcutsMapService;
    /// <summary>
    /// Read and written throughout: selection mode, tool mode, grid, layout flags and keysets. The
    /// key map itself comes from its KeyboardShortcutPref.
    /// </summary>
    private Preferences _preferences;
    private Studio.Application.Preferences.IRecentWidgetPreferences _recentWidgetPreferences;
    private SelectionManager _selectionManager;
    private FlexibleBrickManager _flexibleBrickManager;
    private Studio.Application.Configuration.IFeatureFlags _featureFlags;
    private TabbarManager _tabbarManager;
    private ViewportsManager _viewportsManager;
    private SignalBus _signalBus;
    /// <summary>
    /// Undo action for selectables moved or rotated by keys. It lasts across presses until
    /// HandleSelectionStateChanged clears it.
    /// </summary>
    TransformSelectablesAction _transformSelectablesAction;


    /// <summary>
    /// Gets each key first, as a shortcut event and then as a raw key event, before any built-in
    /// handling.
    /// </summary>
    private IViewStack _viewStack;


    //キーリピートされてペーストが二重に実行されるのをIgnoreするためのフラグ
    private bool ignoreDuplicatedPaste = false;

    /// <summary>
    /// Time of the last accepted Cmd+V, read from RealTime.time, in seconds.
    /// </summary>
    private float lastPasteTime = 0f;

    /// <summary>
    /// Undo action for bricks moved or rotated by keys. Null means the next press creates and
    /// registers one.
    /// </summary>
    private TransformBricksAction transformBricksAction;

    private Studio.Application.Services.ILoadedModelColorService _loadedModelColorService;
    private IUndoRedoService _undoRedoService;
    /// <summary>
    /// Receives each new TransformBricksAction when a key move or rotation starts a run.
    /// </summary>
    private IActionTrackingService _actionTrackingService;

    /// <summary>
    /// Zenject calls this. Start reads several of these fields, so injection must happen before
    /// Start.
    /// </summary>
    [Inject]
    public void Init(
        SignalBus signalBus,
        Studio.Application.Services.Backend.IBffAccessTokenService bffAccessTokenService,
        Studio.Application.Preferences.IBasePlatePreferences basePlatePreferences,
        Studio.Application.Preferences.IRecentWidgetPreferences recentWidgetPreferences,
        Script.UI_Script.ActionPalette.IActionPaletteService actionPaletteService,
        Script.Services.ISelectedColorService selectedColorService,
        Preferences preferences,
        SelectionManager selectionManager,
        Studio.Application.Services.IKeyboardShortcutsMapService keyboardShortcutsMapService,
        IViewStack viewStack,
        Studio.Application.Configuration.IFeatureFlags featureFlags,
        Studio.Application.Services.ILoadedModelColorService loadedModelColorService,
        FlexibleBrickManager flexibleBrickManager,
        TabbarManager tabbarManager,
        ViewportsManager viewportsManager,
        IUndoRedoService undoRedoService,
        IActionTrackingService actionTrackingService
    )
    {
        // Only stores references. No work is done until Start.
        this._signalBus = signalBus;
        _bffAccessTokenService = bffAccessTokenService;
        _basePlatePreferences = basePlatePreferences;
        _recentWidgetPreferences = recentWidgetPreferences;
        _actionPaletteService = actionPaletteService;
        _selectedColorService = selectedColorService;
        _preferences = preferences;
        this._selectionManager = selectionManager;
        _keyboardShortcutsMapService = keyboardShortcutsMapService;
        this._viewStack = viewStack;
        _flexibleBrickManager = flexibleBrickManager;
        _loadedModelColorService = loadedModelColorService;
        _featureFlags = featureFlags;
        _tabbarManager = tabbarManager;
        _viewportsManager = viewportsManager;
        _undoRedoService = undoRedoService;
        _actionTrackingService = actionTrackingService;
    }

    void Start()
    {
        // Runs first, so the map is built before the static current makes this instance reachable.
        this.initDictionary();

        // Selection and undo/redo changes both end the current key-transform undo action.
        EventDelegate.Add(_selectionManager.onChanged, new EventDelegate.Callback(this.HandleSelectionStateChanged));

        // Paired with the -= in OnDestroy.
        _undoRedoService.OnUndoRedo += this.HandleSelectionStateChanged;

        // Set last, once the map and subscriptions are ready.
        current = this;
    }

    /// <summary>
    /// OnGUI is read through rawType, so key and mouse events still count when something has marked
    /// them as used.
    /// </summary>
    void OnGUI()
    {
        // OnGUI can run several times per frame. Only KeyDown and MouseUp are used, and every
        // other event type is ignored.
        if (Event.current.rawType == EventType.KeyDown)
        {
            PreprocessKeyDownEvent(Event.current);
        }
        else if (Event.current.rawType == EventType.MouseUp)
        {
            // Side buttons act on release, not on press.
            HandleClickEvent(Event.current);
        }
    }

    private void HandleClickEvent(Event ev)
    {
        IView _;
        // Buttons 3 and 4 are the mouse back and forward side buttons. They go only to the view
        // stack and never into the key map.
        if (ev.button == 3)
        {
            // The result is ignored, so an unhandled side-button press goes nowhere else.
            using var evt = StudioKeyboardShortcutEvent.GetPooled(KeyboardShortcut.MouseBack);
            _viewStack.HandleCustomEvent(evt, out _);
        }

        else if (ev.button == 4)
        {
            using var evt = StudioKeyboardShortcutEvent.GetPooled(KeyboardShortcut.MouseForward);
            _viewStack.HandleCustomEvent(evt, out _);
        }
    }

    private void PreprocessKeyDownEvent(Event ev)
    {
        // Keys that type no character, such as arrows or paging keys, get their key code reset
        // from Input. Only one key is chosen, in the order checked here.
        if (ev.character == 0)
        {
            // Example: pressing Left and Up in the same frame sets LeftArrow, because it is
            // checked first.
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                ev.keyCode = KeyCode.LeftArrow;
            }
            else if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                ev.keyCode = KeyCode.RightArrow;
            }
            else if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                ev.keyCode = KeyCode.UpArrow;
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                ev.keyCode = KeyCode.DownArrow;
            }
            else if (Input.GetKeyDown(KeyCode.Home))
            {
                // Home, End, PageUp and PageDown are taken from Input in the same way as the
                // arrows.
                ev.keyCode = KeyCode.Home;
            }
            else if (Input.GetKeyDown(KeyCode.End))
            {
                ev.keyCode = KeyCode.End;
            }
            else if (Input.GetKeyDown(KeyCode.PageUp))
            {
                ev.keyCode = KeyCode.PageUp;
            }
            else if (Input.GetKeyDown(KeyCode.PageDown))
            {
                ev.keyCode = KeyCode.PageDown;
            }

            // Key repeat can deliver Cmd+V twice. A second Cmd+V within 1 second of the first is
            // dropped. The flag is then cleared, so a third one goes through.
            if (ev.keyCode == KeyCode.V && ev.modifiers == EventModifiers.Command)
            {
                // An key repeating might duplicate pasting. 
                if (ignoreDuplicatedPaste && (RealTime.time - lastPasteTime < 1.0f))
                {
                    // The duplicate is blanked, so the KeyCode.None check below drops it.
                    ignoreDuplicatedPaste = false;
                    ev.keyCode = KeyCode.None;
                    ev.modifiers = EventModifiers.None;
                }
                else
                {
                    // The first Cmd+V starts the one-second window and goes through.
                    lastPasteTime = RealTime.time;
                    ignoreDuplicatedPaste = true;
                }
            }
        }

        // Dropped or unknown keys stop here and never reach OnKey.
        if (ev.keyCode == KeyCode.None)
        {
            // This also drops any non-character key that none of the checks above matched.
            return;
        }

        // obj is null because the event comes from OnGUI, not from an NGUI object.
        OnKey(null, ev.keyCode);
    }

    /// <summary>
    /// Left, right, forward and back are taken relative to the camera, then matched to world
    /// directions. Top and bottom are always world up and down.
    /// </summary>
    public void HandleAlignSelectingBricks(KeyboardShortcut itemType)
    {
        Vector3 axis = Vector3.zero;
        if (itemType == KeyboardShortcut.AlignLeftKey)
        {
            // Left, Right, Backward and Forward reuse the translation axis, so the same camera
            // rules that pick the arrow-move direction pick the align side.
            axis = getRelativeAxisForTranslation(KeyCode.LeftArrow);
        }
        else if (itemType == KeyboardShortcut.AlignRightKey)
        {
            axis = getRelativeAxisForTranslation(KeyCode.RightArrow);
        }
        else if (itemType == KeyboardShortcut.AlignBackwardKey)
        {
            // With a level camera, the Up and Down arrows give world down or up, which matches
            // none of the comparisons below, so Forward and Backward then align nothing.
            axis = getRelativeAxisForTranslation(KeyCode.DownArrow);
        }
        else if (itemType == KeyboardShortcut.AlignForwardKey)
        {
            axis = getRelativeAxisForTranslation(KeyCode.UpArrow);
        }

        if (itemType == KeyboardShortcut.AlignTopKey)
        {
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Top);
        }
        else if (itemType == KeyboardShortcut.AlignBottomKey)
        {
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Bottom);
        }
        else if (axis == Vector3.left)
        {
            // A camera-relative left that resolves to world left aligns to the Left side.
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Left);
        }
        else if (axis == Vector3.right)
        {
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Right);
        }
        else if (axis == Vector3.forward)
        {
            // World forward maps to Near and world back maps to Far.
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Near);
        }
        else if (axis == Vector3.back)
        {
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Far);
        }
    }


    /// <summary>
    /// Hands off to the split-merge singleton with no checks of its own.
    /// </summary>
    void HandleSplit()
    {
        SplitMergeManager.Instance.Split();
    }

    void HandleMerge()
    {
        // Hands off to the same singleton as Split.
        SplitMergeManager.Instance.Merge();
    }

}
