using System;
using System.Collections.Generic;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    /// <summary>
    /// One brick of a model: its design, its parts and the outline group it ended up in.
    /// </summary>
    public class LxfmlBrick
    {
        public Guid Uuid { get; set; }
        /// <summary>
        /// The design id without any ';' suffix, e.g. "3001" for "3001;1".
        /// </summary>
        public string DesignId { get; set; }
        /// <summary>
        /// The designID attribute exactly as written in the file.
        /// </summary>
        public string DesignIdFull { get; set; }
        public string ItemNos { get; set; }
        public string DecorationBriefId { get; set; }
        public List<LxfmlPart> Parts { get; set; } = new List<LxfmlPart>();
        /// <summary>
        /// The single root outline group that lists this brick, set by LxfmlProcessor.Process.
        /// </summary>
        public LxfmlModelOutlineGroup Group { get; set; }
    }
}
