/*
 * Toggles a gallery model's like state on the backend and keeps item presenters' displays in step;
 * it also refreshes the liked flags of a whole set of items at once. ToggleModelLikeAsync goes
 * through the login dialog service. UpdateLikeStatusAsync then shows the expected state at once
 * through OverrideDisplayAsLiked, waits for any running bulk refresh, calls the service, and
 * adjusts ModelInfo's count and flag. The set of items with a toggle in flight is shared with the
 * bulk refresh, so its results do not overwrite an item mid-toggle. The stored bulk task lets
 * toggles wait for that refresh to finish. Both paths end by calling UpdateViewFromModelLikeStatus
 * on the items they touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.Application.Services.Backend.Gallery;
using Studio.Presentation.Services;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
    public class GalleryModelLikeStatusUpdater : IGalleryModelLikeStatusUpdater
    {
        /// <summary>
        /// Items with a toggle in flight. A second press on an item already here is ignored, and
        /// the bulk refresh skips these items.
        /// </summary>
        readonly HashSet<IPresenterWithLikeStatus> _updatingLikeStatusSet = new HashSet<IPresenterWithLikeStatus>();

        readonly IBffAccessTokenService _tokenService;
        readonly IGalleryModelService _galleryModelService;

        readonly IBffLoginDialogService _loginDialogService;

        /// <summary>
        /// The running bulk refresh, or null when none is running. It is set by
        /// UpdateModelsLikedStatus and cleared when that refresh ends.
        /// </summary>
        Task _updateLikeStatusTask;

        public GalleryModelLikeStatusUpdater(IBffAccessTokenService tokenService, IBffLoginDialogService loginDialogService,
            IGalleryModelService galleryModelService)
        {
            _tokenService = tokenService;
            _loginDialogService = loginDialogService;
            _galleryModelService = galleryModelService;
        }

        public UniTask ToggleModelLikeAsync(IPresenterWithLikeStatus item, CancellationToken cancellationToken)
        {
            // The returned task completes through this source: with success, with the toggle's
            // exception, or cancelled by the second callback passed to DoLoggedInAction.
            UniTaskCompletionSource source = new UniTaskCompletionSource();

            // Captured before the dialog runs, so the toggle knows whether the user was logged in
            // when pressing, even if the dialog logs them in.
            bool wasLoggedIn = _tokenService.IsLoggedIn;

            _loginDialogService.DoLoggedInAction(() =>
            {
                ToggleLikeWithCompletionSourceAsync(item, wasLoggedIn, source, cancellationToken).Forget();
            }, () => source.TrySetCanceled());

            return source.Task;
        }

        /// <summary>
        /// Translates the toggle's outcome into the completion source. OperationCanceledException
        /// becomes cancellation; any other exception is passed on rather than lost in the Forget
        /// call.
        /// </summary>
        async UniTask ToggleLikeWithCompletionSourceAsync(IPresenterWithLikeStatus item, bool wasLoggedIn, UniTaskCompletionSource source,
            CancellationToken cancellationToken)
        {
            try
            {
                await UpdateLikeStatusAsync(item, wasLoggedIn, cancellationToken);
                source.TrySetResult();
            }
            catch (OperationCanceledException)
            {
                source.TrySetCanceled();
            }
            catch (Exception ex)
            {
                source.TrySetException(ex);
            }
        }

        async UniTask UpdateLikeStatusAsync(IPresenterWithLikeStatus item, bool wasLoggedIn, CancellationToken cancellationToken)
        {
            // if this is already updating, then just get out
            if (!_updatingLikeStatusSet.Add(item))
            {
                return;
            }

            // The target is the opposite of the model's current flag; for example, IsModelLiked
            // false gives true. It is computed before any waiting so the override can be shown at
            // once.
            bool newLikeStatus = !item.ModelInfo.IsModelLiked;

            item.OverrideDisplayAsLiked = newLikeStatus;

            try
            {
                // wait for other models to get their like status updated
                if (_updateLikeStatusTask != null)
                {
                    // A toggle never runs its service call while a bulk refresh is still in
                    // progress.
                    await _updateLikeStatusTask;
                }

                // Checked after the wait so a cancelled toggle, for example one from a disposed
                // presenter, sends no request.
                cancellationToken.ThrowIfCancellationRequested();

                bool wasLiked = item.ModelInfo.IsModelLiked;
                // On this early return the finally block still releases the item and refreshes the
                // view, which clears the override back to the model's state.
                if (!wasLoggedIn && wasLiked)
                {
                    // someone is trying to `un-like` the model
                    // while not logged in ... so there is nothing to do.
                    return;
                }

                await _galleryModelService.UpdateLikeAsync(item.ModelInfo.ModelId, newLikeStatus, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                // The local count is adjusted by one instead of being fetched again. A like adds 1
                // and an unlike subtracts 1; for example, 12 becomes 11 after unliking.
                int amount = wasLiked ? -1 : 1;

                // ModelInfo changes only after the service call returns. If that call throws, the
                // model keeps its old state and the finally block restores the view.
                item.ModelInfo.LikeCount += amount;
                item.ModelInfo.IsModelLiked = newLikeStatus;
                cancellationToken.ThrowIfCancellationRequested();
            }
            finally
            {
                // Released on every exit, including early returns and exceptions, so the item can
                // be toggled again and the bulk refresh stops skipping it.
                _updatingLikeStatusSet.Remove(item);

                // On cancellation the view is left as is, so the override can stay shown.
                // Otherwise the override is cleared and the view shows ModelInfo.
                if (!cancellationToken.IsCancellationRequested)
                {
                    item.UpdateViewFromModelLikeStatus();
                }
            }
        }

        public void UpdateModelsLikedStatus(IReadOnlyList<IPresenterWithLikeStatus> itemControllers, CancellationToken cancellationToken)
        {
            // Stores the task so that toggles started meanwhile await it. A new call replaces the
            // stored reference.
            _updateLikeStatusTask = UpdateModelsLikedStatusAsync(itemControllers, cancellationToken);
        }

        async Task UpdateModelsLikedStatusAsync(IReadOnlyList<IPresenterWithLikeStatus> itemControllers,
            CancellationToken cancellationToken)
        {
            try
            {
                // Logged in, one batched AreLikedAsync call covers all items and the results are
                // matched by index. Logged out, every item is marked unliked and no request is
                // sent.
                if (_tokenService.IsLoggedIn)
                {
                    List<int> itemIds = itemControllers.Select(x => x.ModelInfo.ModelId).ToList();

                    bool[] likedArray = await _galleryModelService.AreLikedAsync(itemIds, cancellationToken);
                    // A cancelled refresh applies nothing; the finally block still clears the
                    // stored task.
                    if (cancellationToken.IsCancellationRequested) { return; }

                    // Results are matched to items by position, so both must have the same length.
                    NUnit.Framework.Assert.IsTrue(likedArray.Length == itemControllers.Count);
                    for (int i = 0; i < itemControllers.Count; ++i)
                    {
                        // we don't want to override the model while it is currently updating
                        if (!_updatingLikeStatusSet.Contains(itemControllers[i]))
                        {
                            itemControllers[i].ModelInfo.IsModelLiked = likedArray[i];
                            itemControllers[i].UpdateViewFromModelLikeStatus();
                        }
                    }

                }
                else
                {
                    foreach (IPresenterWithLikeStatus item in itemControllers)
                    {
                        item.ModelInfo.IsModelLiked = false;
                        item.UpdateViewFromModelLikeStatus();
                    }
                }
            }
            finally
            {
                // Cleared on every exit, including exceptions, so later toggles do not await a
                // finished task or rethrow its failure.
                _updateLikeStatusTask = default;
            }
        }
    }
}
