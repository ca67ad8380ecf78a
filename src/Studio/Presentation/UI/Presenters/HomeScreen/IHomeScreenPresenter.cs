/*
 * Home screen presenter exposing GoTo calls for tabs, details pages and the tutorial, plus an
 * async new-file call and inherited file opening. Its factory takes no arguments.
 */
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public interface IHomeScreenPresenter : IHomeScreenFileOpener
	{
		void GoToTutorial();

		void GoToModelDetails(GalleryModel model);

		void GoToLEGOSetDetails(LEGOSetInfo set);

		void GoToLastMainTab();

		UniTask CreateNewFile();

		void GoToStaffPicks();

		void GoToGallery();

		void GoToLikedDesignsTab();

		void GoToLEGOSetsTab();

		public class Factory : PlaceholderFactory<IHomeScreenPresenter> { }
	}
}
