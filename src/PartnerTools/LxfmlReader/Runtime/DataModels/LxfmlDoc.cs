/*
 * The root in-memory model of a parsed `.lxfml` document. It holds a name and one list per
 * top-level section: bricks, cameras, outline root groups, configurations, rigid systems, group
 * systems, bags, building instructions and graphs. Every list starts empty rather than null, so
 * code can add to or loop over a fresh document without checks.
 */
using System.Collections.Generic;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlDoc
    {
        public string Name { get; set; }
        public List<LxfmlBrick> Bricks { get; set; } = new List<LxfmlBrick>();
        public List<LxfmlCamera> Cameras { get; set; } = new List<LxfmlCamera>();
        public List<LxfmlModelOutlineGroup> ModelOutlinerRootGroups { get; set; } = new List<LxfmlModelOutlineGroup>();
        public List<LxfmlConfiguration> Configurations { get; set; } = new List<LxfmlConfiguration>();
        public List<LxfmlRigidSystem> RigidSystems { get; set; } = new List<LxfmlRigidSystem>();
        public List<LxfmlBrickGroupSystem> GroupSystems { get; set; } = new List<LxfmlBrickGroupSystem>();
        /// <summary>
        /// Bags reuse the generic group shape: a GUID, a name and a brick list.
        /// </summary>
        public List<LxfmlGroup> Bags { get; set; } = new List<LxfmlGroup>();
        public List<LxfmlBuildingInstruction> BuildingInstructions { get; set; } = new List<LxfmlBuildingInstruction>();
        public List<BIGraph> BiGraphs { get; set; } = new List<BIGraph>();
    }
}
