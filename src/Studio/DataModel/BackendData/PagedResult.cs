using System.Collections.Generic;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// One page of a longer result.
    /// </summary>
    public class PagedResult<T>
    {
        public T[] Items { get; set; }
        public int PageNumber { get; set; }
        public int TotalCount { get; set; }
    }
}
