// The start's stand-in for the building-together dialog (host and join tabs): an engine asset
// that is not shipped, built here with the parts its scripts find by name or hold in fields.
using UnityEngine;

namespace Studio.Start
{
    public static class BuildTogetherPrefabs
    {
        /// <summary>The dialog: its close button, drag handle, the host tab's inputs and buttons, the join tab's parts.</summary>
        public static void BuildTogetherDialog(GameObject root)
        {
            root.AddComponent<UIWidget>();
            root.AddComponent<UIDragObject>();
            root.tag = "PopUpDialog";
            DialogPrefabs.Add<UIButton>(root, "Title/Close");
            var host = DialogPrefabs.Add<UIWidget>(root, "Contents/Content_Host").gameObject;
            foreach (var part in new[] { "HostNameInputField", "PasswordInputField", "PortNumberInputField" })
            {
                DialogPrefabs.Add<UIInput>(host, part);
            }
            DialogPrefabs.Add<UIButton>(host, "Host");
            DialogPrefabs.Add<UIButton>(host, "Cancel");
            host.AddComponent<BuildTogetherTabBar_Host>();
            var join = DialogPrefabs.Add<UIWidget>(root, "Contents/Content_Join").gameObject;
            RenderPrefabs.Window<BuildTogetherTabBar_Join>(join);
            foreach (var tab in join.GetComponent<BuildTogetherTabBar_Join>().m_TabControl_Type.m_tabButtonList)
            {
                tab.gameObject.AddComponent<BoxCollider>();
            }
            root.AddComponent<BuildTogetherDialog>();
        }
    }
}
