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
            "Ins_MenuHandler", "Ins_KeyboardShortCutManager",
        };

        /// <summary>A brick as instruction mode draws it: its script, its collider and a mesh (filter and renderer) for each of its faces, low faces and edges.</summary>
        public static void Part(GameObject root)
        {
            var element = root.AddComponent<Ins_DrawableElement>();
            SceneBuilder.Set(element, "_meshCollider", root.AddComponent<MeshCollider>());
            foreach (var mesh in new[] { "Face", "FaceLow", "Edge", "EdgeLow", "ColoredFace", "ColoredFaceLow" })
            {
                var child = Child(root, mesh);
                var field = char.ToLowerInvariant(mesh[0]) + mesh.Substring(1);
                SceneBuilder.Set(element, $"_{field}MeshFilter", child.AddComponent<MeshFilter>());
                SceneBuilder.Set(element, $"_{field}MeshRenderer", child.AddComponent<MeshRenderer>());
            }
        }

        /// <summary>
        /// The UI root's part of scene 2: the mode manager with the step editor and page design
        /// panels, the main menu with its exit button and mode tabs, the worlds of the step editor and
        /// the step previews, and the render world.
        /// </summary>
        public static void BuildUI(GameObject uiRoot, DataFolders folders)
        {
            var uiCamera = Child(uiRoot, "Camera_UI");
            uiCamera.AddComponent<Camera>();
            uiCamera.AddComponent<UICamera>();

            var stepEdit = Child(uiRoot, "StepEdit");
            stepEdit.AddComponent<UIWidget>();
            var stepEditor = stepEdit.AddComponent<Ins_StepEditor>();
            SceneBuilder.Set(stepEditor, "_boxHighlight", Child(stepEdit, "BoxHighlight").AddComponent<UIWidget>());
            var pageDesign = Child(uiRoot, "PageDesign");
            pageDesign.AddComponent<UIWidget>();

            var manager = Child(uiRoot, "InstructionModeUIManager").AddComponent<InstructionModeUIManager>();
            manager.StepEdit = stepEdit;
            manager.PageDesign = pageDesign;
            manager.PageDesignTabControl = TabControl(Child(pageDesign, "TabControl"), "Page", "Style");

            var menu = Child(uiRoot, "MainMenu");
            var mainMenu = menu.AddComponent<Ins_MainMenu>();
            SceneBuilder.Set(mainMenu, "m_TabControlForMode", TabControl(Child(menu, "Mode"), "Step Editor", "Page Design"));
            SceneBuilder.Set(mainMenu, "button_Exit", Button(menu, "Exit"));
            SceneBuilder.Set(mainMenu, "button_Undo", Button(menu, "Undo"));
            SceneBuilder.Set(mainMenu, "button_Redo", Button(menu, "Redo"));
            SceneBuilder.FillSerializedFields(mainMenu, folders);

            // The worlds that hold the bricks of the step being edited and of the step previews.
            new GameObject("GameWorldForStepEditor").AddComponent<Ins_GameWorldForStepEditor>().partPrefab = Resources.Load<GameObject>("InstructionMaker/PartForRenderStep");
            new GameObject("GameWorldForRenderStepPreview").AddComponent<Ins_GameWorldForRenderStepPreview>().partPrefab = Resources.Load<GameObject>("InstructionMaker/PartForRenderStepPreview");

            var world = new GameObject("RenderTextureWorld");
            var camera = Child(world, "Camera").AddComponent<Camera>();
            var renderWorld = world.AddComponent<RenderTextureWorld>();
            SceneBuilder.Set(renderWorld, "_camera", camera);
            var extension = world.AddComponent<Ins_RenderTextureWorldExtension>();
            SceneBuilder.Set(extension, "_renderTextureWorld", renderWorld);
            SceneBuilder.Set(extension, "_cameraForInstruction", Child(world, "CameraForInstruction").AddComponent<Camera>());
            SceneBuilder.FillSerializedFields(extension, folders);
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
            var button = Child(parent, name);
            button.AddComponent<BoxCollider>();
            return button.AddComponent<SBButton>();
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
