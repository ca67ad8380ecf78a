// Stand-in for pb_Stl's UpAxis (namespace Parabox.Stl): the axis that points up in an STL file.
namespace Parabox.Stl
{
    public enum UpAxis
    {
        X,
        Y,
        Z
    }
}
