/*
 * Resolves part names to file paths: in the current open directory, in the submodel palette data
 * directory, through a general lookup with an optional LOD1 choice, and for rendering. A settable
 * integer library mode applies to the lookups.
 */
using Studio.DataModel.LDraw;
using UnityEngine;

namespace Studio.Application.Services
{
    public interface ILDrawPathLibrary
    {
        int LibraryMode { get; set; }
        string CurrentOpenDirectoryPath { get; set; }

        string GetPartPathInCurrentDirectory(string partName);
        string GetPartPathInSubmodelPaletteDataDirectory(string partName);
        string GetPartPath(string partName, bool isLOD1 = false);
        string GetPartPathForRender(string partName);
        LDrawPathType GetPathType(string partName);
        bool IsCustomPartsUpdated();
    }
}
