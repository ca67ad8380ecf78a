using System;
using Newtonsoft.Json;
using ItemCondition = Studio.NorveVik.Enums.Catalog.ItemCondition;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// Price guide of a part in one color: average prices of new and used pieces, over recent
    /// sales and over what is for sale now, in Currency. A price of 0 or less means no data.
    /// Refreshed after a day.
    /// </summary>
    public class BrickPriceInfo
    {
        private static readonly TimeSpan k_MaxAge = TimeSpan.FromDays(1);

        public string Currency { get; }
        public double AveragePriceNewSold { get; }
        public double AveragePriceNewAvailable { get; }
        public double AveragePriceUsedSold { get; }
        public double AveragePriceUsedAvailable { get; }
        public DateTime UpdatedTime { get; set; } = DateTime.Now;

        [JsonIgnore]
        public bool IsNeedUpdate => DateTime.Now - UpdatedTime > k_MaxAge;

        [JsonConstructor]
        public BrickPriceInfo(string currency, double averagePriceNewSold, double averagePriceNewAvailable,
            double averagePriceUsedSold, double averagePriceUsedAvailable)
        {
            Currency = currency;
            AveragePriceNewSold = averagePriceNewSold;
            AveragePriceNewAvailable = averagePriceNewAvailable;
            AveragePriceUsedSold = averagePriceUsedSold;
            AveragePriceUsedAvailable = averagePriceUsedAvailable;
        }

        /// <summary>
        /// The price for the condition from the source (Stock/Current: for sale now;
        /// LastSales/LastSixMonths: sold). With fallback, a source without data gives the other
        /// source's price. Any takes new pieces' price, or used when new has none. Returns 0 or
        /// less when there is no data.
        /// </summary>
        public double GetPrice(ItemCondition condition, PriceGuideSource source, bool useFallback)
        {
            if (condition == ItemCondition.Any)
            {
                var newPrice = GetPrice(ItemCondition.New, source, useFallback);
                return newPrice > 0 ? newPrice : GetPrice(ItemCondition.Used, source, useFallback);
            }

            bool isNew = condition == ItemCondition.New;
            double available = isNew ? AveragePriceNewAvailable : AveragePriceUsedAvailable;
            double sold = isNew ? AveragePriceNewSold : AveragePriceUsedSold;
            bool fromStock = source == PriceGuideSource.Stock;

            double price = fromStock ? available : sold;
            if (price <= 0 && useFallback)
                price = fromStock ? sold : available;
            return price;
        }
    }
}
