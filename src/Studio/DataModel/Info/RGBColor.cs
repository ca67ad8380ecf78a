namespace Studio.DataModel.Info
{
    /// <summary>
    /// A color as three channel values, kept as given (callers pass the 0..1 values of a
    /// StudioColor or an engine color).
    /// </summary>
    public class RGBColor
    {
        public float R { get; set; }
        public float G { get; set; }
        public float B { get; set; }

        public RGBColor(float r, float g, float b)
        {
            R = r;
            G = g;
            B = b;
        }
    }
}
