using System.Collections.Generic;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    /// <summary>
    /// A named set of brick groups, such as the user's selection sets ("UserSelectionSets").
    /// </summary>
    public class LxfmlBrickGroupSystem
    {
        public string Name { get; set; } = "UserSelectionSets";
        public List<LxfmlGroup> Groups { get; set; } = new List<LxfmlGroup>();
    }
}
