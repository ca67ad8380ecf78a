/*
 * Maps the properties found only on UserModelDetail to their keys, on top of the UserModel mapping
 * it inherits, and reports UserModelDetail through ForType.
 */
using System.Collections.Generic;
using System;
using Studio.NorveVik.Models.Gallery;

namespace Studio.NorveVik.Models.Mappings
{
    public class UserModelDetailMapper : UserModelMapper
    {
        public override Type ForType => typeof(UserModelDetail);
        public override Dictionary<string, string> MappedProperties
        {
            get
            {
                // Adds to the inherited dictionary; a key already present there would make Add
                // throw ArgumentException, so the names below must not repeat base entries.
                var p = base.MappedProperties;
                p.Add("ItemsCount", "nItemsCnt");
                p.Add("LotsCount", "nLotsCnt");
                p.Add("ColorsCount", "nColorsCnt");
                p.Add("ModelFileName", "strModelFileName");
                p.Add("Tags", "arrTags");
                p.Add("UserModelContents", "arrContents");
                p.Add("Images", "arrImages");
                p.Add("Parts", "arrParts");
                p.Add("CustomParts", "arrCustomParts");
                return p;
            }
        }
    }
}
