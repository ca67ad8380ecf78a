// Instruction mode's scene (2) as the scene file would hold it: the objects its scripts look up
// (Current objects, their serialized fields, transform.Find paths) and the part prefabs they load.
// Nothing here is drawn; each object holds just what the program's scripts ask for.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Studio.Start
{
    public static class InstructionModeScene
    {
        /// <summary>The scene's scripts, each on its own object, in the order the scene wakes them.</summary>
        public static readonly string[] Scripts =
        {
            "Ins_MenuHandler", "Ins_KeyboardShortCutManager", "FileBrowserHelper",
        };

        /// <summary>A brick of the step editor's world, on that world's layer, which its viewport picks.</summary>
        public static void StepEditorPart(GameObject root)
        {
            root.layer = LayerMask.NameToLayer("GameWorldForStepEditor");
            Part(root);
        }

        /// <summary>The outline of a pointed part in a step's picture: its material and its twelve edge bars.</summary>
        public static void BorderGenerator(GameObject root)
        {
            var generator = root.AddComponent<Studio.Presentation.Utility.BorderGenerator>();
            generator.BorderMaterial = SceneBuilder.PlaceholderMaterial("Border");
            foreach (var bar in typeof(Studio.Presentation.Utility.BorderGenerator).GetFields())
            {
                if (bar.FieldType == typeof(Transform))
                {
                    bar.SetValue(generator, Prefabs.Child(root, bar.Name).transform);
                }
            }
        }

        /// <summary>The move handle of a step picture's selected parts (buffer exchange): its centre cube and three axis sliders, each drawn and hit on the action palette's layer.</summary>
        public static void BufferExchangePalette(GameObject root)
        {
            foreach (var name in new[] { "CenterCube", "Slider_X", "Slider_Y", "Slider_Z" })
            {
                var handle = Prefabs.Child(root, name);
                handle.layer = LayerMask.NameToLayer("ActionPalette");
                handle.AddComponent<MeshRenderer>();
                handle.AddComponent<BoxCollider>();
            }
            root.AddComponent<ActionPaletteForBufferExchange>();
        }

        /// <summary>A brick as instruction mode draws it: its script, its collider and a mesh (filter and renderer) for each of its faces, low faces and edges.</summary>
        public static void Part(GameObject root)
        {
            var element = root.AddComponent<Ins_DrawableElement>();
            SceneBuilder.Set(element, "_meshCollider", root.AddComponent<MeshCollider>());
            foreach (var mesh in new[] { "Face", "FaceLow", "Edge", "EdgeLow", "ColoredFace", "ColoredFaceLow" })
            {
                var child = Prefabs.Child(root, mesh);
                var field = char.ToLowerInvariant(mesh[0]) + mesh.Substring(1);
                SceneBuilder.Set(element, $"_{field}MeshFilter", child.AddComponent<MeshFilter>());
                SceneBuilder.Set(element, $"_{field}MeshRenderer", child.AddComponent<MeshRenderer>());
                if (mesh == "Face" || mesh == "ColoredFace")
                {
                    // The highlight of a step's new parts outlines these faces.
                    child.AddComponent<cakeslice.Outline>();
                }
            }
        }

        /// <summary>
        /// The UI root's part of scene 2: the mode manager with the step editor and page design
        /// panels, the main menu with its exit button and mode tabs, the worlds of the step editor and
        /// the step previews, and the render world.
        /// </summary>
        public static void BuildUI(GameObject uiRoot, DataFolders folders)
        {
            // NGUI's camera, as build mode's: orthographic over the screen's pixels, sending events to the UI layer.
            var uiCamera = Prefabs.Child(uiRoot, "Camera_UI").AddComponent<Camera>();
            uiCamera.orthographic = true;
            uiCamera.orthographicSize = Screen.height / 2f;
            uiCamera.nearClipPlane = -10f;
            uiCamera.farClipPlane = 10f;
            uiCamera.gameObject.AddComponent<UICamera>().eventReceiverMask = 1 << LayerMask.NameToLayer("UI");

            var stepEdit = Prefabs.Child(uiRoot, "StepEdit");
            // Over the screen: the step editor's viewport takes its parent's size (Ins_StepEditor_Viewport.reConfigure).
            stepEdit.AddComponent<UIWidget>().SetAnchor(uiRoot);
            var stepEditor = stepEdit.AddComponent<Ins_StepEditor>();
            SceneBuilder.Set(stepEditor, "_boxHighlight", Prefabs.Child(stepEdit, "BoxHighlight").AddComponent<UIWidget>());
            StepEditorViewport(Prefabs.Child(stepEdit, "Viewport"), uiCamera);
            Parts(Prefabs.Child(stepEdit, "ViewportUI").AddComponent<Ins_StepEditor_Viewport_UI>(),
                "_mergeIntoSubmodelButton", "m_CreateSubModel", "m_DivideIntoSteps", "m_DivideIntoStepsChunk", "m_InsertToNext", "m_InsertToPrev",
                "m_LinkSubmodels", "m_MoveToNext", "m_MoveToPrev", "m_PartsOutASubModel", "sortBy");
            StepCardList(Prefabs.Child(stepEdit, "StepCardList"));
            // The bar over the viewport (previous, next, the step's description) and the left panel (new step, step number).
            InstructionModePageDesign.Panel<Ins_StepEditor_Navigator>(stepEdit, "Navigator", 600, 40);
            InstructionModePageDesign.Panel<Ins_StepEditor_LeftPanel_Menu>(stepEdit, "LeftPanelMenu", 300, 40);
            // The step editor's submodel drop-down (Ins_MainMenu sets its path when a page's step lies in a submodel).
            var dropDown = Prefabs.Child(stepEdit, "SubModelDropDown");
            dropDown.AddComponent<UIWidget>();
            dropDown.AddComponent<BoxCollider>();
            Prefabs.Child(dropDown, "name").AddComponent<UILabel>();
            dropDown.AddComponent<SBPopupListRoot>().popUpListPrefabName = "UI Elements/PopUpList/SubModelPopUpList";
            dropDown.AddComponent<Ins_StepEditor_SubModelSelectionDropDown>();
            var pageDesign = Prefabs.Child(uiRoot, "PageDesign");
            pageDesign.AddComponent<UIWidget>();

            var manager = Prefabs.Child(uiRoot, "InstructionModeUIManager").AddComponent<InstructionModeUIManager>();
            manager.StepEdit = stepEdit;
            manager.PageDesign = pageDesign;
            manager.PageDesignTabControl = TabControl(Prefabs.Child(pageDesign, "TabControl"), "Page", "Style");

            var menu = Prefabs.Child(uiRoot, "MainMenu");
            var mainMenu = menu.AddComponent<Ins_MainMenu>();
            SceneBuilder.Set(mainMenu, "m_TabControlForMode", TabControl(Prefabs.Child(menu, "Mode"), "Step Editor", "Page Design"));
            SceneBuilder.Set(mainMenu, "button_Exit", Button(menu, "Exit"));
            SceneBuilder.Set(mainMenu, "button_Undo", Button(menu, "Undo"));
            SceneBuilder.Set(mainMenu, "button_Redo", Button(menu, "Redo"));
            InstructionModePageDesign.Build(pageDesign, mainMenu);
            SceneBuilder.FillSerializedFields(mainMenu, folders);

            // The worlds that hold the bricks of the step being edited and of the step previews.
            new GameObject("GameWorldForStepEditor").AddComponent<Ins_GameWorldForStepEditor>().partPrefab = Resources.Load<GameObject>("InstructionMaker/PartForRenderStep");
            new GameObject("GameWorldForRenderStepPreview").AddComponent<Ins_GameWorldForRenderStepPreview>().partPrefab = Resources.Load<GameObject>("InstructionMaker/PartForRenderStepPreview");

            var world = new GameObject("RenderTextureWorld");
            var camera = Prefabs.Child(world, "Camera").AddComponent<Camera>();
            // The step pictures are drawn orthographic, at the scale their camera data give.
            camera.orthographic = true;
            camera.gameObject.AddComponent<cakeslice.OutlineEffect>();
            var renderWorld = world.AddComponent<RenderTextureWorld>();
            SceneBuilder.Set(renderWorld, "_camera", camera);
            var extension = world.AddComponent<Ins_RenderTextureWorldExtension>();
            SceneBuilder.Set(extension, "_renderTextureWorld", renderWorld);
            SceneBuilder.Set(extension, "_cameraForInstruction", Prefabs.Child(world, "CameraForInstruction").AddComponent<Camera>());
            SceneBuilder.Set(extension, "_pageItemForRenderPrefab", InstructionModePageDesign.Prefab("PageItemForRenderPrefab"));
            SceneBuilder.FillSerializedFields(extension, folders);

            // The Windows menu bar of this mode: its menus, whose items the menu handler dispatches;
            // Arrange and View take clicks in page design only.
            var bar = Prefabs.Child(uiRoot, "Menubar");
            bar.AddComponent<UIPanel>();
            Menu(bar, "File", null, "New", "Open", "Save", "Save As", "Exit Studio");
            Menu(bar, "Edit", typeof(Ins_Menubar_Edit), "Undo", "Redo", "Cut", "Copy", "Paste", "Delete", "Reset", "Preferences");
            var arrange = Menu(bar, "Arrange", typeof(Ins_Menubar_Arrange), "Bring Forward", "Bring to Front", "Send Backward", "Send to Back");
            var view = Menu(bar, "View", typeof(Ins_Menubar_View), "Navigator=Hide Navigator", "Inspector=Hide Inspector", "Preview");
            var menubar = bar.AddComponent<Ins_Menubar>();
            menubar.m_Collider_Arrange = arrange.GetComponent<BoxCollider>();
            menubar.m_Widget_Arrange = arrange.GetComponent<UIWidget>();
            menubar.m_Collider_View = view.GetComponent<BoxCollider>();
            menubar.m_Widget_View = view.GetComponent<UIWidget>();
            bar.AddComponent<MenubarForWindow>();

            // The player's log of the step the editor shows, each time it changes (the list outlives the scene: added once).
            EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, LogCurrentStep);
        }

        /// <summary>A menu of the menu bar: clicked to open its list of items (with the list's script).</summary>
        private static GameObject Menu(GameObject bar, string name, Type script, params string[] items)
        {
            var menu = Prefabs.Child(bar, name);
            menu.AddComponent<UIWidget>();
            menu.AddComponent<BoxCollider>();
            menu.AddComponent<UIEventListener>();
            var root = menu.AddComponent<SBPopupListRoot>();
            root.openOn = SBPopupListRoot.OpenOn.Manual;
            SceneBuilder.Set(root, "_popupListPrefab", Resources.CreatePrefab($"Ins_{name}Menu", list => BuildModeMenubar.PopupList(list, script, items)));
            return menu;
        }

        /// <summary>
        /// The preferences window: its title with the drag handle and close button, its Okay button
        /// and the general page with the flip-symbol box.
        /// </summary>
        public static void PreferencesWindow(GameObject root)
        {
            root.AddComponent<UIWidget>();
            root.AddComponent<Ins_PreferencesWindow>();
            var title = Prefabs.Child(root, "Title");
            title.AddComponent<UIDragObject>();
            Button(title, "CloseButton").gameObject.AddComponent<UIButton>();
            var contents = Prefabs.Child(root, "Contents");
            Button(contents, "Okay").gameObject.AddComponent<UIButton>();
            Prefabs.Child(contents, "General").AddComponent<Ins_Preference_General>().autoFlipSymbol_CheckBox = Button(contents, "AutoFlipSymbol");
            if (!s_LoggingPreferences)
            {
                // The window's callbacks outlive it: the player logs what its answers leave, once per answer.
                s_LoggingPreferences = true;
                Ins_PreferencesWindow.onOkay += () => LogPreferences("kept");
                Ins_PreferencesWindow.onCancel += () => LogPreferences("cancelled");
            }
        }

        private static bool s_LoggingPreferences;

        /// <summary>
        /// The camera angle window of a step (build mode's step row, Set Rotation): the angle fields,
        /// the preset list with its label, Okay and the title's close button.
        /// </summary>
        public static void SetCameraAngleWindow(GameObject root)
        {
            root.tag = "PopUpDialog";
            root.AddComponent<UIWidget>();
            root.AddComponent<UIDragObject>();
            var window = root.AddComponent<global::SetCameraAngleWindow>();
            foreach (var axis in new[] { "X", "Y", "Z" })
            {
                DialogPrefabs.Add<BoxCollider>(root, $"Panel/{axis}");
                var input = DialogPrefabs.Add<UIInput>(root, $"Panel/{axis}");
                input.label = DialogPrefabs.Add<UILabel>(root, $"Panel/{axis}/Label");
                typeof(global::SetCameraAngleWindow).GetField($"uiInput_{axis}").SetValue(window, input);
            }
            // The preset angles' list (SetCameraAngleWindow.OnHandlePresetSelected compares their labels).
            DialogPrefabs.Add<UIWidget>(root, "Panel/Presets");
            DialogPrefabs.Add<BoxCollider>(root, "Panel/Presets");
            var presets = DialogPrefabs.Add<SBPopupListRoot>(root, "Panel/Presets");
            presets.menuItemPrefabName = "UI Elements/PopUpList/MenuItem_Style2";
            presets.subItems.AddRange(new[] { "X: 30, Y: 0", "X: 30, Y: 30", "X: 30, Y: -30", "X: 30, Y: 45", "X: 30, Y: -45" });
            window.m_DropDownList = DialogPrefabs.Add<DropDownList>(root, "Panel/Presets");
            window.m_DropDownList.targetLabel = DialogPrefabs.Add<UILabel>(root, "Panel/Presets/Label");
            DialogPrefabs.Add<BoxCollider>(root, "Panel/Okay");
            DialogPrefabs.Add<UIButton>(root, "Panel/Okay");
            DialogPrefabs.Add<BoxCollider>(root, "Panel/Title/Close");
            DialogPrefabs.Add<UIEventListener>(root, "Panel/Title/Close");
        }

        private static void LogPreferences(string answer) => EngineLoop.Post(() =>
            Debug.Log($"[start] instruction-maker preferences {answer}: add flip symbol upon changing orientation {Preferences.Instance.InstructionMakerPref.IsAddFlipSymbolUponChangingOrientation}"));

        private static void LogCurrentStep()
        {
            var step = Ins_StepEditor.Current?.CurrentStep;
            if (step != null)
            {
                Debug.Log($"[start] current step {step.ParentModel.Steps.IndexOf(step) + 1} of {step.ParentModel.Steps.Count} ({step.ParentModel.ModelName}): " +
                    string.Join(", ", step.SubParts.ConvertAll(part => $"{part.PartName} colour {part.ColorCode}")));
            }
        }

        /// <summary>
        /// The step editor's 3D view: the widget with its brick picking and right-click menu (its
        /// collider on NGUI's layer), its camera rig fitted by the UI camera, the camera menu and the
        /// buttons back to the main model and for new bricks.
        /// </summary>
        private static void StepEditorViewport(GameObject root, Camera uiCamera)
        {
            root.layer = LayerMask.NameToLayer("UI");
            root.AddComponent<BoxCollider>();
            root.AddComponent<UIWidget>().autoResizeBoxCollider = true;
            root.AddComponent<SBPopupListRoot>();
            root.AddComponent<Ins_StepEditor_Viewport_BrickControl>();
            var rig = Prefabs.CameraRig(root);
            var menu = Prefabs.Child(root, "DropDownMenuForCamera");
            menu.AddComponent<UIWidget>();
            menu.AddComponent<UIToggle>();
            menu.AddComponent<SBPopupListRoot>();
            var viewport = root.AddComponent<Ins_StepEditor_Viewport>();
            root.AddComponent<StepEditorLog>();
            viewport.m_dropdownListForCamera = menu.AddComponent<DropDownList>();
            SceneBuilder.Set(viewport, "viewportCameraRig", rig);
            rig.UIViewport.sourceCamera = uiCamera;
            Parts(viewport, "m_Button_ReturnToMainModel", "m_HighlightNewBricks");
        }

        /// <summary>
        /// The list of step cards: a scroll view with the flow of cards, its highlights and its
        /// scroll bar, and the card prefab (its preview, buttons, labels and index field).
        /// </summary>
        private static void StepCardList(GameObject root)
        {
            root.AddComponent<UIWidget>();
            var scrollView = Prefabs.Child(root, "Scroll View");
            scrollView.AddComponent<UIPanel>();
            scrollView.AddComponent<UIScrollView>();
            Prefabs.Child(scrollView, "Flow").AddComponent<UIFlow>();
            Prefabs.Child(scrollView, "HighlightBox").AddComponent<UIWidget>();
            Prefabs.Child(scrollView, "HighlightLinePart").AddComponent<UIWidget>();
            Prefabs.Child(Prefabs.Child(root, "OverlayPanelForScrollBar"), "Scrollbar").AddComponent<UIScrollBar>();
            var list = root.AddComponent<Ins_StepEditor_StepCardList>();
            list.RightPanelTransformRef = root.transform;
            list.StepEditItemPrefab = Resources.CreatePrefab("StepCard", card =>
            {
                card.AddComponent<UIWidget>();
                card.AddComponent<BoxCollider>();
                Prefabs.Child(card, "Texture").AddComponent<UITexture>();
                Parts(card.AddComponent<Ins_StepEditor_StepCardItem>(),
                    "m_AddStepToNext", "m_AddStepToBefore", "m_EmptyStepLabel", "m_SelectionIndicator", "m_Delete", "m_MovePrev", "m_MoveNext",
                    "m_MoveTop", "m_MoveBottom", "_generateStepsButton", "m_InputField_Index", "m_Desc", "m_DescBG", "m_GameObject_PageNumberHighlight");
            });
        }

        /// <summary>
        /// Gives a script the parts its fields name: each a child named after its field, holding the
        /// field's component (a button also catches clicks), or the child itself for an object field.
        /// </summary>
        private static void Parts(MonoBehaviour script, params string[] fields)
        {
            foreach (var name in fields)
            {
                var field = script.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                var child = Prefabs.Child(script.gameObject, SceneBuilder.SettingName(name.StartsWith("m_") ? name.Substring(2) : name));
                if (field.FieldType == typeof(GameObject))
                {
                    field.SetValue(script, child);
                    continue;
                }
                if (field.FieldType == typeof(SBButton))
                {
                    child.AddComponent<BoxCollider>();
                }
                field.SetValue(script, child.AddComponent(field.FieldType));
            }
        }

        /// <summary>
        /// The confirmation dialog with a "don't show again" box: its panel, widget and drag handle,
        /// the title and message, the Yes and No buttons with their labels, the close button and the box.
        /// </summary>
        public static void YesNoDialogWithDontShowAgainCheckBox(GameObject root)
        {
            var dialog = root.AddComponent<global::YesNoDialogWithDontShowAgainCheckBox>();
            SceneBuilder.Set(dialog, "_panelMain", root.AddComponent<UIPanel>());
            SceneBuilder.Set(dialog, "_widgetMain", root.AddComponent<UIWidget>());
            root.AddComponent<UIDragObject>();
            SceneBuilder.Set(dialog, "_labelTitle", Prefabs.Child(root, "Title").AddComponent<UILabel>());
            SceneBuilder.Set(dialog, "_labelMsg", Prefabs.Child(root, "Msg").AddComponent<UILabel>());
            foreach (var answer in new[] { "Yes", "No" })
            {
                var button = Prefabs.Child(root, answer);
                button.AddComponent<BoxCollider>();
                SceneBuilder.Set(dialog, $"_widget{answer}", button.AddComponent<UIWidget>());
                SceneBuilder.Set(dialog, $"_button{answer}", button.AddComponent<UIButton>());
                SceneBuilder.Set(dialog, $"_label{answer}", Prefabs.Child(button, "Label").AddComponent<UILabel>());
            }
            var close = Prefabs.Child(root, "Close");
            close.AddComponent<BoxCollider>();
            SceneBuilder.Set(dialog, "_eventListenerClose", close.AddComponent<UIEventListener>());
            SceneBuilder.Set(dialog, "_buttonDontShowAgain", Button(root, "DontShowAgain"));
        }

        /// <summary>Tabs: a button each, in order.</summary>
        private static SBTabControl TabControl(GameObject gameObject, params string[] tabs)
        {
            gameObject.SetActive(false);
            var control = gameObject.AddComponent<SBTabControl>();
            foreach (var tab in tabs)
            {
                control.m_tabButtonList.Add(Button(gameObject, tab));
            }
            gameObject.SetActive(true);
            return control;
        }

        private static SBButton Button(GameObject parent, string name)
        {
            var button = Prefabs.Child(parent, name);
            button.AddComponent<BoxCollider>();
            return button.AddComponent<SBButton>();
        }
    }

    /// <summary>
    /// The player's log of the step editor's view: where each part of the current step is on the
    /// screen (to be clicked) and which are selected, each time that changes.
    /// </summary>
    public class StepEditorLog : MonoBehaviour
    {
        private string _view;

        private void LateUpdate()
        {
            var step = Ins_StepEditor.Current?.CurrentStep;
            var elements = Ins_GameWorldForStepEditor.Current?.LDrawPartToDrawableElementDic;
            var camera = Ins_StepEditor_Viewport.Current?.ViewportCameraRig.RaycastCamera;
            if (step == null || elements == null || camera == null)
            {
                return;
            }
            var view = string.Join(", ", step.SubParts.ConvertAll(part =>
            {
                var at = elements.TryGetValue(part, out var element) ? camera.WorldToScreenPoint(element.GetComponent<Collider>().bounds.center) : Vector3.zero;
                return $"{part.PartName} colour {part.ColorCode} at {at.x:0} {at.y:0}{(part.IsSelected ? " (selected)" : "")}";
            }));
            if (view != _view)
            {
                _view = view;
                Debug.Log($"[start] step editor view: {view}");
            }
        }
    }
}
