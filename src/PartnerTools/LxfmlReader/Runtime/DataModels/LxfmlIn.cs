/*
 * A named step input that points straight at its brick object.
 */
namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlIn
    {
        public string Name { get; set; }
        public LxfmlBrick BrickRef { get; set; }
    }
}
