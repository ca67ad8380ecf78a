/*
 * Names kinds of file path, from a local file and custom part folders to main, sub and primitive
 * files.
 */
namespace Studio.DataModel.LDraw
{
    public enum LDrawPathType
    {
        localFile,
        customPartsPath,
        customSubModelPath,
        ModelDat,
        Model,
        Parts_S,
        Parts,
        P,
        Default,
        ExtraSubmodelPaletteData,
        MAIN_FILE,
        SUB_FILE,
        PRIMITIVE_FILE,
        APPS,
        PATTERNS,
    }
}
