/*
 * Extends the shared model card with a published badge and a date line, both bound through the
 * attributed-reference lookup. On each refresh IsPublished decides whether the badge shows and
 * which label prefix goes before the formatted ModifiedDate.
 */
using Studio.UI;
using Studio.UI.Handler;
using Studio.UI.Utility;
using Studio.View.Data;
using UnityEngine.UIElements;
using Zenject;
namespace Studio.View.SubComponents.HomeScreen.Items
{
    public class MyStudioItemViewComponent : ModelItemViewComponent<IMyStudioItemViewComponent.InitializationData>, IMyStudioItemViewComponent, IModelItemViewComponent<IMyStudioItemViewComponent.InitializationData>
    {
        public class Factory : PlaceholderFactory<IMyStudioItemViewComponent.InitializationData, MyStudioItemViewComponent>
        {
        }

        public const string ModifiedDateLabelFormatPublished = "Published: {0}";

        public const string ModifiedDateLabelFormatNotPublished = "Uploaded: {0}";

        [VisualElementReference]
        public Label ModifiedDateLabel { get; private set; }

        [VisualElementReference]
        public VisualElement PublishedBadgeElement { get; private set; }

        public MyStudioItemViewComponent(VisualElement rootElement, IMyStudioItemViewComponent.InitializationData data, ITooltipHandler<TooltipViewData> tooltipHandler)
            : base(rootElement, data, tooltipHandler)
        {
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
        }

        protected override void UpdateUI()
        {
            base.UpdateUI();
            PublishedBadgeElement.style.display = ((!base.Data.IsPublished) ? DisplayStyle.None : DisplayStyle.Flex);
            string modifiedDate = FormattingUtility.FormatDate(base.Data.ModifiedDate);
            // The same ModifiedDate is used in both cases. A published item reads "Published:
            // <date>" and any other item reads "Uploaded: <date>".
            ModifiedDateLabel.text = (base.Data.IsPublished ? string.Format("Published: {0}", modifiedDate) : string.Format("Uploaded: {0}", modifiedDate));
        }
    }
}
