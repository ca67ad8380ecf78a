// The start's stand-in for the build-mode dialogs that bring a picture or a mesh into the model
// (the mosaic window, the 3D model import dialog) and the preview part it draws: engine assets
// that are not shipped, built here with the parts the scripts look up.
using UnityEngine;

namespace Studio.Start
{
    public static class ImportPrefabs
    {
        /// <summary>The 3D model import dialog: its buttons, inputs, tabs and its preview camera.</summary>
        public static void Import3DModelDialog(GameObject root) => RenderPrefabs.Window<Import3DModelDialog>(root);

        /// <summary>
        /// The mosaic window: its panels with their buttons and drop-downs, the recent pictures'
        /// list with its "new" tile and its picture tile (a label and a thumbnail).
        /// </summary>
        public static void MosaicWindow(GameObject root)
        {
            RenderPrefabs.Window<MosaicWindow>(root);
            var left = root.GetComponent<MosaicWindow>().m_leftPanlel;
            left.PreFab_New.AddComponent<UIWidget>();
            left.PreFab_New.AddComponent<UIEventListener>();
            var image = left.PreFab_Image;
            image.AddComponent<UIWidget>();
            image.AddComponent<UIEventListener>();
            var item = image.AddComponent<Mosaic_LeftPanel_ImageItem>();
            item.m_UILabel_label = Prefabs.Child(image, "Label").AddComponent<UILabel>();
            Prefabs.Child(image, "Texture").AddComponent<UITexture>();
            item.m_GameObject_Highlight = Prefabs.Child(image, "Highlight");
        }
    }
}
