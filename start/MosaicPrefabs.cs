// The start's stand-in for the mosaic window's prefab (an engine asset that is not shipped): its
// panels, buttons and drop-downs, the recent pictures' list with its "new" tile and its picture
// tile, built here with the parts the scripts look up.
using System.Linq;
using UnityEngine;

namespace Studio.Start
{
    public static class MosaicPrefabs
    {
        /// <summary>
        /// The mosaic window: its panels with their buttons and drop-downs, the recent pictures'
        /// list with its "new" tile and its picture tile (a label, a thumbnail and its menu).
        /// </summary>
        public static void MosaicWindow(GameObject root)
        {
            RenderPrefabs.Window<MosaicWindow>(root);
            // The prefab names no picture to open at once: the window's opener sets one.
            root.GetComponent<MosaicWindow>().forceToOpenFile = null;
            // The on/off settings (base, baseplate, optimisation): each shows the button of its state
            // (On for true, Off for false), and a click on it flips the setting.
            foreach (var properties in root.GetComponentsInChildren<Mosaic_Properties_Mosaic>(true))
            {
                foreach (var toggle in new[] { properties.m_TabControl_GenerateABase, properties.m_TabControl_UseBasePlateIfPossible, properties.m_TabControl_BrickOptimization })
                {
                    foreach (var state in new[] { "On", "Off" })
                    {
                        var button = Prefabs.Child(toggle.gameObject, state);
                        button.AddComponent<UIWidget>();
                        button.AddComponent<SBButton>();
                        toggle.m_ContentList.Add(button);
                    }
                }
            }
            var left = root.GetComponent<MosaicWindow>().m_leftPanlel;
            left.PreFab_New.AddComponent<UIWidget>();
            left.PreFab_New.AddComponent<UIEventListener>();
            var image = left.PreFab_Image;
            image.AddComponent<UIWidget>();
            image.AddComponent<UIEventListener>();
            image.AddComponent<SBPopupListRoot>();
            var item = image.AddComponent<Mosaic_LeftPanel_ImageItem>();
            item.m_UILabel_label = Prefabs.Child(image, "Label").AddComponent<UILabel>();
            Prefabs.Child(image, "Texture").AddComponent<UITexture>();
            item.m_GameObject_Highlight = Prefabs.Child(image, "Highlight");
            item.m_GameObject_Highlight.SetActive(false);
            UnityEngine.EngineLoop.AfterLateUpdate -= Log;
            UnityEngine.EngineLoop.AfterLateUpdate += Log;
        }

        private static string s_LastLog;

        /// <summary>The player's log of the open mosaic window: its picture tiles (* the one open), its settings and its price.</summary>
        private static void Log()
        {
            var window = global::MosaicWindow.Current;
            if (!window || !window.IsStarted)
            {
                if (s_LastLog != null && !window)
                {
                    s_LastLog = null;
                    Debug.Log("[start] mosaic window closed");
                }
                return;
            }
            var tiles = window.m_leftPanlel.m_flowLayout.GetComponentsInChildren<Mosaic_LeftPanel_ImageItem>()
                .Select(tile => tile.m_UILabel_label.text + (tile.m_GameObject_Highlight.activeSelf ? "*" : ""));
            var config = window.m_lastOpenedMosaicConfig;
            var settings = config == null ? "no picture" : $"{config.Width} x {config.Height} {config.BrickType}, base {config.GenerateABase}, baseplate {config.UseBaseplate}";
            var text = $"[start] mosaic window: pictures {string.Join(", ", tiles)}; {settings}; price {(window.m_UILabel_PriceInfo.enabled ? window.m_UILabel_PriceInfo.text : "hidden")}";
            if (text != s_LastLog)
            {
                s_LastLog = text;
                Debug.Log(text);
            }
        }
    }
}
