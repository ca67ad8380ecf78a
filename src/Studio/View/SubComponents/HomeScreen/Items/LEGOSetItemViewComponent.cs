/*
 * Extends the shared model card with a part-count label that the constructor binds through the
 * attributed-reference lookup. On each refresh a negative PartCount is shown as "LOADING...": 250
 * gives "250 PARTS" and -1 gives "LOADING...".
 */
using Studio.UI;
using Studio.UI.Handler;
using Studio.UI.Utility;
using Studio.View.Data;
using UnityEngine.UIElements;
using Zenject;
namespace Studio.View.SubComponents.HomeScreen.Items
{
    public class LEGOSetItemViewComponent : ModelItemViewComponent<ILEGOSetItemViewComponent.InitializationData>, ILEGOSetItemViewComponent, IModelItemViewComponent<ILEGOSetItemViewComponent.InitializationData>
    {
        public class Factory : PlaceholderFactory<ILEGOSetItemViewComponent.InitializationData, LEGOSetItemViewComponent>
        {
        }

        [VisualElementReference]
        public Label PartCountLabel { get; private set; }

        public LEGOSetItemViewComponent(VisualElement rootElement, ILEGOSetItemViewComponent.InitializationData data, ITooltipHandler<TooltipViewData> tooltipHandler)
            : base(rootElement, data, tooltipHandler)
        {
            // Binding has to happen before any UpdateUI, because the refresh writes to
            // PartCountLabel.
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
        }

        protected override void UpdateUI()
        {
            base.UpdateUI();
            PartCountLabel.text = ((base.Data.PartCount >= 0) ? $"{base.Data.PartCount} PARTS" : $"LOADING...");
        }
    }
}
