/*
 * Single-method contract whose BuildMesh call builds a mesh, taking no inputs and returning
 * nothing.
 */
namespace Script.FlexiblePartManipulator
{
    public interface IFlexiblePartManipulatorMesher
    {
        void BuildMesh();
    }
}
