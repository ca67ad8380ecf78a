using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;

namespace Studio.Application.Services.LEGOSetImport
{
    /// <summary>
    /// Reads a set's images, physical data and building instructions, and flattens a set inventory into a part list.
    /// </summary>
    public interface ILEGOSetInfoService
    {
        UniTask<LEGOSetImages> GetSetImagesAsync(string setNumber, CancellationToken cancellationToken);
        UniTask<LEGOSetPhysicalInfo[]> GetSetPhysicalInfoAsync(string[] setNumbers, CancellationToken cancellationToken);
        UniTask<IReadOnlyList<LEGOSetInstructionFile>> GetBuildingInstructionsAsync(string setNumber, CancellationToken cancellationToken);
        IReadOnlyList<LEGOSetPartInfo> FlattenInventory(InventoryItem inventory, LEGOSetPartOutOptions options);
    }
}
