/*
 * Refreshes an image with cancellation, and raises an event when the details should open.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Studio.Presentation.UI.Presenters
{
	public interface IPresenterWithThumbnailAndDetails
	{
		UniTask UpdateImage(CancellationToken cancellationToken);

		event Action OpenDetailsRequested;
	}
}
