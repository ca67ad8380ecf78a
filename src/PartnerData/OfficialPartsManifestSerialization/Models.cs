/*
 * Serializable data for an official parts manifest: a creation date, a part count and one
 * name/description/filename entry per part. Nothing here keeps PartsCount equal to the list
 * length.
 */
using System;
using System.Collections.Generic;

namespace PartnerData.OfficialPartsManifestSerialization
{
    [Serializable]
    public class OfficialPartManifestData
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Filename { get; set; }
    }

    [Serializable]
    public class OfficialPartsManifestContent
    {
        public string CreationDate { get; set; }
        public int PartsCount { get; set; }
        public List<OfficialPartManifestData> PartManifestData { get; set; }
    }
}
