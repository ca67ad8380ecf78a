using System;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    /// <summary>
    /// A building-instruction graph entry of the document, kept by its uuid and name.
    /// </summary>
    public class BIGraph
    {
        public Guid Uuid { get; set; }
        public string Name { get; set; }
    }
}
