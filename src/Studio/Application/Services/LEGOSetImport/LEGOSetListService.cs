/*
 * Loads the theme categories once from the sets API and exposes them, sorted by name, alongside
 * four fixed categories (all sets, popular, wanted list, my collection) that the constructor
 * creates. Initialize starts the load without waiting for it. WaitUntilInitializedAsync returns
 * that same task, or starts a new load when none exists yet or the previous one faulted, and
 * returns a completed task once the initialized flag is set. The instance lock guards the task
 * field and the flag, and Dispose cancels the shutdown token that every load is started with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Studio.Application.Exceptions;
using Studio.Application.Services.LEGOSetImport.Categories;
using Studio.BFF.API;
using Studio.Common.Client;
using UnityEngine;
using Zenject;

namespace Studio.Application.Services.LEGOSetImport
{
    /// <summary>
    /// Handles getting available LEGO sets from the backend.
    /// </summary>
    public class LEGOSetListService : ILEGOSetListService, IInitializable, IDisposable
    {
        /// <summary>
        /// The load in progress or already finished, shared by Initialize and
        /// WaitUntilInitializedAsync so that concurrent waiters await one API call instead of each
        /// starting their own.
        /// </summary>
        private Task _initializationTask;
        /// <summary>
        /// Becomes true only after a successful load, under the instance lock; from then on waiters
        /// get a completed task and _initializationTask is no longer consulted.
        /// </summary>
        private bool _isInitialized;
        private bool _isFirstTimeLoaded = false;
        
        private readonly Categories.DefaultLEGOSetCategory.Factory _categoryFactory;
        private readonly Categories.DefaultLEGOSetCategory _allSetsCategory;
        private readonly Categories.DefaultLEGOSetCategory _popularCategory;
        private readonly Categories.DefaultLEGOSetCategory _wantedListCategory;
        private readonly Categories.DefaultLEGOSetCategory _myCollectionCategory;
        
        private CancellationTokenSource _loggedInCancellationTokenSource;
        /// <summary>
        /// Its token is passed to each theme load, so cancelling it in Dispose can abort a load
        /// still in flight.
        /// </summary>
        private readonly CancellationTokenSource _shutdownCancellationTokenSource = new ();

        public IReadOnlyList<ILEGOSetCategory> ThemeCategories => _themeCategories;

        public ILEGOSetCategory AllSetsCategory => _allSetsCategory;

        public ILEGOSetCategory PopularCategory => _popularCategory;

        public ILEGOSetCategory WantedListCategory => _wantedListCategory;

        public ILEGOSetCategory MyCollectionCategory => _myCollectionCategory;
        
        /// <summary>
        /// Rebuilt on each successful load: cleared, filled with one category per distinct main
        /// theme, then sorted by name.
        /// </summary>
        private readonly List<Categories.DefaultLEGOSetCategory> _themeCategories = new();

        private readonly BFF.API.ILEGOSetsAPI _setsAPI;

        public LEGOSetListService(
            BFF.API.ILEGOSetsAPI setsAPI,
            Categories.DefaultLEGOSetCategory.Factory categoryFactory,
            Categories.MyCollectionLEGOSetCategory.Factory myCollectionCategoryFactory,
            Categories.WantedListLEGOSetCategory.Factory wantedListCategoryFactory,
            Categories.PopularLEGOSetCategory.Factory popularCategoryFactory)
        {
            _setsAPI = setsAPI;
            _categoryFactory = categoryFactory;

            // The fixed categories pass null as the second value, whereas the theme categories in
            // LoadThemesAsync pass the theme name there; only the wanted-list and collection
            // categories pass true as the last value.
            _allSetsCategory = _categoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("All sets", null, false));
            _popularCategory =
                popularCategoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("Popular sets", null, false));
            _wantedListCategory = wantedListCategoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("Wanted List", null, true));
            _myCollectionCategory = myCollectionCategoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("My Collection", null, true));
        }

        public UniTask WaitUntilInitializedAsync()
        {
            lock (this)
            {
                if (_isInitialized)
                {
                    return UniTask.CompletedTask;
                }

                // Initialize normally sets this first; the fallback starts a load when a caller
                // waits before Initialize has run or after an earlier load failed.
                if (_initializationTask == null || _initializationTask.IsFaulted)
                {
                    _initializationTask = InitializeInternalAsync(_shutdownCancellationTokenSource.Token);
                }
                // Callers that arrive during a load share its task; if it faults, they all see the
                // exception, and the next call starts a fresh load.
                return _initializationTask.AsUniTask();
            }
        }

        public void Initialize()
        {
            _initializationTask = InitializeInternalAsync(_shutdownCancellationTokenSource.Token);
            // Forget lets the load run without Initialize waiting on it; its outcome is seen by
            // callers of WaitUntilInitializedAsync, which hand out this same task.
            _initializationTask.AsUniTask().Forget();
        }

        public void Dispose()
        {
            // Cancels the token that every theme load was started with, so a load still running
            // can stop.
            _shutdownCancellationTokenSource.Cancel();
        }

        private async Task InitializeInternalAsync(CancellationToken cancellationToken)
        {
            // Load the set themes
            await LoadThemesAsync(cancellationToken);
            
            // Both flags are set only after the themes loaded; if LoadThemesAsync throws they stay
            // false and the faulted task is replaced by the next waiter.
            lock (this)
            {
                _isInitialized = true;
                _isFirstTimeLoaded = true;
            }            
        }

        private async UniTask LoadThemesAsync(CancellationToken cancellationToken)
        {
            var result = await _setsAPI.GetLEGOSetCategoriesAsync(cancellationToken);
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                // A non-OK status throws before the clear below, so the previously loaded theme
                // list stays as it was.
                throw new StudioWebServiceException("Failed to get LEGO set categories.", result.StatusCode, result.ErrorText);
            }

            // Tracks main themes already added, so categories that differ only after the first '/'
            // become one entry, e.g. "Star Wars / Episode IV" and "Star Wars / Episode V" both
            // give "Star Wars".
            var distinctCategories = new HashSet<string>();
            _themeCategories.Clear();
            
            foreach (var fullCategory in result.Data.Categories)
            {
                var mainCategory = LEGOSetUtility.ToMainCategory(fullCategory);
                if(!distinctCategories.Add(mainCategory))
                    continue;
                
                var category =
                    _categoryFactory.Create(new Categories.DefaultLEGOSetCategory.InitializationData(mainCategory, mainCategory, false));
                _themeCategories.Add(category);
            }
            
            // Ordinal comparison gives a culture-independent order by character code, e.g. "Zoo"
            // sorts before "animals" because uppercase letters come first.
            _themeCategories.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
            
            Debug.Log($"Created {_themeCategories.Count} theme categories.");
        }
    }
}
