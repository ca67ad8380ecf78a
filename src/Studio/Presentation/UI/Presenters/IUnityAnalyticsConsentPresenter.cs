/*
 * Created with no arguments; callers await WaitUntilClosed to continue after the dialog closes.
 */
using Cysharp.Threading.Tasks;
using Zenject;

namespace Studio.Presentation.UI.Presenters
{
	public interface IUnityAnalyticsConsentPresenter
	{
		UniTask WaitUntilClosed();

		public class Factory : PlaceholderFactory<IUnityAnalyticsConsentPresenter> { }
	}
}
