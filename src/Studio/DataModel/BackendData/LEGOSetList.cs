using System.Collections.Generic;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// The sets of one page of a set category query and how many there are in all.
    /// </summary>
    public class LEGOSetList
    {
        public List<LEGOSetInfo> Results { get; set; }
        public int TotalResults { get; set; }
    }
}
