// The start's stand-in for the build-mode prefab of the flexible part's move tool: the prefab file is
// not shipped, so it is made here with just the children and components the tool looks up in it.
using System.Linq;
using Script.UI_Script.MoveTool;
using UnityEngine;

namespace Studio.Start
{
    public static class BuildModeFlexible
    {
        public static void Build()
        {
            Prefabs.ByField["MoveToolForFlexiblePartPrefab"] = MoveTool;
            EngineLoop.AfterLateUpdate -= LogHandles;
            EngineLoop.AfterLateUpdate += LogHandles;
        }

        /// <summary>
        /// The move tool of a flexible part's control point: its panel over the viewport, the lock
        /// button (sprite and tooltip) and the gizmo it places in the world (three sliders, three planes).
        /// </summary>
        private static void MoveTool(GameObject root)
        {
            var panel = root.AddComponent<UIPanel>();
            var lockButton = Prefabs.Child(root, "LockButton");
            lockButton.AddComponent<BoxCollider>();
            var tool = root.AddComponent<MoveToolForFlexiblePart>();
            SceneBuilder.Set(tool, "_uiPanel", panel);
            SceneBuilder.Set(tool, "_lockButton_GameObject", lockButton);
            SceneBuilder.Set(tool, "_lockButton_UIEventListener", lockButton.AddComponent<UIEventListener>());
            SceneBuilder.Set(tool, "_lockSprite", lockButton.AddComponent<UISprite>());
            SceneBuilder.Set(tool, "_lockTooltipText", lockButton.AddComponent<ToolTipText>());
            SceneBuilder.Set(tool, "_moveControlPrefab", Resources.CreatePrefab("MoveControlForFlexiblePart",
                control => BuildModePanels.Gizmo(control, "Slider_X", "Slider_Y", "Slider_Z", "Plane_XY", "Plane_YZ", "Plane_XZ")));
            SceneBuilder.FillSerializedFields(tool, null);
        }

        private static string s_LastHandles;

        /// <summary>
        /// The player's log of the flexible part being edited: each control point (head, segments,
        /// tail) at its place in the part and on the screen, where a drag takes it.
        /// </summary>
        private static void LogHandles()
        {
            var manipulator = FlexibleBrickManager.Instance?.ActiveFlexiblePartManipulator;
            if (manipulator?.FlexiblePartTransform == null || manipulator.Masses.Count == 0)
            {
                s_LastHandles = null;
                return;
            }
            var camera = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera;
            var handles = string.Join(", ", manipulator.Masses.Select((mass, i) =>
            {
                var screen = camera.WorldToScreenPoint(manipulator.FlexiblePartTransform.TransformPoint(mass.Pos));
                return $"{i} ({mass.Pos.x:0.0} {mass.Pos.y:0.0} {mass.Pos.z:0.0}) at {screen.x:0} {screen.y:0}";
            }));
            if (handles != s_LastHandles)
            {
                s_LastHandles = handles;
                Debug.Log($"[start] flexible part {manipulator.FlexiblePart.PartName}: control points {handles}");
            }
        }
    }
}
