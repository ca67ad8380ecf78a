// The start's stand-in for the build-mode scene's connect-tool world (E11) and the connection-point
// marker prefabs ControlInfoPoint loads by path: the scene and prefab files are not shipped, so each is
// made here with just the components the scripts look up.
using UnityEngine;

namespace Studio.Start
{
    public static class BuildModeConnectTool
    {
        public static void Build()
        {
            // The markers' parent, which the scene's context injects.
            new GameObject("ConnectToolInfoWorld").AddComponent<ConnectToolInfoWorld>();
            foreach (var name in new[] { "Cube", "Sphere", "Cylinder", "Cylinder_Guide", "ThinCylinder" })
            {
                Prefabs.Built["ControlInfo/ControlPoint_" + name] = root => Marker(root, name);
            }
        }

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
