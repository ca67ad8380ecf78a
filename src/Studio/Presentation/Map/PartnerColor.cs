namespace Studio.Presentation.Map
{
    /// <summary>
    /// One entry of the partner color list file ("response.items"), read with Newtonsoft.Json.
    /// The rgba components run from 0 to 255. isActive is not in the file: the library sets it
    /// after reading, to tell current colors from legacy ones.
    /// </summary>
    public class PartnerColor
    {
        public int colorId;
        public string name;
        public string materialType;
        public bool inPortfolio;
        public bool isActive;
        public Rgba rgba;

        public class Rgba
        {
            public float r;
            public float g;
            public float b;
            public float a;
        }
    }
}
