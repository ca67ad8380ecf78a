// The start's stand-in for the build-mode dialogs of the model-sharing site (sign-in, upload):
// engine assets that are not shipped, built here with the parts their scripts find by name.
using UnityEngine;

namespace Studio.Start
{
    public static class SharingPrefabs
    {
        /// <summary>The sign-in dialog: user name, password, sign-in button, keep-me-signed-in box, error line, close.</summary>
        public static void SketchfabLoginDialog(GameObject root)
        {
            Dialog(root);
            DialogPrefabs.Add<UIInput>(root, "UsernameInputField");
            DialogPrefabs.Add<UIInput>(root, "PasswordInputField");
            DialogPrefabs.Add<UIButton>(root, "Login");
            DialogPrefabs.Add<SBButton>(root, "KeepMeLoggedInCheckBox");
            root.AddComponent<SketchfabLoginDialog>();
        }

        /// <summary>The upload dialog: signed-in line with sign-out, name, description, tags, draft box, upload, error line, close.</summary>
        public static void SketchfabExporterDialog(GameObject root)
        {
            Dialog(root);
            DialogPrefabs.Add<UILabel>(root, "LoggedInAs/Label");
            DialogPrefabs.Add<UIButton>(root, "LoggedInAs/LogOut");
            DialogPrefabs.Add<UIInput>(root, "ModelNameInputField");
            DialogPrefabs.Add<UIEventListener>(root, "DescInput/Input").gameObject.AddComponent<UIInput>();
            DialogPrefabs.Add<UIPanel>(root, "DescInput/Input/ScrollView").gameObject.AddComponent<UIScrollView>();
            DialogPrefabs.Add<UIFlow>(root, "DescInput/Input/ScrollView/FlowLayout");
            DialogPrefabs.Add<UILabel>(root, "DescInput/Input/ScrollView/FlowLayout/Label");
            DialogPrefabs.Add<UIInput>(root, "TagsInputField");
            DialogPrefabs.Add<SBButton>(root, "DraftCheckBox");
            DialogPrefabs.Add<UIButton>(root, "Upload");
            root.AddComponent<SketchfabExporterDialog>();
        }

        /// <summary>A dialog's root widget and tag, its error line with its sign, and the title's close button.</summary>
        private static void Dialog(GameObject root)
        {
            root.AddComponent<UIWidget>();
            root.tag = "PopUpDialog";
            DialogPrefabs.Add<UILabel>(root, "ErrorMsg");
            DialogPrefabs.Add<UISprite>(root, "ErrorMsg/Sign");
            DialogPrefabs.Add<UIEventListener>(root, "Title/Close");
        }
    }
}
