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
