/*
 * Sends a named wanted list with its items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A wanted list to upload.
    /// </summary>
    [DataContract(Name = "UploadWantedListRequest")]
    public class UploadWantedListRequestDTO
    {
        public UploadWantedListRequestDTO()
        {
        }

        /// <summary>
        /// Stores the name and the list reference as given; the list is not copied, so changes
        /// after construction show in Items.
        /// </summary>
        public UploadWantedListRequestDTO(string name, List<WantedItemDTO> items)
        {
            Name = name;
            Items = items;
        }

        [DataMember(Name = "name", EmitDefaultValue = true)]
        public string Name { get; set; }

        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<WantedItemDTO> Items { get; set; }
    }
}
