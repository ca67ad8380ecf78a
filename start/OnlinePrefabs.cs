// The start's stand-in for the engine's prefab assets of the online dialogs of build mode (upload to
// My Studio, its spinner and success message, add to wanted list): each holds just the children and
// components its script looks up (serialized fields, Find paths), and its root carries the event tag
// the dialog lets through while it is open.
using UnityEngine;

namespace Studio.Start
{
    public static class OnlinePrefabs
    {
        /// <summary>A clickable button at that path: its sprite, collider and button.</summary>
        private static T Button<T>(GameObject root, string path) where T : Component
        {
            var button = DialogPrefabs.Add<UISprite>(root, path).gameObject;
            button.AddComponent<BoxCollider>();
            return button.AddComponent<T>();
        }

        /// <summary>The spinner shown while an upload runs: its turning sprite and its text.</summary>
        public static void ProgressCircular(GameObject root)
        {
            root.AddComponent<UIWidget>();
            DialogPrefabs.Add<UISprite>(root, "circular");
            DialogPrefabs.Add<UILabel>(root, "text");
            root.AddComponent<global::ProgressCircular>();
        }

        /// <summary>The upload dialog: the model's name, Upload, Cancel and the close button.</summary>
        public static void UploadToMyModelsDialog(GameObject root)
        {
            root.tag = "PopUpDialog";
            var script = root.AddComponent<global::UploadToMyModelsDialog>();
            SceneBuilder.Set(script, "_widgetMain", root.AddComponent<UIWidget>());
            SceneBuilder.Set(script, "_uidragObject", root.AddComponent<UIDragObject>());
            SceneBuilder.Set(script, "_eventListenerClose", DialogPrefabs.Add<UIEventListener>(root, "Panel/Title/Close"));
            var name = Button<UIInput>(root, "Panel/ModelName");
            name.label = DialogPrefabs.Add<UILabel>(root, "Panel/ModelName/Label");
            SceneBuilder.Set(script, "_nameTextInput", name);
            SceneBuilder.Set(script, "_uploadButton", Button<UIButton>(root, "Panel/Upload"));
            SceneBuilder.Set(script, "_cancelButton", Button<UIButton>(root, "Panel/Cancel"));
        }

        /// <summary>The message after an upload: its text, Okay (opens the model's edit page) and the close button.</summary>
        public static void UploadToMyBaseplateMessage(GameObject root)
        {
            root.tag = "PopUpDialog";
            root.AddComponent<UIWidget>();
            root.AddComponent<UIDragObject>();
            DialogPrefabs.Add<UILabel>(root, "Panel/Msg");
            DialogPrefabs.Add<UIEventListener>(root, "Panel/Title/Close");
            Button<UIButton>(root, "Panel/Okay");
            root.AddComponent<UploadToMyModelsMessage>();
        }

        /// <summary>The wanted-list dialog: its three choices, Proceed, Cancel and the close button.</summary>
        public static void AddToWantedListDialog(GameObject root)
        {
            root.tag = "PopUpDialog";
            var script = root.AddComponent<global::AddToWantedListDialog>();
            SceneBuilder.Set(script, "_widgetMain", root.AddComponent<UIWidget>());
            root.AddComponent<UIDragObject>();
            SceneBuilder.Set(script, "_panelMain", DialogPrefabs.Add<UIPanel>(root, "Panel"));
            SceneBuilder.Set(script, "_eventListenerClose", DialogPrefabs.Add<UIEventListener>(root, "Panel/Title/Close"));
            SceneBuilder.Set(script, "_buttonAllParts", Button<SBButton>(root, "Panel/AllParts"));
            SceneBuilder.Set(script, "_buttonSelectedPartsOnly", Button<SBButton>(root, "Panel/SelectedPartsOnly"));
            SceneBuilder.Set(script, "_buttonPartsNotInSelectedPalette", Button<SBButton>(root, "Panel/PartsNotInSelectedPalette"));
            SceneBuilder.Set(script, "_buttonProceed", Button<SBButton>(root, "Panel/Proceed"));
            SceneBuilder.Set(script, "_buttonCancel", Button<SBButton>(root, "Panel/Cancel"));
        }
    }
}
