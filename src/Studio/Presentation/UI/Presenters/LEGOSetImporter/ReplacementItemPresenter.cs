/*
 * Connects one replacement row's view to the parent presenter. The view's selected replacement is
 * mirrored into the observable SelectedReplacement, and the row's create-custom-parts button opens
 * the part designer. Initialize seeds the value from the view's initial data through
 * SetValueWithoutNotify, while the parent records the same starting choice itself in
 * FillListAsync. Every later change is then forwarded.
 */
using Studio.UI.Utility;
using System;
using Studio.Common.Observables;
using Studio.Presentation.Services;
using Studio.View.Data;
using Studio.View.SubComponents.LEGOSetImporter;
using Zenject;

namespace Studio.Presentation.UI.Presenters.LEGOSetImporter
{
	public class ReplacementItemPresenter : IReplacementItemPresenter, IInitializable, IDisposable
	{
		public IObservableValue<PartItemData?> SelectedReplacement { get; } = new ObservableValue<PartItemData?>();

		private IReplacementItemViewComponent _viewComponent;
		private readonly IPartDesignerService _partDesignerService;

        public ReplacementItemPresenter(
			IReplacementItemViewComponent replacementItemViewComponent, 
			IPartDesignerService partDesignerService)
        {
			_viewComponent = replacementItemViewComponent;
			_partDesignerService = partDesignerService;
			_viewComponent.CreateCustomPartsButtonClicked += HandleCreateCustomPartsButtonClicked;
        }

		[Inject]
		public void Initialize()
		{
			_viewComponent.SelectedReplacement.ValueChanged += HandleSelectedReplacementPart;
			SelectedReplacement.SetValueWithoutNotify(_viewComponent.Data.ReplacementPart);
		}
		
		private void HandleSelectedReplacementPart(PartItemData? oldReplacePart, PartItemData? newReplacePart)
		{
			// Setting Value is how the parent's HandleReplacementUpdate learns about the new
			// choice for this row.
			SelectedReplacement.Value = newReplacePart;
		}
		
		public void Dispose()
		{
			_viewComponent.CreateCustomPartsButtonClicked -= HandleCreateCustomPartsButtonClicked;
			_viewComponent = null;
		}

		private void HandleCreateCustomPartsButtonClicked()
		{
			_partDesignerService.OpenPartDesigner();
		}
	}
}
