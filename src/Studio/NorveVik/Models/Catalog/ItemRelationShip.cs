using System;
using System.Collections.Generic;
using System.Linq;

#if UNITY_5_3_OR_NEWER
using UnityEngine;
#endif

using Newtonsoft.Json;

using Studio.NorveVik.Enums;
using Studio.NorveVik.Enums.Catalog;
using Studio.NorveVik.Models.Account;
using Studio.NorveVik.Models.Gallery;

namespace Studio.NorveVik.Models.Catalog
{
    public struct ItemRelationshipEntry
    {
        [JsonProperty("relationshipType")]
        public ItemRelationshipType RelationshipType { get; set; }

        [JsonProperty("relatedItems")]
        public CatalogItemBasic[] RelatedItems { get; set; }
    }

    public struct ItemRelationshipList
    {
        [JsonProperty("strItemNoFullWithType")]
        public string ItemTypeString
        {
            get { return ItemRequest.ToItemTypeString(); }
            set { ItemRequest = ItemRequest.ParseItemTypeString(value); }
        }
        [JsonIgnore]
        public ItemRequest ItemRequest { get; set; }

        [JsonProperty("idItem")]
        public int ItemId { get; set; }

        /// <summary>
        /// Array of entries of the form: { relationshipType: xx, relatedItems: [ dmItem, dmItem, ... ] } 
        /// </summary>
        [JsonProperty("relationships")]
        public ItemRelationshipEntry[] Relationships { get; set; }
    }

    public static class ItemRelationshipListExtension
    {
        public static bool TryGetRelationshipList(this IReadOnlyList<ItemRelationshipList> relationshipLists, ItemRequest request, out ItemRelationshipList relationshipList)
        {
            for(int i=0; i<relationshipLists.Count; i++)
            {
                var r = relationshipLists[i];
                if (r.ItemRequest.Equals(request))
                {
                    relationshipList = r;
                    return true;
                }
            }

            relationshipList = default;
            return false;
        }
    }

    public struct ItemRelationshipsRequest
    {
        [JsonIgnore]
        public ItemRequest[] ItemRequests
        {
            set => ItemNumbersString = string.Join(",", value.Select(r=>r.ToItemTypeString()));
        }

        [JsonProperty("ItemNoList")]
        public string ItemNumbersString { get; private set; }

        [JsonIgnore]
        public ItemRelationshipType[] RelationshipTypes
        {
            set => RelationshipTypesString = string.Join(",", value.Select(r => (int)r));
        }
        [JsonProperty("Relationships")]
        public string RelationshipTypesString { get; private set; }
    }

    public struct ItemRelationshipsResponse
    {
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        [JsonIgnore]
        public bool IsOk => ErrorCode == "EC_OK";

        [JsonProperty("data")]
        public ItemRelationshipList[] Data { get; set; }
    }
}
