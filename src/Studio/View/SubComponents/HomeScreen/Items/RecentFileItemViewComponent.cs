/*
 * Extends the shared model card with a sample marker and a part-count label, both found by name in
 * the constructor. It also switches off the base card's loading style.
 */
using Studio.UI;
using Studio.UI.Handler;
using Studio.View.Data;
using UnityEngine.UIElements;
using Zenject;
namespace Studio.View.SubComponents.HomeScreen.Items
{
    public class RecentFileItemViewComponent : ModelItemViewComponent<IRecentFileItemViewComponent.InitializationData>, IRecentFileItemViewComponent, IModelItemViewComponent<IRecentFileItemViewComponent.InitializationData>
    {
        public class Factory : PlaceholderFactory<IRecentFileItemViewComponent.InitializationData, RecentFileItemViewComponent>
        {
        }

        private const string k_SampleLabelName = "SampleLabel";

        private const string k_PartCountLabelName = "PartCountLabel";

        public Label SampleLabel { get; }

        public Label PartCountLabel { get; }

        /// <summary>
        /// Returning false means a recent file with no thumbnail gets only the no-thumbnail style,
        /// never item--loading.
        /// </summary>
        protected override bool UseLoadingClass
        {
            get
            {
                return false;
            }
        }

        public RecentFileItemViewComponent(VisualElement rootElement, IRecentFileItemViewComponent.InitializationData data, ITooltipHandler<TooltipViewData> tooltipHandler)
            : base(rootElement, data, tooltipHandler)
        {
            SampleLabel = rootElement.Q<Label>("SampleLabel");
            PartCountLabel = rootElement.Q<Label>("PartCountLabel");
        }

        protected override void UpdateUI()
        {
            base.UpdateUI();
            SampleLabel.style.display = ((!base.Data.IsSample) ? DisplayStyle.None : DisplayStyle.Flex);
            // The count is shown as is, so 0 gives "0 PARTS"; there is no loading text here.
            PartCountLabel.text = $"{base.Data.PartCount} PARTS";
        }
    }
}
