/*
 * Carries a gallery model, a nullable liked-display override and a call that refreshes the view.
 */
using Studio.DataModel.BackendData;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public interface IPresenterWithLikeStatus
	{
		GalleryModel ModelInfo { get; }
		bool? OverrideDisplayAsLiked { get; set; }
		void UpdateViewFromModelLikeStatus();
	}
}
