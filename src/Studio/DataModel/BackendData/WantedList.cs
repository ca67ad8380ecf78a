using System.Collections.Generic;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A named list of wanted items; NumberOfUnknownItems counts parts that had no catalog number and were left out.
    /// </summary>
    public class WantedList
    {
        public string Name { get; set; }
        public List<WantedItem> Items { get; set; } = new List<WantedItem>();
        public int NumberOfUnknownItems { get; set; }
    }
}
