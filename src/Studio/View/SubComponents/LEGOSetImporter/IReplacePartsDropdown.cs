/*
 * Declares the dropdown for choosing a replacement part, which a Zenject factory builds from the
 * suggested replacements, all custom parts and a thumbnail loader. It raises
 * ReplacementOptionSelected with the chosen PartItemData, or raises OpenPartDesigner.
 */
using System;
using Zenject;
using Studio.UI.Dropdown;
using Studio.View.Data;

namespace Studio.View.SubComponents.LEGOSetImporter
{
    public interface IReplacePartsDropdown : ICustomDropdown
    {
        event Action OpenPartDesigner;
        event Action<PartItemData> ReplacementOptionSelected;
        
        public struct InitializationData
        {
            public PartItemData[] SuggestedReplacements { get; set; }
            public PartItemData[] AllCustomParts { get; set; }
            public PartThumbnailLoader ThumbnailLoader { get; set; }
        }
        public class Factory: PlaceholderFactory<InitializationData, IReplacePartsDropdown>
        {
            
        }
    }
}
