// The start's stand-in for the build-mode scene's connect-tool world, the connection-point
// marker prefabs ControlInfoPoint loads by path, and the viewport menu's Align and Orientation
// submenus: the scene and prefab files are not shipped, so each is made here with just the
// children and components the scripts look up.
using UnityEngine;

namespace Studio.Start
{
    public static class BuildModeEditTools
    {
        public static void Build()
        {
            // The markers' parent, which the scene's context injects.
            new GameObject("ConnectToolInfoWorld").AddComponent<ConnectToolInfoWorld>();
            foreach (var name in new[] { "Cube", "Sphere", "Cylinder", "Cylinder_Guide", "ThinCylinder" })
            {
                Prefabs.Built["ControlInfo/ControlPoint_" + name] = root => Marker(root, name);
            }
            // The viewport menu's submenus, whose chosen item the viewport dispatches with its menu's label.
            foreach (var (menu, items) in SubMenus)
            {
                Prefabs.Built[SubMenu + menu] = list =>
                {
                    var flow = BuildModeToolbars.ViewportMenuList(list);
                    foreach (var item in items)
                    {
                        BuildModeToolbars.MenuItem(flow, item);
                    }
                };
            }
        }

        public const string SubMenu = "UI Elements/PopUpList/PopUpForViewport_";

        /// <summary>The viewport menu's items that open a submenu, and the submenu's items ("object name=label").</summary>
        public static readonly (string Menu, string[] Items)[] SubMenus =
        {
            ("Align", new[] { "Left", "Right", "Front", "Back", "Top", "Bottom" }),
            ("Orientation", new[] { "Rotate CW", "Rotate CCW", "Flip 90=Flip 90'", "Flip -90=Flip -90'" }),
        };

        /// <summary>A marker: its renderer and the point script with its two placeholder materials.</summary>
        private static void Marker(GameObject root, string name)
        {
            var point = root.AddComponent<ControlInfoPoint>();
            SceneBuilder.Set(point, "_meshRenderer", root.AddComponent<MeshRenderer>());
            point.defaultMaterial = SceneBuilder.PlaceholderMaterial("ControlPoint_" + name);
            point.highlightMaterial = SceneBuilder.PlaceholderMaterial("ControlPoint_" + name + "_Highlight");
        }
    }
}
