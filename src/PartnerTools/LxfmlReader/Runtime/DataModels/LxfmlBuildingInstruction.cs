/*
 * A building instruction: a uuid and its steps, which start as an empty collection.
 */
using System;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlBuildingInstruction
    {
        public Guid Uuid { get; set; }
        public LxfmlSteps Steps { get; set; } = new LxfmlSteps();
    }
}
