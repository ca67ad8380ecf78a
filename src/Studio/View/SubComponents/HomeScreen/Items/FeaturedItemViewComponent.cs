/*
 * Shows a featured model item by reusing the shared model item view and adding a button label,
 * whose text is copied from the initialization data's ButtonText each time the UI refreshes.
 */
using Studio.UI.Handler;
using Studio.UI.Utility;
using Studio.View.Data;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.View.SubComponents.HomeScreen.Items
{
	public class FeaturedItemViewComponent : ModelItemViewComponent<IFeaturedItemViewComponent.InitializationData>, IFeaturedItemViewComponent
	{
		[VisualElementReference] public Label ButtonLabel { get; private set; }
		
		public FeaturedItemViewComponent(VisualElement rootElement, IFeaturedItemViewComponent.InitializationData data, ITooltipHandler<TooltipViewData> tooltipHandler) : 
			base(rootElement, data, tooltipHandler)
		{
			// Binds the [VisualElementReference] properties, including ButtonLabel, from
			// rootElement.
			this.GetVisualElementReferences(rootElement);
		}

		protected override void UpdateUI()
		{
			// The base item content is refreshed first, then the label specific to this item type.
			base.UpdateUI();
			
			ButtonLabel.text = Data.ButtonText;
		}
		
		public class Factory : PlaceholderFactory<IFeaturedItemViewComponent.InitializationData, FeaturedItemViewComponent> {}
	}
}
