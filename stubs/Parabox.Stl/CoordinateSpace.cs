// Stand-in for pb_Stl's CoordinateSpace (namespace Parabox.Stl): the handedness of the coordinates in an STL file.
namespace Parabox.Stl
{
    public enum CoordinateSpace
    {
        Left,
        Right
    }
}
