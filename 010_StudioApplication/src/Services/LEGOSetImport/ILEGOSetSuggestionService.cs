using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PriviNex.Studio.Common.Runtime;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.Application.Services.Info;
using Studio.Application.Services.LEGOSetImport.Categories;
using Studio.DataModel.BackendData;

namespace Studio.Application.Services.LEGOSetImport
{
    /// <summary>
    /// Suggests sets the user can build from the parts they have.
    /// </summary>
    public interface ILEGOSetSuggestionService
    {
        int TargetSuggestionCount { get; }
        UniTask<IReadOnlyList<LEGOSetInfo>> GetSuggestedLEGOSetsAsync(CancellationToken cancellationToken);
    }
}
