// The start's stand-in for the build-mode scene's stability test results panel: the scene file is not
// shipped, so the panel is made here with just the children and components its script looks up.
using System.Linq;
using UnityEngine;

namespace Studio.Start
{
    public static class BuildModeStabilityTest
    {
        /// <summary>The panel's labels, each a child named after its field.</summary>
        private static readonly string[] Labels = { "ClutchPowerInfo", "ClutchPowerWarnings", "ClutchPowerCautions", "StablityInfo", "DetachedSections" };

        /// <summary>The tabs, by the test each runs: the stability test (0) and the detached sections (1).</summary>
        private static readonly string[] Tabs = { "Tab_StabilityTest", "Tab_DetachedSections" };

        /// <summary>The panel under the UI root, with its widget, labels, tabs and Close button, and its log.</summary>
        public static void Build(GameObject uiRoot)
        {
            var root = Prefabs.Child(uiRoot, "StablityTestResultIndicator");
            // Its fields are set before it wakes, as the scene's are.
            root.SetActive(false);
            var indicator = root.AddComponent<StablityTestResultIndicator>();
            indicator.m_Widget_MainWidget = root.AddComponent<UIWidget>();
            foreach (var name in Labels)
            {
                SceneBuilder.Set(indicator, "m_Label_" + name, Prefabs.Child(root, name).AddComponent<UILabel>());
            }
            indicator.m_TabControl = Prefabs.Child(root, "Tabs").AddComponent<SBTabControl>();
            foreach (var name in Tabs)
            {
                indicator.m_TabControl.m_tabButtonList.Add(BuildModeColorFinder.Button(indicator.m_TabControl.gameObject, name));
            }
            indicator.m_Button_Close = BuildModeColorFinder.Button(root, "Close");
            root.SetActive(true);
            new GameObject("StabilityTestLog").AddComponent<ResultLog>().Panel = indicator;
        }

        /// <summary>The player's log of the panel: hidden, or its active tab and labels, each time they change.</summary>
        private class ResultLog : MonoBehaviour
        {
            public StablityTestResultIndicator Panel;
            private string _shown = "hidden";

            private void Update()
            {
                var shown = !Panel.gameObject.activeSelf ? "hidden" : $"shown, tab {Panel.m_TabControl.ActivedTabIndex}: " + string.Join(", ", Panel.GetComponentsInChildren<UILabel>().Select(label => label.text));
                if (shown != _shown)
                {
                    _shown = shown;
                    Debug.Log("[start] stability test results " + shown);
                }
            }
        }
    }
}
