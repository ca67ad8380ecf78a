// The start's stand-in for the build-mode prefabs of the rotation tools and the palette of assembly
// and flexible parts: the prefab files are not shipped, so each is made here with just the children
// and components the program's scripts look up in it.
using System.Linq;
using Script.UI_Script.ActionPalette;
using UnityEngine;

namespace Studio.Start
{
    public static class BuildModeRotation
    {
        /// <summary>The prefabs the action-palette installer's fields name.</summary>
        public static void Build()
        {
            Prefabs.ByField["RotationToolPrefab"] = RotationTool;
            Prefabs.ByField["RotationToolSelectablePrefab"] = RotationToolSelectable;
            Prefabs.ByField["ActionPaletteForAssemblyAndFlexibleElementPrefab"] = AssemblyAndFlexiblePalette;
            Script.UI_Script.RotationTool.RotationTool.Instantiated -= LogTool;
            Script.UI_Script.RotationTool.RotationTool.Instantiated += LogTool;
        }

        /// <summary>
        /// The rotation tool of the parts: the hinge, assembly and flexible buttons over the
        /// viewport, the typed angle, the collision preventer, and its gizmo in the world (the
        /// control and one arrow per axis).
        /// </summary>
        private static void RotationTool(GameObject root)
        {
            root.AddComponent<UIPanel>();
            var tool = root.AddComponent<Script.UI_Script.RotationTool.RotationTool>();
            foreach (var name in new[] { "hinge", "assembly", "flexible" })
            {
                SceneBuilder.Set(tool, $"_{name}Button_Go", Button(root, char.ToUpperInvariant(name[0]) + name.Substring(1) + "Button"));
            }
            SceneBuilder.Set(tool, "_degreeInputField_Tr", Input(root, "InputTextField").transform);
            SceneBuilder.Set(tool, "_collisionPreventerRotation", root.AddComponent<CollisionPreventerRotation>());
            SceneBuilder.Set(tool, "_rotationArrowPrefab", Resources.CreatePrefab("RotationArrow", Arrow));
            SceneBuilder.Set(tool, "_rotationToolControlPrefab", Resources.CreatePrefab("RotationToolControl", Control));
            SceneBuilder.FillSerializedFields(tool, null);
        }

        /// <summary>The rotation tool of a selected image: its confirm button, the typed angle and the same gizmo.</summary>
        private static void RotationToolSelectable(GameObject root)
        {
            root.AddComponent<UIPanel>();
            Button(root, "Rotation").AddComponent<UISprite>();
            Input(root, "InputTextField");
            var tool = root.AddComponent<global::RotationToolSelectable>();
            SceneBuilder.Set(tool, "_arrowPrefab", Resources.CreatePrefab("RotationArrow", Arrow));
            SceneBuilder.Set(tool, "_controlPrefab", Resources.CreatePrefab("RotationToolControl", Control));
            SceneBuilder.FillSerializedFields(tool, null);
        }

        /// <summary>The palette of a selected assembly or flexible part: its two buttons.</summary>
        private static void AssemblyAndFlexiblePalette(GameObject root)
        {
            root.AddComponent<UIPanel>();
            var palette = root.AddComponent<ActionPaletteForAssemblyAndFlexibleElement>();
            foreach (var name in new[] { "Assembly", "Flexible" })
            {
                var button = Button(root, name + "Button");
                SceneBuilder.Set(palette, $"_{name.ToLowerInvariant()}Button_GameObject", button);
                SceneBuilder.Set(palette, $"_{name.ToLowerInvariant()}Button_UIEventListener", button.GetComponent<UIEventListener>());
            }
        }

        private static GameObject Button(GameObject parent, string name)
        {
            var button = Prefabs.Child(parent, name);
            button.AddComponent<BoxCollider>();
            button.AddComponent<UIEventListener>();
            return button;
        }

