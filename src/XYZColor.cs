/// <summary>
/// Three read-only float components, x, y and z, fixed at construction.
/// </summary>
public class XYZColor
{
    public readonly float x;
    public readonly float y;
    public readonly float z;

    public XYZColor(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }
}
