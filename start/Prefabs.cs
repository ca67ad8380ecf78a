// The start's stand-in for the engine's prefab assets that the program loads from its resources:
// prefab files are engine assets that are not shipped, so each is built here in its plainest
// working form, holding the objects and components the program's scripts look up in it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Studio.Start
{
    public static class Prefabs
    {
        /// <summary>Prefabs whose scripts find their parts by name, by resources path.</summary>
        public static readonly Dictionary<string, Action<GameObject>> Built = new Dictionary<string, Action<GameObject>>(StringComparer.OrdinalIgnoreCase)
        {
            { "ProgressBox", ProgressBox },
            { "Part", Part },
            { "InstructionMaker/PartForRenderStep", InstructionModeScene.StepEditorPart },
            { "InstructionMaker/PartForRenderStepPreview", InstructionModeScene.Part },
            { "InstructionMaker/Ins_PreferencesWindow", InstructionModeScene.PreferencesWindow },
            { "SetCameraAngleWindow", InstructionModeScene.SetCameraAngleWindow },
            { "SetPartPreviewAngleWindow", ThumbnailAnglePrefabs.SetPartPreviewAngleWindow },
            { "BorderGenerator", InstructionModeScene.BorderGenerator },
            { "ActionPalette/MoveTool/Move Control for BufferExchange", InstructionModeScene.BufferExchangePalette },
            { "Part_BoxColliders", root => root.AddComponent<Part_BoxCollider>() },
            { "UI Elements/shadow", DialogPrefabs.Shadow },
            { "UI Elements/OkayWindow", DialogPrefabs.OkayWindow },
            { "UI Elements/YesNoWindow", InstructionModePageDesign.YesNoWindow },
            { "InstructionMaker/PageDesign/Ins_ExportDialog", InstructionModePageDesign.ExportDialog },
            { "InstructionMaker/PageDesign/Ins_PageDesign_PageLayoutDialog", InstructionModePageDesign.PageLayoutDialog },
            { "InstructionMaker/PageDesign/Ins_PageDesign_ColorGuideSelectionDialog", InstructionModePageDesign.ColorGuideSelectionDialog },
            { "InstructionMaker/PageDesign/Ins_PageDesign_SizeGuideSelectionDialog", InstructionModePageDesign.SizeGuideSelectionDialog },
            { "UI Elements/InstructionMaker/Ins_ExportingSuccessWindow", InstructionModePageDesign.ExportingSuccessWindow },
            { "UI Elements/WideButtonOkayWindow", DialogPrefabs.OkayWindow },
            { "UI Elements/TextInputWindow", DialogPrefabs.TextInputWindow },
            { "UI Elements/UpdateCancelWindow", DialogPrefabs.UpdateCancelWindow },
            { "UI Elements/FailedToInitializeTroubleShootWindow", DialogPrefabs.FailedToInitializeTroubleShootWindow },
            { "UI Elements/SaveNoCancelMessageDialog", DialogPrefabs.SaveNoCancelMessageDialog },
            { "SwitchingInstructionModeDialog", DialogPrefabs.SwitchingToInstructionMakerDialog },
            { "Tutorial/PrepareTutorial", DialogPrefabs.PrepareTutorial },
            { "Tutorial/TutorialWidget_Start", DialogPrefabs.TutorialStart },
            { "Tutorial/TutorialWidget_Mission", DialogPrefabs.TutorialMission },
            { "Tutorial/TutorialWidget_Success", DialogPrefabs.TutorialSuccess },
            { "Tutorial/TutorialWidget_Finish", DialogPrefabs.TutorialFinish },
            { "Tutorial/Tutorial_BlinkSprite", DialogPrefabs.TutorialBlinkSprite },
            { "Tutorial/Tutorial_EventGuard", DialogPrefabs.TutorialEventGuard },
            { "UI Elements/RenderImageWindow", RenderPrefabs.RenderImageWindow },
            { "RenderAnimAxis", RenderPrefabs.RenderAnimAxis },
            { "RenderGround", RenderPrefabs.RenderGround },
            { "UI Elements/PopUpList/PopUpList", list => BuildModeMenubar.PopupList(list, null) },
            { "UI Elements/PopUpList/MenuItem_Style6", BuildModeMenubar.MenuItem },
            { "UI Elements/PopUpList/Separator", separator => separator.AddComponent<UIWidget>() },
            { "Dialogs/Collada_ExportDialog", RenderPrefabs.ColladaExportDialog },
            { "ExportAsLxfResultWindow", ExportPrefabs.ExportAsLxfResultWindow },
            { "UI Elements/PopUpList/MenuItem_Style1", BuildModeDialogs.MenuItemStyle1 },
            { "UI Elements/KeyboardShortcut/KeyboardShortcutHeaderItem", BuildModeDialogs.KeyboardShortcutHeaderItem },
            { "UI Elements/KeyboardShortcut/KeyboardShortcutFamilyItem", BuildModeDialogs.KeyboardShortcutFamilyItem },
            { "UI Elements/KeyboardShortcut/KeyboardShortcutItem", BuildModeDialogs.KeyboardShortcutItem },
            { "UI Elements/Table/Row", BuildModeDialogs.TableRow },
            { "ProgressCircular", BuildModeDialogs.ProgressCircular },
            { "UI Elements/Table/Cell_Header", BuildModeDialogs.TableCell<SBTable_CellHeader>() },
            { "UI Elements/Table/Cell_Text", BuildModeDialogs.TableCell<SBTable_Cell_Text>() },
            { "UI Elements/Table/Cell_CheckBox", InstructionModePageDesign.CheckBoxCell },
            { "UI Elements/PopUpList/PopUpListWithPanel", InstructionModePageDesign.PopUpListWithPanel },
            { "UI Elements/PopUpList/MenuItem_Style8", InstructionModePageDesign.MenuItemStyle8 },
            { "UI Elements/Table/Cell_Image", BuildModeDialogs.TableCell<SBTable_Cell_Image>() },
            { "UI Elements/Table/Cell_ForColorInModelInfo", BuildModeDialogs.TableCell<SBTable_Cell_ForColorInModelInfo>() },
            { "PartForImport", InstructionModeScene.Part },
            { "CenterOfMassPlane", plane => plane.AddComponent<MeshRenderer>().material = SceneBuilder.PlaceholderMaterial("CenterOfMassPlane") },
            { "UI Elements/UploadToMyBaseplateMessage", OnlinePrefabs.UploadToMyBaseplateMessage },
            { "Dialogs/NPSInvitationWindow", OnlinePrefabs.NPSInvitationWindow },
            { "UI Elements/BuildTogetherDialog", BuildTogetherPrefabs.BuildTogetherDialog },
            { "UI Elements/ChatIcon", BuildTogetherPrefabs.ChatIcon },
            { "UI Elements/ChatWindow", BuildTogetherPrefabs.ChatWindow },
            { "UI Elements/ChatMsg", BuildTogetherPrefabs.ChatMsg },
            { "UI Elements/Builder", BuildTogetherPrefabs.Builder },
            { "UI Elements/BuildTogetherDisconnectDialog", BuildTogetherPrefabs.DisconnectDialog },
            { "UI Elements/BuildTogetherDisconnectConfirmDialog", BuildTogetherPrefabs.DisconnectConfirmDialog },
        };

        /// <summary>Prefabs that scene objects and settings refer to by a field, by the field's setting name.</summary>
        public static readonly Dictionary<string, Action<GameObject>> ByField = new Dictionary<string, Action<GameObject>>(StringComparer.OrdinalIgnoreCase)
        {
            { "ShadowPanelPrefab", OverlayShadowPanelRoot },
            { "ShadowOverlayPanelPrefab", OverlayShadow },
            { "ViewRootPrefab", ViewRoot },
            { "ViewportPrefab", Viewport },
            { "OrientationCubePrefab", OrientationCube },
            { "RecentWidget", RecentWidget },
            { "YesNoDialogWithDontShowAgainCheckBoxPrefab", InstructionModeScene.YesNoDialogWithDontShowAgainCheckBox },
            { "PreferencesWindowPrefab", BuildModeDialogs.PreferencesWindow },
            { "ModelInfoWindowPrefab", BuildModeDialogs.ModelInfoWindow },
            { "AddToWantedListDialogPrefab", BuildModeDialogs.AddToWantedListDialog },
            { "Import3DModelDialogPrefab", ImportPrefabs.Import3DModelDialog },
            { "MosaicWindowPrefab", MosaicPrefabs.MosaicWindow },
            { "UploadToMyModelsDialogPrefab", OnlinePrefabs.UploadToMyModelsDialog },
            { "SketchfabLoginDialogPrefab", SharingPrefabs.SketchfabLoginDialog },
            { "SketchfabExporterDialogPrefab", SharingPrefabs.SketchfabExporterDialog },
            { "InsPageSetupDialogPrefab", InstructionModePageDesign.PageSetupDialog },
        };

        private static readonly UnityEngine.UIElements.PanelSettings s_PanelSettings = ScriptableObject.CreateInstance<UnityEngine.UIElements.PanelSettings>();

        /// <summary>The root of a UI Toolkit view: a document on the screen's panel, with its script.</summary>
        private static void ViewRoot(GameObject root)
        {
            var document = root.AddComponent<UnityEngine.UIElements.UIDocument>();
            document.panelSettings = s_PanelSettings;
            var script = root.AddComponent<Studio.UI.ViewRoot>();
            SceneBuilder.Set(script, "_uiDocument", document);
            root.AddComponent<BuildModeDialogs.SelectionSetsLog>();
            root.AddComponent<ExportPrefabs.ExportLxfmlPopupLog>();
        }

        /// <summary>A new object of that name under the parent, as the scenes and prefabs hold their parts.</summary>
        internal static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>The panel that holds the dialogs' shadows, stretched over the UI root.</summary>
        private static void OverlayShadowPanelRoot(GameObject root)
        {
            root.AddComponent<UIWidget>();
            SceneBuilder.FillSerializedFields(root.AddComponent<UI_Script.OverlayShadowPanelRoot>(), null);
        }

        /// <summary>The shadow behind a dialog: a panel whose sprite catches clicks.</summary>
        private static void OverlayShadow(GameObject root)
        {
            var panel = root.AddComponent<UIPanel>();
            var shadow = Child(root, "Shadow");
            var sprite = shadow.AddComponent<UISprite>();
            var listener = shadow.AddComponent<UIEventListener>();
            var script = root.AddComponent<UI_Script.OverlayShadow>();
            SceneBuilder.Set(script, "_uiPanel", panel);
            SceneBuilder.Set(script, "_shadow", sprite);
            SceneBuilder.Set(script, "_eventListenerShadow", listener);
        }

        /// <summary>A brick in the world: its script, its collider, the rigidbody a drawn part keeps and a mesh (filter and renderer) for each of its faces, low faces and edges.</summary>
        private static void Part(GameObject root)
        {
            var element = root.AddComponent<DrawableElement>();
            SceneBuilder.Set(element, "_meshCollider", root.AddComponent<MeshCollider>());
            root.AddComponent<Rigidbody>().isKinematic = true;
            foreach (var mesh in new[] { "Face", "FaceLow", "Edge", "ColoredFace", "ColoredFaceLow" })
            {
                var child = Child(root, mesh);
                var field = char.ToLowerInvariant(mesh[0]) + mesh.Substring(1);
                SceneBuilder.Set(element, $"_{field}MeshFilter", child.AddComponent<MeshFilter>());
                SceneBuilder.Set(element, $"_{field}MeshRenderer", child.AddComponent<MeshRenderer>());
            }
        }

        /// <summary>
        /// A 3D viewport as the viewports panel makes it: the widget (selection toggle, right-click
        /// menu and brick picking on it), its camera rig (the camera that orbits, fits the widget and
        /// draws the bounding boxes), the camera of the action palette, the camera menu, the resize
        /// bars, the border, the lock button, the area selection box, the orientation cube and the
        /// corners the camera is fitted between.
        /// </summary>
        private static void Viewport(GameObject root)
        {
            // The area that takes the mouse: a collider the widget keeps its size, on NGUI's layer.
            root.layer = LayerMask.NameToLayer("UI");
            root.AddComponent<BoxCollider>();
            root.AddComponent<UIWidget>().autoResizeBoxCollider = true;
            root.AddComponent<UIToggle>();
            BuildModeToolbars.ViewportMenu(root.AddComponent<SBPopupListRoot>());
            var brickControl = root.AddComponent<UI_Script.Viewport.Viewport_BrickControl>();
            CameraRig(root);

            Child(root, "ViewportCameraForActionPalette").AddComponent<Camera>();

            var menu = Child(root, "DropDownMenuForCamera");
            menu.AddComponent<UIWidget>();
            menu.AddComponent<UIToggle>();
            menu.AddComponent<SBPopupListRoot>();
            menu.AddComponent<DropDownList>();
            var control = Child(menu, "ViewportControl");
            control.AddComponent<UIWidget>();
            Child(control, "add").AddComponent<UIEventListener>();
            Child(control, "delete").AddComponent<UIEventListener>();
            control.AddComponent<ViewportControl>();

            foreach (var bar in new[] { "ResizeBar_Horizontal", "ResizeBar_Vertical" })
            {
                var resizeBar = Child(root, bar);
                resizeBar.AddComponent<UIWidget>();
                resizeBar.AddComponent<UIDragResize>();
            }
            Child(root, "Border").AddComponent<UISprite>();
            var lockButton = Child(root, "CameraLockButton");
            Child(lockButton, "icon").AddComponent<UISprite>();
            lockButton.AddComponent<SBButton>();
            Child(root, "Rotation Tool Panel");

            var cube = Child(root, "CameraOrientationCube");
            var cubeTexture = cube.AddComponent<UITexture>();
            // The cube takes clicks in the viewport's top right corner, its collider in front of the viewport's.
            cube.layer = root.layer;
            cube.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 4f);
            cubeTexture.autoResizeBoxCollider = true;
            cubeTexture.SetAnchor(root, 1f, -110, 1f, -110, 1f, -10, 1f, -10);
            var cubeView = cube.AddComponent<Studio.Presentation.UI.Views.CameraOrientationCubeViewComponent>();
            SceneBuilder.Set(cubeView, "_textureComponent", cubeTexture);

            var viewport = root.AddComponent<Script.UI_Script.Viewport.Viewport>();
            SceneBuilder.Set(viewport, "m_viewportBrickControl", brickControl);
            SceneBuilder.Set(viewport, "_cameraOrientationCubeViewComponent", cubeView);
        }

        /// <summary>
        /// A viewport's camera rig (the camera that orbits, fits the widget between its corners and
        /// draws the bounding boxes) and its area selection box.
        /// </summary>
        public static ViewportCameraRig CameraRig(GameObject root)
        {
            var rigObject = Child(root, "ViewportCamera");
            rigObject.AddComponent<Camera>();
            var uiViewport = rigObject.AddComponent<UIViewport>();
            uiViewport.topLeft = Corner(root, "TopLeft", 0f, 1f);
            uiViewport.bottomRight = Corner(root, "BottomRight", 1f, 0f);
            var orbitControl = rigObject.AddComponent<OrbitControl>();
            orbitControl.parentGO = root;
            var rig = rigObject.AddComponent<ViewportCameraRig>();
            SceneBuilder.Set(rig, "_orbitControl", orbitControl);
            SceneBuilder.Set(rig, "_uiViewport", uiViewport);
            SceneBuilder.Set(rig, "_boundingBoxDrawer", BoundingBoxDrawer(rigObject, "BoundingBoxDrawer"));
            SceneBuilder.Set(rig, "_thickBoundingBoxDrawer", BoundingBoxDrawer(rigObject, "ThickBoundingBoxDrawer"));
            Child(root, "AreaSelectionBox").AddComponent<UISprite>();
            return rig;
        }

        /// <summary>A point of the viewport's rectangle (relative x and y), kept there by its anchors.</summary>
        private static Transform Corner(GameObject viewport, string name, float x, float y)
        {
            var corner = Child(viewport, name).AddComponent<UIWidget>();
            corner.SetAnchor(viewport, x, 0, y, 0, x, 0, y, 0);
            return corner.transform;
        }

        private static BoundBoxes_drawLines BoundingBoxDrawer(GameObject rig, string name)
        {
            var drawer = Child(rig, name).AddComponent<BoundBoxes_drawLines>();
            SceneBuilder.FillSerializedFields(drawer, null);
            return drawer;
        }

        /// <summary>
        /// The orientation cube the viewports show: a cube (collider, mesh and one material a face,
        /// in the face order of its indices) and the camera in front of it that renders it.
        /// </summary>
        private static void OrientationCube(GameObject root)
        {
            var camera = Child(root, "Camera");
            camera.transform.localPosition = new Vector3(0f, 0f, -3f);
            var cameraComponent = camera.AddComponent<Camera>();
            var cube = Child(root, "Cube");
            var collider = cube.AddComponent<BoxCollider>();
            collider.size = Vector3.one;
            cube.AddComponent<MeshFilter>();
            var renderer = cube.AddComponent<MeshRenderer>();
            var faces = new[] { "Front", "Back", "Left", "Right", "Top", "Bottom" };
            var materials = new Material[faces.Length];
            var script = root.AddComponent<Studio.Presentation.Camera.OrientationCube>();
            for (var i = 0; i < faces.Length; i++)
            {
                materials[i] = SceneBuilder.PlaceholderMaterial(faces[i]);
                SceneBuilder.Set(script, $"_materialIndex{faces[i]}", i);
            }
            renderer.sharedMaterials = materials;
            SceneBuilder.Set(script, "_camera", cameraComponent);
            SceneBuilder.Set(script, "_cubeCollider", collider);
            SceneBuilder.Set(script, "_cubeTransform", cube.transform);
            SceneBuilder.Set(script, "_cubeRenderer", renderer);
        }

        /// <summary>
        /// The window of recently used parts: its widget, the close button, the drag bar, the three
        /// resize handles (each with its listener), the panel with the grid of tiles, and the tile.
        /// </summary>
        private static void RecentWidget(GameObject root)
        {
            var widget = root.AddComponent<UIWidget>();
            var closeListener = Child(root, "Close").AddComponent<UIEventListener>();
            var dragBar = Child(root, "DragBar");
            dragBar.AddComponent<UIEventListener>();
            var dragObject = dragBar.AddComponent<UIDragObject>();
            var container = Child(root, "Panel");
            // The panel clips to the window inside its frame (the 20 + 80 per column + 2 and 60 + 80 per row + 2
            // the window snaps to), so the grid gets a cell for each 80 pixels of it, not of the screen;
            // the grid's cells are 80 pixels apart and all counted, as the widget keeps a texture for each.
            var panel = container.AddComponent<UIPanel>();
            panel.clipping = UIPanel.Clipping.SoftClip;
            panel.SetAnchor(root, 10, 10, -12, -52);
            var grid = Child(container, "Grid").AddComponent<UIGrid>();
            grid.cellWidth = grid.cellHeight = 80f;
            grid.hideInactive = false;
            var script = root.AddComponent<Script.UI_Script.RecentWidget.RecentWidget>();
            foreach (var handle in new[] { "Corner", "Horizontal", "Vertical" })
            {
                var resize = Child(root, "Resize" + handle);
                resize.AddComponent<UIEventListener>();
                var dragResize = resize.AddComponent<UIDragResize>();
                dragResize.target = widget;
                SceneBuilder.Set(script, "_resize" + handle, dragResize);
            }
            SceneBuilder.Set(script, "_mainWidget", widget);
            SceneBuilder.Set(script, "_closeListener", closeListener);
            SceneBuilder.Set(script, "_dragObject", dragObject);
            SceneBuilder.Set(script, "_containerPanel", panel);
            SceneBuilder.Set(script, "_grid", grid);
            SceneBuilder.Set(script, "_texturePrefab", Resources.CreatePrefab("BrickTexture_Recent", RecentTile));
        }

        /// <summary>A tile of the recent parts: the part's picture (dragged into the world), its menu and the pin button.</summary>
        private static void RecentTile(GameObject root)
        {
            // On NGUI's layer with a collider of the tile's size, deep enough to stand in front of the
            // viewport under the floating window, so the mouse finds the tile and its pin.
            root.layer = LayerMask.NameToLayer("UI");
            root.AddComponent<UITexture>().autoResizeBoxCollider = true;
            root.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 4f);
            var menu = root.AddComponent<SBPopupListRoot>();
            menu.openOn = SBPopupListRoot.OpenOn.RightClick;
            menu.popUpListPrefabName = "UI Elements/PopUpList/PopUpForRecentlyUsedBricksWidget";
            root.AddComponent<DragDropBrick>();
            // The frame and background that the dragged copy hides.
            Child(root, "border").AddComponent<UIWidget>();
            Child(root, "background").AddComponent<UISprite>();
            // The pin in the tile's top right corner, in front of the tile.
            var pin = Child(root, "PinButton");
            pin.layer = root.layer;
            pin.transform.localPosition = new Vector3(30f, 30f, 0f);
            pin.AddComponent<BoxCollider>().size = new Vector3(16f, 16f, 8f);
            pin.AddComponent<UIEventListener>();
            var pinButton = pin.AddComponent<SBButton>();
            var tile = root.AddComponent<BrickTexture_Recent>();
            tile.m_PinButton = pinButton;
            SceneBuilder.Set(tile, "_popUpListRoot", menu);
        }

        /// <summary>The progress dialog: a blocking collider, and a panel with the texts, the bar and the close button.</summary>
        private static void ProgressBox(GameObject root)
        {
            root.AddComponent<BoxCollider>();
            var contents = Child(root, "Contents");
            contents.AddComponent<UIPanel>();
            Child(contents, "Text Information").AddComponent<UILabel>();
            Child(contents, "Number Info").AddComponent<UILabel>();
            Child(contents, "Progress Bar").AddComponent<UIProgressBar>();
            Child(contents, "Close").AddComponent<UIEventListener>();
            root.AddComponent<ProgressBox>();
        }
    }
}
