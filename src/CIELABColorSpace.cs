/// <summary>
/// Holds one colour as CIE L*a*b* components l, a and b; the copy constructor and Set copy all
/// three fields by value.
/// </summary>
public struct CIELABColorSpace
{
    public float l;
    public float a;
    public float b;

    public CIELABColorSpace(float l, float a, float b)
    {
        this.l = l;
        this.a = a;
        this.b = b;
    }

    public CIELABColorSpace(CIELABColorSpace c)
    {
        this.l = c.l;
        this.a = c.a;
        this.b = c.b;
    }

    public void Set(CIELABColorSpace c)
    {
        this.l = c.l;
        this.a = c.a;
        this.b = c.b;
    }
}
