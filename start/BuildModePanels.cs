// The start's stand-in for the build-mode scene's action-palette tools, side panels and validators:
// the scene and prefab files are not shipped, so each object is made here with just the children and
// components the program's scripts look up in it.
using Script.UI_Script.MoveTool;
using UnityEngine;

namespace Studio.Start
{
    public static class BuildModePanels
    {
        /// <summary>This area's scene objects under the UI root, and the prefabs the installers' fields name.</summary>
        public static void Build(GameObject uiRoot)
        {
            Prefabs.ByField["TranslationToolPrefab"] = MoveTool;
            Prefabs.Built["UI Elements/LinkSubModelsWindow"] = LinkSubModelsWindow;
        }

        /// <summary>
        /// The window that asks which of the selected submodels the others are linked to: the
        /// drop-down of the submodels, Okay, Cancel and the title's close button; it is dragged by
        /// its widget.
        /// </summary>
        private static void LinkSubModelsWindow(GameObject root)
        {
            // While it is open, clicks pass only to objects of its tag.
            root.tag = "PopUpMessage";
            root.AddComponent<UIWidget>();
            root.AddComponent<UIDragObject>();
            var panel = Prefabs.Child(root, "Panel");
            foreach (var name in new[] { "Okay", "Cancel" })
            {
                var button = Prefabs.Child(panel, name);
                button.AddComponent<BoxCollider>();
                button.AddComponent<UIButton>();
            }
            var close = Prefabs.Child(Prefabs.Child(panel, "Title"), "Close");
            close.AddComponent<BoxCollider>();
            close.AddComponent<UIEventListener>();
            var dropDown = Prefabs.Child(panel, "DropDownMenu");
            dropDown.AddComponent<BoxCollider>();
            dropDown.AddComponent<SBPopupListRoot>();
            dropDown.AddComponent<DropDownList>().targetLabel = Prefabs.Child(dropDown, "name").AddComponent<UILabel>();
            root.AddComponent<LinkSubModelWindow>();
        }

        /// <summary>
        /// The right side panel (made after the colour palette and the step list it holds): its
        /// widget on the screen's right edge, the bar that resizes it and the flow of the colour
        /// palette above the step list, which collapses to its title.
        /// </summary>
        public static void SidePanels(GameObject uiRoot)
        {
            var panel = Prefabs.Child(uiRoot, "RightPanel");
            var widget = panel.AddComponent<UIWidget>();
            widget.SetAnchor(uiRoot, 1f, -300, 0f, 0, 1f, 0, 1f, 0);
            var resizeBar = Prefabs.Child(panel, "resizeBar");
            resizeBar.AddComponent<UIWidget>();
            resizeBar.AddComponent<BoxCollider>();
            resizeBar.AddComponent<UIDragResize>().target = widget;
            var flow = Prefabs.Child(panel, "FlowLayout");
            flow.AddComponent<UIFlow>();
            foreach (var name in new[] { "ColorPalette(CP)", "StepList" })
            {
                uiRoot.transform.Find(name).SetParent(flow.transform, false);
            }
            var stepList = flow.transform.Find("StepList").gameObject;
            stepList.AddComponent<UIWidget>();
            var collapsable = stepList.AddComponent<CollapsableWidget>();
            collapsable.goTitle = Prefabs.Child(stepList, "Title");
            collapsable.goTitle.AddComponent<UIWidget>();
            collapsable.goContainer = stepList.transform.Find("Container").gameObject;
            panel.AddComponent<RightPanelWidget>();

            // The several-submodels view's buttons, named for their clicks (release, link, ...).
            var submodels = uiRoot.GetComponentInChildren<BrickInfo_MultipleSubmodelsSelection>(true);
            submodels.btnCreateIntoSubmodel.name = "Create";
            submodels.btnReleaseSubmodels.name = "Release";
            submodels.btnLinkSubmodels.name = "Link";
            submodels.btnMirroredCopy.name = "MirroredCopy";
        }

        /// <summary>
        /// The move tool of the action palette: its panel over the viewport, the typed coordinate
        /// fields (X, Y, Z), the collision preventer and the gizmo it places in the world.
        /// </summary>
        public static void MoveTool(GameObject root)
        {
            var panel = root.AddComponent<UIPanel>();
            var coordination = Prefabs.Child(root, "Coordination");
            coordination.AddComponent<UIWidget>();
            var preventer = root.AddComponent<CollisionPreventerMove>();
            var tool = root.AddComponent<Script.UI_Script.MoveTool.MoveTool>();
            SceneBuilder.Set(tool, "_uiPanel", panel);
            SceneBuilder.Set(tool, "collisionPreventerMove", preventer);
            SceneBuilder.Set(tool, "_coordination_Tr", coordination.transform);
            foreach (var axis in new[] { "X", "Y", "Z" })
            {
                SceneBuilder.Set(tool, "_coordinationInput" + axis, Input(coordination, axis));
            }
            SceneBuilder.Set(tool, "_moveControlPrefab", Resources.CreatePrefab("MoveControl", control => Gizmo(control, "CenterCube", "Slider_X", "Slider_Y", "Slider_Z")));
            SceneBuilder.FillSerializedFields(tool, null);
        }

        /// <summary>A typed field: its label and the collider a click selects it by.</summary>
        private static UIInput Input(GameObject parent, string name)
        {
            var field = Prefabs.Child(parent, name);
            field.AddComponent<UIWidget>();
            field.AddComponent<BoxCollider>();
            var input = field.AddComponent<UIInput>();
            input.label = Prefabs.Child(field, "Label").AddComponent<UILabel>();
            return input;
        }

        /// <summary>
        /// A tool's gizmo in the world: each handle a mesh with a collider on the action palette's
        /// layer, where the tool's ray looks for it (a slider along its local up).
        /// </summary>
        public static void Gizmo(GameObject root, params string[] handles)
        {
            var layer = LayerMask.NameToLayer("ActionPalette");
            foreach (var name in handles)
            {
                var handle = Prefabs.Child(root, name);
                handle.layer = layer;
                handle.AddComponent<MeshFilter>();
                handle.AddComponent<MeshRenderer>().sharedMaterial = SceneBuilder.PlaceholderMaterial(name);
                var collider = handle.AddComponent<BoxCollider>();
                collider.size = name.StartsWith("Slider") ? new Vector3(4f, 40f, 4f) : new Vector3(2f, 2f, 2f);
                collider.center = name.StartsWith("Slider") ? new Vector3(0f, 20f, 0f) : Vector3.zero;
                handle.AddComponent<ToolTipText>();
            }
        }
    }
}
