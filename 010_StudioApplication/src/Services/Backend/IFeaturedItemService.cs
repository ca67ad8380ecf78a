using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Application.Exceptions;
using Studio.Application.Mapping;
using Studio.Application.Services.Info;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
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
