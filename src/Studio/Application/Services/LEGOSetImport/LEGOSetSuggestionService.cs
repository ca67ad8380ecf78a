/*
 * Builds a short, shuffled list of suggested sets from the popular category and, when the user is
 * logged in, also from their wanted list and collection. It waits for the set list service to
 * finish loading, then fetches the first page of up to 100 sets from each category concurrently
 * and shuffles each list. The lists are then merged with a cap per source, duplicates are removed
 * by set number, and the merged list is shuffled again. All random generators are seeded from the
 * hash of the current app launch ID, so the same fetched data gives the same order for the same
 * seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.Application.Services.Info;
using Studio.Application.Services.LEGOSetImport.Categories;
using Studio.DataModel.BackendData;

namespace Studio.Application.Services.LEGOSetImport
{
    /// <summary>
    /// Service for suggested LEGO sets in the Home builder intro page.
    /// </summary>
    public class LEGOSetSuggestionService : ILEGOSetSuggestionService
    {
        private readonly ILEGOSetSuggestionServiceSettings _settings;
        private readonly IAppLaunchIDService _appLaunchIDService;
        private readonly IBffAccessTokenService _tokenService;
        private readonly ILEGOSetListService _setListService;

        public LEGOSetSuggestionService(
            ILEGOSetSuggestionServiceSettings settings,
            IAppLaunchIDService appLaunchIDService,
            IBffAccessTokenService tokenService,
            ILEGOSetListService setListService)
        {
            _settings = settings;
            _appLaunchIDService = appLaunchIDService;
            _tokenService = tokenService;
            _setListService = setListService;
        }

        public int TargetSuggestionCount => _settings.TotalItemsToShow;

        public async UniTask<IReadOnlyList<LEGOSetInfo>> GetSuggestedLEGOSetsAsync(CancellationToken cancellationToken)
        {
            // Four generators are seeded from consecutive offsets of one hash, so each source list
            // and the final merge draw separate but repeatable sequences.
            var appLaunchID = _appLaunchIDService.CurrentAppLaunchID.GetHashCode();
            var wantedRandom = new Random(appLaunchID);
            var collectionRandom = new Random(appLaunchID + 1);
            var recommendationRandom = new Random(appLaunchID + 2);
            var shuffleRandom = new Random(appLaunchID + 3);

            List<LEGOSetInfo> wantedResult = null;
            List<LEGOSetInfo> collectionResult = null;
            
            // If the set list service's load fails, its exception surfaces here and no suggestions
            // are fetched.
            await _setListService.WaitUntilInitializedAsync();

            List<UniTask> tasks = new();
            
            // When logged out, the wanted and collection lists stay null, and AddUniqueItems
            // treats null as nothing to add.
            if (_tokenService.IsLoggedIn)
            {
                wantedResult = new List<LEGOSetInfo>();
                tasks.Add(AddSuggestedSetsFromCategory(_setListService.WantedListCategory, cancellationToken, wantedRandom, wantedResult));

                collectionResult = new List<LEGOSetInfo>();
                tasks.Add(AddSuggestedSetsFromCategory(_setListService.MyCollectionCategory, cancellationToken, collectionRandom, collectionResult));
            }
            
            var recommendedResult = new List<LEGOSetInfo>();
            tasks.Add(AddSuggestedSetsFromCategory(_setListService.PopularCategory, cancellationToken, recommendationRandom,
                recommendedResult));

            // The fetches run concurrently, but each one writes only to its own list, so no list
            // is shared between tasks.
            await UniTask.WhenAll(tasks);
            return MergeSuggestionLists(wantedResult, collectionResult, recommendedResult, shuffleRandom);
        }

        /// <summary>
        /// Adds unique items from sourceList to targetList, up to a maximum limit.
        /// </summary>
        private void AddUniqueItems(List<LEGOSetInfo> sourceList, List<LEGOSetInfo> targetList, int maxItems)
        {
            if (sourceList == null) return;

            var addedCount = 0;

            // Check that the item is unique
            foreach (var sourceItem in sourceList)
            {
                // Uniqueness is checked against everything already in the target, including items
                // from earlier sources, so a set that is in both the collection and the wanted
                // list appears once.
                if (!targetList.Any(i => i.SetNumber == sourceItem.SetNumber))
                {
                    targetList.Add(sourceItem);
                    addedCount++;

                    // Because this check runs after an add, a maxItems of zero or less still lets
                    // one unique item through before the loop stops.
                    if (addedCount >= maxItems)
                        break;
                }
            }
        }

        /// <summary>
        /// Merges the suggestion lists into a single list, in the suggested order.
        /// </summary>
        private List<LEGOSetInfo> MergeSuggestionLists(List<LEGOSetInfo> wantedResult,
            List<LEGOSetInfo> collectionResult, List<LEGOSetInfo> recommendedResult, Random random)
        {
            var result = new List<LEGOSetInfo>(_settings.TotalItemsToShow);
            
            // Collection items come first, then wanted items. With caps of 2 and 2 and a total of
            // 6, popular sets fill the remaining 6 - 4 = 2 slots, or more when fewer personal sets
            // were found.
            AddUniqueItems(collectionResult, result, _settings.CollectionItemsToShow);
            AddUniqueItems(wantedResult, result, _settings.WantedItemsToShow);
            
            var maximumSetsFromRecommendation = _settings.TotalItemsToShow - result.Count;
            AddUniqueItems(recommendedResult, result, maximumSetsFromRecommendation);

            // Shuffle the result list
            for (int i = 0; i < result.Count; i++)
            {
                // Fisher–Yates shuffle: position i swaps with a random index from i to the end
                // (Next's upper bound is exclusive), so every order is equally likely.
                var randomIndex = random.Next(i, result.Count);
                // Swap elements at i and randomIndex
                (result[i], result[randomIndex]) = (result[randomIndex], result[i]);
            }
            
            return result;
        }

        private async UniTask AddSuggestedSetsFromCategory(ILEGOSetCategory category, CancellationToken cancellationToken, Random random, List<LEGOSetInfo> outList)
        {
            var response =
                await category.GetSetsAsync(page: 1, pageSize: 100, new LEGOSetQueryParameters{ CompleteFilter = true });
            cancellationToken.ThrowIfCancellationRequested();
            
            // Add the found result to the suggestion list
            if (response.Results?.Count > 0)
            {
                // Set numbers beginning with "col" (case-sensitive) are dropped; a null or empty
                // Results leaves outList unchanged.
                outList.AddRange(response.Results.Where(i => !i.SetNumber.StartsWith("col")));
                
                // Shuffle the result list
                for (int i = 0; i < outList.Count; i++)
                {
                    var randomIndex = random.Next(i, outList.Count);
                    // Swap elements at i and randomIndex
                    (outList[i], outList[randomIndex]) = (outList[randomIndex], outList[i]);
                }
            }
        }
    }
}
