using System;
using System.Collections.Generic;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    /// <summary>
    /// A configuration of the model (the "design" one holds the model outline) as a tree of builds.
    /// </summary>
    public class LxfmlConfiguration
    {
        public string Type { get; set; } = "design";
        public List<Build> Builds { get; set; } = new List<Build>();

        public class Build
        {
            public Guid Uuid { get; set; }
            public string Name { get; set; }
            public List<LxfmlBrick> Bricks { get; set; } = new List<LxfmlBrick>();
            public List<Build> Builds { get; set; } = new List<Build>();
        }
    }
}
