// The start's stand-in for the build-mode dialogs that bring a picture or a mesh into the model
// (the 3D model import dialog) and the preview part it draws: engine assets
// that are not shipped, built here with the parts the scripts look up.
using UnityEngine;

namespace Studio.Start
{
    public static class ImportPrefabs
    {
        /// <summary>The 3D model import dialog: its buttons, inputs, tabs and its preview camera.</summary>
        public static void Import3DModelDialog(GameObject root) => RenderPrefabs.Window<Import3DModelDialog>(root);
    }
}
