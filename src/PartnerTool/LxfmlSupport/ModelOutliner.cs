/*
 * Shape of the modelOutliner.json entry, deserialized with Newtonsoft.Json. Nodes whose type is
 * "root" or "group" become groups. Each brick node refers to an LXFML brick by its LegoBrick UUID.
 */
using System;

namespace PartnerTool.LxfmlSupport
{
    public class ModelOutliner
    {
        public Guid ActiveBuildUuid { get; set; }
        public VersionModel Version { get; set; }
        public GenericNode[] Model { get; set; }

        /// <summary>
        /// A tree node; only "root" and "group" node types are turned into groups.
        /// </summary>
        public class GenericNode
        {
            public Guid Uuid { get; set; }
            public string Name { get; set; }
            public string NodeType { get; set; }
            public BrickNode[] Bricks { get; set; }
            public GenericNode[] Children { get; set; }
        }

        public class BrickNode
        {
            public Guid Uuid { get; set; }
            public Guid LegoBrick { get; set; }
            public string Name { get; set; }
        }

        public class VersionModel
        {
            public int Major { get; set; }
            public int Minor { get; set; }
            public int Patch { get; set; }
        }
    }
}
