// The start's stand-in for the part thumbnail angle window's prefab (SetPartPreviewAngleWindow, an engine
// asset that is not shipped), which a palette tile's, a step's or a parts list's "Thumbnail angle" opens:
// built here with the parts its script is given by its serialized fields.
using UnityEngine;

namespace Studio.Start
{
    public static class ThumbnailAnglePrefabs
    {
        /// <summary>
        /// The thumbnail angle window: its close button, the parts' drop-down (its list, label and
        /// colour), the preview, the Default / Custom angle tabs, the X, Y and Z fields (each with its
        /// collider and label) with their flip buttons, and the Cancel and Save buttons.
        /// </summary>
        public static void SetPartPreviewAngleWindow(GameObject root)
        {
            root.AddComponent<UIWidget>();
            var window = root.AddComponent<PartsThumbnailAngleSettingWindow>();
            SceneBuilder.Set(window, "ButtonClose", Button(root, "Panel/Title/Close"));
            DialogPrefabs.Add<BoxCollider>(root, "Panel/Parts");
            SceneBuilder.Set(window, "PopUpListRoot_Parts", DialogPrefabs.Add<SBPopupListRoot>(root, "Panel/Parts"));
            var parts = DialogPrefabs.Add<DropDownList>(root, "Panel/Parts");
            parts.targetLabel = DialogPrefabs.Add<UILabel>(root, "Panel/Parts/Label");
            SceneBuilder.Set(window, "DropDownList_Parts", parts);
            SceneBuilder.Set(window, "ButtonColor_DropDownList_Parts", DialogPrefabs.Add<SBButtonColor>(root, "Panel/Parts"));
            SceneBuilder.Set(window, "Texture", DialogPrefabs.Add<UITexture>(root, "Panel/Texture"));
            var tabs = DialogPrefabs.Add<SBTabControl>(root, "Panel/Tabs");
            tabs.m_tabButtonList.Add(Button(root, "Panel/Tabs/Default"));
            tabs.m_tabButtonList.Add(Button(root, "Panel/Tabs/Custom"));
            SceneBuilder.Set(window, "TabControl", tabs);
            foreach (var axis in new[] { "X", "Y", "Z" })
            {
                SceneBuilder.Set(window, $"InputText{axis}Collider", DialogPrefabs.Add<BoxCollider>(root, $"Panel/{axis}"));
                var input = DialogPrefabs.Add<UIInput>(root, $"Panel/{axis}");
                input.label = DialogPrefabs.Add<UILabel>(root, $"Panel/{axis}/Label");
                SceneBuilder.Set(window, $"InputText{axis}", input);
                SceneBuilder.Set(window, $"FlipButton{axis}", Button(root, $"Panel/Flip{axis}"));
            }
            SceneBuilder.Set(window, "ButtonCancel", Button(root, "Panel/Cancel"));
            SceneBuilder.Set(window, "ButtonSave", Button(root, "Panel/Save"));
        }

        /// <summary>A button: its collider and the button.</summary>
        private static SBButton Button(GameObject root, string path)
        {
            DialogPrefabs.Add<BoxCollider>(root, path);
            return DialogPrefabs.Add<SBButton>(root, path);
        }
    }
}
