using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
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
