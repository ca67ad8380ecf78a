/*
 * Maps invalid source part ids to replacement rules: PartsList holds the entries, and
 * UpdateDictionary indexes them by source for lookup.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace PriviNex.PartUtils
{
    public class InvalidPart
    {
        /*
         *  <item source="3005" BLItemNo="3004" type=" InvalidPartType.OneToOne" replacement = "3004" />
         */
        public string source;
        public string replacement;
        public string BLItemNo;
        public InvalidPartType Type;
    }

    public class InvalidPartMap
    {
        /// <summary>
        /// Kept out of XML serialization; UpdateDictionary rebuilds it from PartsList.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, InvalidPart> PartsDictionary;

        public void UpdateDictionary() 
        {
            if (PartsDictionary == null)
            {
                PartsDictionary = new Dictionary<string, InvalidPart>();
            }
            PartsDictionary.Clear();
            // Must run after PartsList is filled; Add throws if two entries share a source.
            foreach (var item in PartsList) 
            {
                PartsDictionary.Add(item.source, item);
            }
        }

        public readonly List<InvalidPart> PartsList = new List<InvalidPart>();
    }
}
