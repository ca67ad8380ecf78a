/*
 * Shows a debug info popup with the version and a short build info block, both taken from the data
 * passed at construction.
 */
using System.Text;
using Studio.UI.Utility;
using UnityEngine.UIElements;
using Studio.View.Overlay;

namespace Studio.View.Dialogs
{
    public class DebugInfoDialogView : PopupView, IDebugInfoDialogView
    {
        [VisualElementReference]
        public Label VersionLabel { get; private set; }
        [VisualElementReference]
        public Label BuildInfo { get; private set; }

        public DebugInfoDialogView(
            Studio.UI.IViewRoot viewRoot,
            IOverlayShadowRoot shadowRoot,
            IDebugInfoDialogView.InitializationData initializationData) : base(viewRoot, shadowRoot)
        {
            // Must run first, because it resolves VersionLabel and BuildInfo, which the next lines
            // write to.
            this.GetVisualElementReferences(VisualElement);

            VersionLabel.text = $"Version {initializationData.Version}";

            var sb = new StringBuilder();
            // The <B> tag is rich text that the label renders as bold. Each AppendLine adds its
            // own line break, giving a heading and two dash lines.
            sb.AppendLine("<B>Build info:</B>");
            sb.AppendLine("- " + initializationData.BranchName);
            sb.AppendLine("- " + initializationData.CommitId);
            BuildInfo.text = sb.ToString();
        }
    }
}
