using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PriviNex.Studio.NorveVik;
using Cysharp.Threading.Tasks;
using Studio.Application.Exceptions;
using Studio.Application.Mapping;
using Studio.Application.Services.Backend;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.DataModel;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.DataModel.LDraw;
using Studio.Utility;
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
