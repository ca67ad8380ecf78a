/*
 * Keeps four average prices, new or used and sold or in stock, copied from a price-guide record,
 * and picks one of them on request. The parameterless GetPrice takes its choice from
 * BelleMexConfig, and the flagged overload does the picking.
 */
using Studio.BFF.Model;
using System;
using Zenject;

public class BLBrickPriceInfo
{
    public double NewSold { get; set; }
    public double NewStock { get; set; }

    public double UsedSold { get; set; }
    public double UsedStock { get; set; }
    public string Currency { get; set; }
    public DateTime LastUpdatedTime { get; set; }
    /// <summary>
    /// True once the values are over a day old: values set 25 hours ago give TotalDays of about
    /// 1.04.
    /// </summary>
    public bool IsNeedUpdate => (DateTime.Now - LastUpdatedTime).TotalDays > 1;

    public BLBrickPriceInfo()
    {
    }
    /// <summary>
    /// Zenject's constructor: it takes the currency from the config's default currency and keeps
    /// the config for the parameterless GetPrice.
    /// </summary>
    [Inject]
    public BLBrickPriceInfo(BelleMexConfig belleMexConfig,PriceGuideItemDTO priceGuide) : this(belleMexConfig.DefaultCurrency.Code, priceGuide)
    {
        BelleMexConfig = belleMexConfig;
    }

    /// <summary>
    /// This constructor leaves BelleMexConfig null, so GetPrice() returns -1 until the config is
    /// assigned.
    /// </summary>
    public BLBrickPriceInfo(string currency, PriceGuideItemDTO priceGuide)
    {
        Currency = currency;
        LastUpdatedTime = DateTime.Now;

        NewSold = priceGuide.AveragePriceNewSold;
        UsedSold = priceGuide.AveragePriceUsedSold;

        NewStock = priceGuide.AveragePriceNewAvailable;
        UsedStock = priceGuide.AveragePriceUsedAvailable;
    }

    public BelleMexConfig BelleMexConfig { private get; set; }
    public double GetPrice()
    {
        if (BelleMexConfig == null)
        {
            return -1;
        }
        return GetPrice(BelleMexConfig.PriceGuideIsUsingNew, BelleMexConfig.PriceGuideIsUsingStock, BelleMexConfig.IsEnabledPriceGuideFallBackOption);
    }

    /// <summary>
    /// Example with newParts and inStock: NewStock -1 and UsedStock 3.5 return 3.5 with fallback
    /// and -1 without. Fallback only swaps new for used within the same sold or stock kind, and it
    /// returns the substitute even when that value is negative too.
    /// </summary>
    public double GetPrice(bool newParts, bool inStock,bool useFallbackPrice = true)
    {
        if (newParts)
        {
            if (inStock)
            {
                if (NewStock < 0 & useFallbackPrice)
                {
                    return UsedStock;
                }
                return NewStock;
            }
            else
            {
                if (NewSold < 0 & useFallbackPrice)
                {
                    return UsedSold;
                }
                return NewSold;
            }
        }
        else
        {
            if (inStock)
            {
                if (UsedStock < 0 & useFallbackPrice)
                {
                    return NewStock;
                }
                return UsedStock;
            }
            else
            {
                if (UsedSold < 0 & useFallbackPrice)
                {
                    return NewSold;
                }
                return UsedSold;
            }
        }
    }
}
