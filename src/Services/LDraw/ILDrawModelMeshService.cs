/*
 * Declares a mesh-set lookup per model and a static instance.
 */
namespace Services.LDraw
{
    public interface ILDrawModelMeshService
    {
        IMeshSet GetMeshSetForModel(LDrawModel model);
        public static ILDrawModelMeshService Instance { get; protected set; }
    }
}
