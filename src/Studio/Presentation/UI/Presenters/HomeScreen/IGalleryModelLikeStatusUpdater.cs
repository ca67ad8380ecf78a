/*
 * Toggles one item's like asynchronously and refreshes the liked status for a list of items; both
 * calls take a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public interface IGalleryModelLikeStatusUpdater
	{
		UniTask ToggleModelLikeAsync(IPresenterWithLikeStatus item, CancellationToken cancellationToken);
		void UpdateModelsLikedStatus(IReadOnlyList<IPresenterWithLikeStatus> itemControllers, CancellationToken cancellationToken);
	}
}
