using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using RestSharp.Contrib;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Application.Exceptions;
using Studio.Application.Mapping;
using Studio.Application.Services.Backend;
using Studio.Common.Client;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using ItemType = Script.DataModels.ItemType;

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
