/*
 * Holds four average prices for one item number and colour id: new and used, each for sold and for
 * available listings.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Average prices of an item in one colour, new and used, sold and for sale.
    /// </summary>
    [DataContract(Name = "PriceGuideItem")]
    public class PriceGuideItemDTO
    {
        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        [DataMember(Name = "colorId", EmitDefaultValue = false)]
        public int ColorId { get; set; }

        /// <summary>
        /// The prices are doubles skipped at 0.0, so a missing average and a real zero read back
        /// the same; no currency is carried in this type.
        /// </summary>
        [DataMember(Name = "averagePriceNewSold", EmitDefaultValue = false)]
        public double AveragePriceNewSold { get; set; }

        [DataMember(Name = "averagePriceNewAvailable", EmitDefaultValue = false)]
        public double AveragePriceNewAvailable { get; set; }

        [DataMember(Name = "averagePriceUsedSold", EmitDefaultValue = false)]
        public double AveragePriceUsedSold { get; set; }

        [DataMember(Name = "averagePriceUsedAvailable", EmitDefaultValue = false)]
        public double AveragePriceUsedAvailable { get; set; }
    }
}
