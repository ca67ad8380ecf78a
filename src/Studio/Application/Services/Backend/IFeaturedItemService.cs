using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;
using UnityEngine;

namespace Studio.Application.Services.Backend
{
    /// <summary>
    /// Gets the featured items shown on the home screen.
    /// </summary>
    public interface IFeaturedItemService
    {
        UniTask<IReadOnlyList<FeaturedItem>> GetItemsAsync(CancellationToken cancellationToken);
    }
}