        /// <summary>A typed field: its label and the collider a click selects it by.</summary>
        private static GameObject Input(GameObject parent, string name)
        {
            var field = Prefabs.Child(parent, name);
            field.AddComponent<UIWidget>();
            field.AddComponent<BoxCollider>();
            field.AddComponent<UIInput>().label = Prefabs.Child(field, "Label").AddComponent<UILabel>();
            return field;
        }

        /// <summary>
        /// The gizmo's centre, the circle of the angle with its bar, and the rings a drag turns by
        /// (by 1, 5 or 90 degrees), on the action palette's layer where the tool's ray looks.
        /// </summary>
        private static void Control(GameObject root)
        {
            Handle(root, "CenterCube", new Vector3(1f, 1f, 1f)).AddComponent<BoxCollider>();
            Handle(Handle(root, "Circle", Vector3.zero), "InnerCircle", Vector3.zero);
            Handle(root, "CurrentDegree_Bar", Vector3.zero);
            var ring = Handle(root, "DraggingRegionForRotation", Vector3.zero);
            ring.AddComponent<BoxCollider>().size = new Vector3(12f, 0.1f, 12f);
            Handle(ring, "DraggingRegionForRotation 5", Vector3.zero).AddComponent<BoxCollider>().size = new Vector3(8f, 0.2f, 8f);
            Handle(ring, "DraggingRegionForRotation 22.5", Vector3.zero).AddComponent<BoxCollider>().size = new Vector3(4f, 0.3f, 4f);
        }

        /// <summary>
        /// An axis arrow: its two ends turn the parts clockwise and counter-clockwise, its middle
        /// opens the circle of the angle; each a mesh collider two levels below the arrow.
        /// </summary>
        private static void Arrow(GameObject root)
        {
            foreach (var (name, x) in new[] { ("rotation_CW", 6f), ("rotation_CCW", -6f), ("rotation", 0f) })
            {
                var end = Prefabs.Child(root, name);
                end.transform.localPosition = new Vector3(x, 0f, 0f);
                Handle(end, "Arrow", new Vector3(2f, 2f, 2f)).AddComponent<MeshCollider>();
            }
        }

        /// <summary>A part of the gizmo: a box of that half size (none for a drawn-only part), drawn with a blank material.</summary>
        private static GameObject Handle(GameObject parent, string name, Vector3 half)
        {
            var handle = Prefabs.Child(parent, name);
            handle.layer = LayerMask.NameToLayer("ActionPalette");
            if (half != Vector3.zero)
            {
                var mesh = new Mesh { name = name };
                mesh.vertices = Enumerable.Range(0, 8).Select(i => Vector3.Scale(half, new Vector3(i & 1, (i >> 1) & 1, i >> 2) * 2f - Vector3.one)).ToArray();
                mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
                handle.AddComponent<MeshFilter>().sharedMesh = mesh;
            }
            handle.AddComponent<MeshRenderer>().sharedMaterial = SceneBuilder.PlaceholderMaterial(name);
            handle.AddComponent<ToolTipText>();
            return handle;
        }

        /// <summary>The log shows where an opened rotation tool's arrow ends are on the screen, to be clicked.</summary>
        private static void LogTool(Script.UI_Script.RotationTool.RotationTool tool)
        {
            var camera = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera;
            var arrows = tool.rotate_TrList.Select((arrow, i) => $"arrow {i}: " + string.Join(", ",
                arrow.GetComponentsInChildren<MeshCollider>(true).Select(c => $"{c.transform.parent.name} at {Screen(camera, c.transform.position)}")));
            var part = (tool.TargetConn?.ParentTransformable as LDrawPart)?.PartName;
            Debug.Log($"[start] rotation tool on {part} ({(tool.IsForHingeTool ? "hinge" : "free")}): {string.Join("; ", arrows)}");
        }

        private static string Screen(Camera camera, Vector3 position)
        {
            var point = camera.WorldToScreenPoint(position);
            return $"{point.x:0} {point.y:0}";
        }
    }
}
