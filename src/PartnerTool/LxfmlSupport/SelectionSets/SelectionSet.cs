/*
 * Holds a named list of LDraw parts forming one selection set.
 */
using System.Collections.Generic;

namespace PartnerTool.LxfmlSupport.SelectionSets
{
    public class SelectionSet
    {
        public string Name;
        public List<LDrawPart> Bricks = new();
    }
}
