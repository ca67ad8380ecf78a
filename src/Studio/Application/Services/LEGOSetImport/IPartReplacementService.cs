using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;
using UnityEngine;

namespace Studio.Application.Services.LEGOSetImport
{
    /// <summary>
    /// Finds replacement options for set parts that are missing from the part library.
    /// </summary>
    public interface IPartReplacementService
    {
        UniTask<PartReplacementList[]> GetPartReplacementOptionsAsync(IReadOnlyList<LEGOSetPartInfo> missingItems, CancellationToken cancellationToken);
    }
}
