/*
 * Declares the set-import category catalogue: theme categories as a list, and fixed categories for
 * all sets, popular sets, the wanted list and the user's collection.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.LEGOSetImport.Categories;
using UnityEngine;

namespace Studio.Application.Services.LEGOSetImport
{
    /// <summary>
    /// The set categories, available once the service has initialized.
    /// </summary>
    public interface ILEGOSetListService
    {
        IReadOnlyList<ILEGOSetCategory> ThemeCategories { get; }
        ILEGOSetCategory AllSetsCategory { get; }
        ILEGOSetCategory PopularCategory { get; }
        ILEGOSetCategory WantedListCategory { get; }
        ILEGOSetCategory MyCollectionCategory { get; }
        UniTask WaitUntilInitializedAsync();
    }
}
