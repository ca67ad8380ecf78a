// The start's stand-in for the building-together dialogs (host and join tabs, the chat window and its
// icon, the disconnect dialog and its confirmation): engine assets that are not shipped, built here
// with the parts their scripts find by name or hold in fields.
using UnityEngine;

namespace Studio.Start
{
    public static class BuildTogetherPrefabs
    {
        /// <summary>A clickable button at that path: its sprite, collider and button.</summary>
        private static T Button<T>(GameObject root, string path) where T : Component
        {
            var button = DialogPrefabs.Add<UISprite>(root, path).gameObject;
            button.AddComponent<BoxCollider>();
            return button.AddComponent<T>();
        }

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
            var joinTab = join.GetComponent<BuildTogetherTabBar_Join>();
            foreach (var tab in joinTab.m_TabControl_Type.m_tabButtonList)
            {
                tab.gameObject.AddComponent<BoxCollider>();
            }
            // The list item of a host found on the local network: its name, clicked to fill the host id.
            Object.Destroy(joinTab.hostItemPref);
            joinTab.hostItemPref = Resources.CreatePrefab("HostItem", item =>
            {
                item.AddComponent<UIWidget>();
                item.AddComponent<BoxCollider>();
                DialogPrefabs.Add<UILabel>(item, "Text");
                item.AddComponent<SBMenuItem_Style3>();
            });
            // The warning is shown when a join fails.
            joinTab.m_Label_Warning.gameObject.SetActive(false);
            joinTab.m_Label_Warning.gameObject.AddComponent<WarningLog>();
            root.AddComponent<BuildTogetherDialog>();
        }

        /// <summary>The icon that opens the chat window (its sprite takes the click).</summary>
        public static void ChatIcon(GameObject root)
        {
            root.AddComponent<UIWidget>();
            DialogPrefabs.Add<UISprite>(root, "Panel/Sprite").gameObject.AddComponent<UIEventListener>();
            root.AddComponent<ChatPopUpIcon>();
            root.AddComponent<SessionLog>();
        }

        /// <summary>The chat window: title (drag handle, close), the builders' list, the messages, the input and Send.</summary>
        public static void ChatWindow(GameObject root)
        {
            root.AddComponent<UIWidget>();
            DialogPrefabs.Add<UIDragObject>(root, "Panel/Title");
            Button<SBButton>(root, "Panel/Title/Close");
            DialogPrefabs.Add<UIScrollView>(root, "Panel/BuilderList/Scroll View").horizontalScrollBar = DialogPrefabs.Add<UIScrollBar>(root, "Panel/BuilderList/ScrollBar");
            DialogPrefabs.Add<UIFlow>(root, "Panel/BuilderList/Scroll View/FlowLayout");
            DialogPrefabs.Add<UIEventListener>(root, "Panel/ChatMessageArea");
            DialogPrefabs.Add<UIScrollView>(root, "Panel/ChatMessageArea/Scroll View").verticalScrollBar = DialogPrefabs.Add<UIScrollBar>(root, "Panel/ChatMessageArea/ScrollBar");
            DialogPrefabs.Add<UIFlow>(root, "Panel/ChatMessageArea/Scroll View/FlowLayout");
            DialogPrefabs.Add<UIInput>(root, "Panel/MessageInputArea").label = DialogPrefabs.Add<UILabel>(root, "Panel/MessageInputArea/Panel/Label");
            root.AddComponent<global::ChatWindow>().m_Button_Send = Button<SBButton>(root, "Panel/Send");
        }

        /// <summary>A message of the chat: its header (builder and time) and text; the player's log shows it.</summary>
        public static void ChatMsg(GameObject root)
        {
            root.AddComponent<UIWidget>();
            DialogPrefabs.Add<UILabel>(root, "Header");
            DialogPrefabs.Add<UILabel>(root, "Msg");
            root.AddComponent<global::ChatMsg>();
            root.AddComponent<ChatLog>();
        }

        /// <summary>A builder's name tag in the chat window: its colour and name.</summary>
        public static void Builder(GameObject root)
        {
            root.AddComponent<UIWidget>();
            DialogPrefabs.Add<UISprite>(root, "ColorSprite");
            DialogPrefabs.Add<UILabel>(root, "NameLabel");
            root.AddComponent<global::Builder>();
            root.AddComponent<ChatLog>();
        }

        /// <summary>The session's dialog: its text, the address (copied by Copy to Clipboard), Disconnect, Cancel and close.</summary>
        public static void DisconnectDialog(GameObject root)
        {
            Dialog(root);
            DialogPrefabs.Add<UILabel>(root, "Text");
            DialogPrefabs.Add<UIInput>(root, "IPAddressInputField");
            Button<UIButton>(root, "Copy to Clipboard");
            root.AddComponent<BuildTogetherDisconnectDialog>();
            root.AddComponent<ChatLog>();
        }

        /// <summary>The confirmation of leaving: Disconnect, Cancel and close.</summary>
        public static void DisconnectConfirmDialog(GameObject root)
        {
            Dialog(root);
            root.AddComponent<BuildTogetherDisconnectConfirmDialog>();
        }

        private static void Dialog(GameObject root)
        {
            root.tag = "PopUpDialog";
            root.AddComponent<UIWidget>();
            root.AddComponent<UIDragObject>();
            DialogPrefabs.Add<UIEventListener>(root, "Title/Close");
            Button<UIButton>(root, "Disconnect");
            Button<UIButton>(root, "Cancel");
        }

        /// <summary>The player's log of the join tab's warning when it is shown.</summary>
        private class WarningLog : MonoBehaviour
        {
            private void OnEnable() => Debug.Log("[start] join: " + GetComponent<UILabel>().text);
        }

        /// <summary>The player's log of the session the chat icon stands for: its start and its end.</summary>
        private class SessionLog : MonoBehaviour
        {
            private void Start()
            {
                var manager = CollaborationManager.current;
                Debug.Log($"[start] building together: {(manager.mIsServer ? "hosting at " + manager.CachedHostAddress : "joined a host")}");
            }

            private void OnDestroy() => Debug.Log("[start] building together: session closed");
        }

        /// <summary>The player's log of what a chat message, a builder's tag or the session's dialog shows, once it is filled in.</summary>
        private class ChatLog : MonoBehaviour
        {
            private void Start()
            {
                var labels = GetComponentsInChildren<UILabel>();
                var input = GetComponentInChildren<UIInput>();
                Debug.Log(GetComponent<global::ChatMsg>() ? $"[start] chat: {labels[0].text}: {labels[1].text}"
                    : input ? $"[start] {name}: {labels[0].text} {input.value}"
                    : $"[start] builder in the session: {labels[0].text}");
            }
        }
    }
}
