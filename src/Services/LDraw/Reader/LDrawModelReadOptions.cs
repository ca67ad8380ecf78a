/*
 * Reading options that the model reader passes to models, steps and parts.
 */
namespace Services.LDraw.Reader
{
    public struct LDrawModelReadOptions
    {
        public bool UseLOD1 { get; set; }
    }
}
