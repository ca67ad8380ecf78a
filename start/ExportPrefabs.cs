// The start's stand-in for the engine's prefab asset of the LXF export's result window (resources
// path "ExportAsLxfResultWindow"), holding just the children and components its scripts look up,
// and the player's logs of that window and of the LXFML export popup's choices.
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using static Studio.Start.DialogPrefabs;

namespace Studio.Start
{
    public static class ExportPrefabs
    {
        /// <summary>
        /// The result window: its widget, the title (drag handle, close button), the error label, the
        /// table of the parts left out (its widget is anchored to the window's rows), Okay and Export As TSV.
        /// </summary>
        public static void ExportAsLxfResultWindow(GameObject root)
        {
            root.AddComponent<UIWidget>();
            var window = root.AddComponent<ExportAsLxfResultWindow>();
            Add<UIDragObject>(root, "Title");
            window.m_CloseButton = Add<UIButton>(root, "Title/CloseButton");
            window.m_resultError = Add<UILabel>(root, "ResultError");
            Add<UIWidget>(root, "Table");
            window.m_resultTable = BuildModeDialogs.Table(root, "Table").gameObject.AddComponent<ExportAsLxfResult_ResultError>();
            window.m_OkayButton = Add<UIButton>(root, "Okay");
            window.m_ExportAsTSV = Add<UIButton>(root, "ExportAsTSV");
            root.AddComponent<ResultLog>();
        }

        /// <summary>The player's log of the result window's message and table rows, each time they change.</summary>
        private class ResultLog : MonoBehaviour
        {
            private string _shown;

            private void Update()
            {
                var rows = GetComponentsInChildren<SBTable_Row>().Select(row =>
                    string.Join(" | ", row.GetComponentsInChildren<UILabel>().Select(label => label.text).Where(text => !string.IsNullOrEmpty(text))));
                var shown = $"{GetComponent<ExportAsLxfResultWindow>().m_resultError.text} {string.Join("; ", rows)}";
                if (shown != _shown)
                {
                    _shown = shown;
                    Debug.Log("[start] LXF export result: " + shown);
                }
            }

            private void OnDestroy() => Debug.Log("[start] LXF export result closed");
        }

        /// <summary>The player's log of the choices the LXFML export popup of a view offers, when it is shown.</summary>
        public class ExportLxfmlPopupLog : MonoBehaviour
        {
            private string _shown;

            private void Update()
            {
                var group = GetComponent<UIDocument>()?.rootVisualElement?.Q<RadioButtonGroup>("VersionRadioButtonGroup");
                if (group == null)
                {
                    return;
                }
                var shown = string.Join(", ", group.choices.Select((choice, index) => index == group.value ? choice + " (selected)" : choice));
                if (shown != _shown)
                {
                    _shown = shown;
                    Debug.Log("[start] LXFML export popup: " + shown);
                }
            }
        }
    }
}
