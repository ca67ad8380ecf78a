/*
 * Built from a replacement item view, it exposes the chosen replacement as an observable nullable
 * PartItemData that listeners can watch.
 */
using Studio.Common.Observables;
using Studio.View.Data;
using Studio.View.SubComponents.LEGOSetImporter;
using Zenject;

namespace Studio.Presentation.UI.Presenters.LEGOSetImporter
{
	public interface IReplacementItemPresenter
	{
		IObservableValue<PartItemData?> SelectedReplacement { get; }

		public class Factory : PlaceholderFactory<IReplacementItemViewComponent, IReplacementItemPresenter> { }
	}
}
