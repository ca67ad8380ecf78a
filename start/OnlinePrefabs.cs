// The start's stand-in for the engine's prefab assets of the online dialogs of build mode (upload to
// My Studio and its success message, the survey invitation): each holds just the children and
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

        /// <summary>The satisfaction survey's invitation at exit: Yes (opens the survey), No and the close button.</summary>
        public static void NPSInvitationWindow(GameObject root)
        {
            root.tag = "PopUpMessage";
            root.AddComponent<UIWidget>();
            root.AddComponent<UIDragObject>();
            DialogPrefabs.Add<UIPanel>(root, "Panel");
            DialogPrefabs.Add<UIEventListener>(root, "Panel/Title/Close");
            Button<UIButton>(root, "Panel/Yes");
            Button<UIButton>(root, "Panel/No");
            root.AddComponent<NPSSurveyInvitationWindow>();
        }
    }
}
