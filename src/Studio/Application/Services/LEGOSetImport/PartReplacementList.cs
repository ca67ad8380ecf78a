/*
 * Groups suggested replacement parts with the full custom-part list, both exposed as read-only
 * lists.
 */
using System.Collections.Generic;

namespace Studio.Application.Services.LEGOSetImport
{
    public struct PartReplacementList
    {
        public IReadOnlyList<PartReplacementOption> SuggestedParts { get; set; }
        public IReadOnlyList<PartReplacementOption> AllCustomParts { get; set; }
    }
}
