/*
 * Declares an async lookup that returns the building-instruction file records for a set number,
 * resolved against a settable base URL.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.DRAVILIX.Models;
using Studio.DRAVILIX.Request;

namespace Studio.DRAVILIX
{
    public interface IBuildingInstructionAPI
    {
        string BaseURL { get; set; }
        UniTask<List<BuildingInstructionFile>> GetBuildingInstructionFileInfo(string setNo);
    }
}
