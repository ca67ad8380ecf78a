/*
 * Library of LDrawModels by file name, with an optional LOD1 variant. It supports lookup, forced
 * reload, a loaded check, LOD1 registration and clearing, and fills part model references for
 * either a model or a file.
 */
namespace Script.Supports
{
    public interface IModelLibrary
    {
        LDrawModel GetModelForFileName(string modelFileName, bool useLOD1 = false);

        LDrawModel GetModelForFileNameReload(string modelFileName, bool useLOD1);

        bool IsModelLoaded(string modelFileName, bool useLOD1 = false, bool createNullModel = true);

        void AssignPartModelReferencesFromLibrary(LDrawModel model);

        void AssignPartModelReferencesFromLibrary(LDrawFile file);

        void AddModelToLOD1Library(string modelFileName, LDrawModel model);

        void ClearModelLibrary();
    }
}
