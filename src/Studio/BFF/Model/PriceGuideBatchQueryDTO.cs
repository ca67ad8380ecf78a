using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Items in colours to get price guides for, with the VAT to apply.
    /// </summary>
    [DataContract(Name = "PriceGuideBatchQuery")]
    public class PriceGuideBatchQueryDTO
    {
        public PriceGuideBatchQueryDTO()
        {
        }

        public PriceGuideBatchQueryDTO(List<ItemIDWithColorDTO> items, VATTypeDTO vatType)
        {
            Items = items;
            VatType = vatType;
        }

        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<ItemIDWithColorDTO> Items { get; set; }

        [DataMember(Name = "vatType", EmitDefaultValue = true)]
        public VATTypeDTO VatType { get; set; }
    }
}
