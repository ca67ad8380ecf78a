using System.Threading;
using Cysharp.Threading.Tasks;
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
