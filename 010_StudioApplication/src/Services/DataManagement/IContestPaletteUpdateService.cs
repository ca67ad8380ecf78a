using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;
using Studio.Utility;
using UnityEngine;

namespace Studio.Application.Services.DataManagement
{
    /// <summary>
    /// Keeps the contest palettes up to date.
    /// </summary>
    public interface IContestPaletteUpdateService
    {
        UniTask UpdateContestPaletteAsync(CancellationToken cancellationToken);
    }
}
