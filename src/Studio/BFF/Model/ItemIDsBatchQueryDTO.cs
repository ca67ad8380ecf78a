/*
 * Wraps a list of item ids so that many can be sent in one request.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A batch of item ids to query.
    /// </summary>
    [DataContract(Name = "ItemIDsBatchQuery")]
    public class ItemIDsBatchQueryDTO
    {
        public ItemIDsBatchQueryDTO()
        {
        }

        /// <summary>
        /// Stores the given list reference itself, so later changes to that list show in Items.
        /// </summary>
        public ItemIDsBatchQueryDTO(List<ItemIDDTO> items)
        {
            Items = items;
        }

        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<ItemIDDTO> Items { get; set; }
    }
}
