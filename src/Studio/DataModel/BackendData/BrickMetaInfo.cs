using System;
using Newtonsoft.Json;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// What the catalog says about a part: weight and the colors it exists in. Refreshed after a week.
    /// </summary>
    public class BrickMetaInfo
    {
        public double Weight { get; set; }
        public BrickColorInfo[] AvailableColors { get; set; }
        public DateTime LastUpdatedTime { get; set; }

        private static readonly TimeSpan k_MaxAge = TimeSpan.FromDays(7);

        [JsonIgnore]
        public bool IsNeedToUpdate => DateTime.Now - LastUpdatedTime > k_MaxAge;
    }
}
