/*
 * Generic view slot whose settable property lets a presenter's view be replaced.
 */
namespace Studio.Presentation.UI.Presenters
{
	public interface IPresenterWithSwappableView<TView>
	{
		TView ViewComponent { get; set; }
	}
}
