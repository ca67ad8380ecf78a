/*
 * A named group with a GUID identity that holds bricks by object reference rather than by id.
 */
using System;
using System.Collections.Generic;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlGroup
    {
        public Guid Uuid { get; set; }
        public string Name { get; set; }
        public List<LxfmlBrick> Bricks { get; set; } = new List<LxfmlBrick>();
    }
}
