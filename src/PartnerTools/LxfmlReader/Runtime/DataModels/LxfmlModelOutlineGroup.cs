/*
 * A node in a model outline tree that carries a name, a number and its own bricks.
 */
using System.Collections.Generic;
using PartnerTools.LxfmlReader.Runtime.Utils;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlModelOutlineGroup
    {
        public string Name { get; set; }
        public int Number { get; set; }
        /// <summary>
        /// Parent has no initializer and stays null until set, while Children links the same tree
        /// downward, so moving a node means updating both sides.
        /// </summary>
        public LxfmlModelOutlineGroup Parent { get; set; }
        public List<LxfmlModelOutlineGroup> Children { get; set; } = new List<LxfmlModelOutlineGroup>();
        public List<LxfmlBrick> Bricks { get; set; } = new List<LxfmlBrick>();
    }
}
