/*
 * Builds the gallery's category set. Eleven fixed categories are created in the constructor, each
 * pairing one GalleryCategoryFilter with the shared model service. Event-based categories are
 * loaded later from the activities API. Initialize starts that load and keeps its task,
 * WaitUntilInitializedAsync lets callers await it, and Dispose cancels it through a shared token
 * source. The activity list is filled in place after the fetch returns, so it is empty until then,
 * and it stays empty when the request fails or returns nothing. Fetch errors are logged rather
 * than thrown, but a shutdown cancellation makes the stored task end as canceled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.DataModel.BackendData;
using Zenject;

namespace Studio.Application.Services.Backend.Gallery
{
    /// <summary>
    /// This class serves as the foundational manager environment for gallery data and structure initialization.
    /// On startup, it immediately consumes the foundational categories, creating Staff Picks, Most Popular,
    /// and other category instances. Internally, these categories act as wrappers wrapping the configured 
    /// <see cref="IGalleryModelService"/> with static filters.
    /// Beyond standard sections, it queries the <see cref="IGalleryActivitiesAPI"/> upon loading to 
    /// determine any thematic activity events running on the backend, and populates individual 
    /// <see cref="GalleryActivityCategory"/> entries corresponding to those thematic events.
    /// </summary>
    public class GalleryCategoryService : IGalleryCategoryService, IInitializable, IDisposable
    {
        private readonly IGalleryActivitiesAPI _galleryActivitiesAPI;
        private readonly IBffAccessTokenService _tokenService;
        private readonly IGalleryModelService _galleryModelService;
        /// <summary>
        /// Set only by Initialize and read by WaitUntilInitializedAsync, so Initialize has to run
        /// before anyone awaits initialization.
        /// </summary>
        private Task _initializationCompleted;
        /// <summary>
        /// Cancelled by Dispose to stop a pending activity fetch; InitializeInternalAsync checks
        /// its token after the request returns.
        /// </summary>
        private readonly CancellationTokenSource _shutdownCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Filled once by InitializeInternalAsync and exposed read-only through ActivityCategories;
        /// nothing clears or refills it.
        /// </summary>
        private readonly List<IGalleryCategory> _activityCategories = new List<IGalleryCategory>();

        public GalleryCategoryService(
            IGalleryActivitiesAPI galleryActivitiesAPI,
            IGalleryModelService galleryModelService,
            IBffAccessTokenService tokenService)
        {
            _galleryActivitiesAPI = galleryActivitiesAPI;
            _galleryModelService = galleryModelService;
            _tokenService = tokenService;

            // All eleven fixed categories share the one model service and differ only in the
            // filter they append to each query.
            StaffPicksCategory = new DefaultGalleryCategory(GalleryCategoryFilter.StaffPicks, galleryModelService);
            PopularCategory = new DefaultGalleryCategory(GalleryCategoryFilter.Popular, galleryModelService);
            SpaceCategory = new DefaultGalleryCategory(GalleryCategoryFilter.Space, galleryModelService);
            BuildingCategory = new DefaultGalleryCategory(GalleryCategoryFilter.Building, galleryModelService);
            AnimalCategory = new DefaultGalleryCategory(GalleryCategoryFilter.Animal, galleryModelService);
            SeasonalCategory = new DefaultGalleryCategory(GalleryCategoryFilter.Seasonal, galleryModelService);
            VehiclesCategory = new DefaultGalleryCategory(GalleryCategoryFilter.Vehicles, galleryModelService);
            MechaCategory = new DefaultGalleryCategory(GalleryCategoryFilter.Mecha, galleryModelService);
            CharacterCategory = new DefaultGalleryCategory(GalleryCategoryFilter.Character, galleryModelService);
            LifeCategory = new DefaultGalleryCategory(GalleryCategoryFilter.Life, galleryModelService);
            MiscCategory = new DefaultGalleryCategory(GalleryCategoryFilter.Misc, galleryModelService);
        }

        /// <inheritdoc/>
        public IReadOnlyList<IGalleryCategory> ActivityCategories => _activityCategories;

        /// <inheritdoc/>
        public IGalleryCategory StaffPicksCategory { get; private set; }

        /// <inheritdoc/>
        public IGalleryCategory PopularCategory { get; private set; }

        /// <inheritdoc/>
        public IGalleryCategory SpaceCategory { get; private set; }

        /// <inheritdoc/>
        public IGalleryCategory BuildingCategory { get; private set; }

        /// <inheritdoc/>
        public IGalleryCategory AnimalCategory { get; private set; }

        /// <inheritdoc/>
        public IGalleryCategory SeasonalCategory { get; private set; }

        /// <inheritdoc/>
        public IGalleryCategory VehiclesCategory { get; private set; }

        /// <inheritdoc/>
        public IGalleryCategory MechaCategory { get; private set; }

        /// <inheritdoc/>
        public IGalleryCategory CharacterCategory { get; private set; }

        /// <inheritdoc/>
        public IGalleryCategory LifeCategory { get; private set; }

        /// <inheritdoc/>
        public IGalleryCategory MiscCategory { get; private set; }

        /// <inheritdoc/>
        public void Initialize()
        {
            // The task is stored rather than awaited, so Initialize returns at once and any
            // cancellation surfaces through WaitUntilInitializedAsync.
            _initializationCompleted = InitializeInternalAsync(_shutdownCancellationTokenSource.Token);
        }

        public void Dispose()
        {
            // Cancelling before disposing lets an in-flight InitializeInternalAsync see the
            // request and end as canceled.
            _shutdownCancellationTokenSource.Cancel();
            _shutdownCancellationTokenSource.Dispose();
        }

        /// <inheritdoc />
        public UniTask WaitUntilInitializedAsync()
        {
            return _initializationCompleted.AsUniTask(true);
        }

        /// <summary>
        /// Fetches available activities from BFF and populates the activity categories list.
        /// </summary>
        /// <returns>A Task representing the asynchronous operation.</returns>
        private async Task InitializeInternalAsync(CancellationToken cancellationToken)
        {
            Studio.Common.Client.APIResponse<Studio.BFF.Model.GalleryActivityListResponseDTO> response = null;
            try
            {
                response = await _galleryActivitiesAPI.GetActivitiesAsync(cancellationToken);
            }
            catch (System.Exception ex)
            {
                // Any failure, including a cancellation thrown by the request itself, is logged
                // and swallowed here, leaving response null.
                UnityEngine.Debug.LogException(ex);
            }

            // Re-checks shutdown after the swallowing catch, so a disposed service ends the task
            // as canceled instead of completing with an empty list.
            cancellationToken.ThrowIfCancellationRequested();

            if (response?.Data?.Activities == null || response.Data.Activities.Count == 0)
            {
                return;
            }

            System.Collections.Generic.List<Studio.BFF.Model.GalleryActivityDTO> activities = response.Data.Activities;
            // Walks backwards, so categories end up in reverse of the backend order: activities A,
            // B, C give ActivityCategories C, B, A.
            for (int i = activities.Count - 1; i >= 0; i--)
            {
                // Each activity category gets its event id for its own queries, plus the token and
                // model services it uses to mark liked models for logged-in users.
                var activityCategory = new GalleryActivityCategory(
                    activities[i].Name,
                    activities[i].EventId,
                    _galleryActivitiesAPI,
                    _tokenService,
                    _galleryModelService);

                _activityCategories.Add(activityCategory);
            }
        }
    }
}
