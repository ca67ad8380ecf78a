// The player's log of what the home screen shows (its open tab and the texts of that tab's shown
// elements: list items, labels, buttons), each time it changes, as a person reads the screen.
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.Start
{
    public class HomeScreenLog : MonoBehaviour
    {
        private string _shown;

        public static void Build()
        {
            new GameObject("HomeScreenLog").AddComponent<HomeScreenLog>();
        }

        private void Update()
        {
            var root = FindObjectsOfType<UIDocument>().Select(document => document.rootVisualElement?.Q("HomeScreen_HomeTab")?.parent)
                .FirstOrDefault(element => element != null && Shown(element));
            var shown = root == null ? "closed" : string.Join("; ", root.Query(className: null).ToList()
                .Where(tab => tab.name != null && tab.name.StartsWith("HomeScreen_") && tab.name.EndsWith("Tab") && !tab.ClassListContains(Studio.View.Dialogs.HomeScreenView.InactiveTabClass))
                .Select(tab => $"{tab.name}: " + string.Join(" | ", tab.Query<TextElement>().ToList()
                    .Where(text => !string.IsNullOrWhiteSpace(text.text) && Shown(text) && !(text is TextField)).Select(text => text.text.Trim()))));
            if (shown != _shown && (_shown != null || root != null))
            {
                _shown = shown;
                Debug.Log("[start] home screen " + shown);
            }
        }

        private static bool Shown(VisualElement element)
        {
            for (; element != null; element = element.parent)
            {
                if (element.style.display.value == DisplayStyle.None)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
