// The start's stand-in for the engine's prefab asset of the message shown after an upload to My
// Studio: it holds just the children and components its script looks up (Find paths), and its root
// carries the event tag the message lets through while it is open.
using UnityEngine;

namespace Studio.Start
{
    public static class OnlinePrefabs
    {
        /// <summary>The message after an upload: its text, Okay (opens the model's edit page) and the close button.</summary>
        public static void UploadToMyBaseplateMessage(GameObject root)
        {
            root.tag = "PopUpDialog";
            root.AddComponent<UIWidget>();
            root.AddComponent<UIDragObject>();
            DialogPrefabs.Add<UILabel>(root, "Panel/Msg");
            DialogPrefabs.Add<UIEventListener>(root, "Panel/Title/Close");
            DialogPrefabs.Add<UISprite>(root, "Panel/Okay").gameObject.AddComponent<BoxCollider>();
            root.transform.Find("Panel/Okay").gameObject.AddComponent<UIButton>();
            root.AddComponent<UploadToMyModelsMessage>();
        }
    }
}
