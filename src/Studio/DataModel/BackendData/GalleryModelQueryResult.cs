using System.Collections.Generic;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// The models of a gallery query and how many there are in all.
    /// </summary>
    public class GalleryModelQueryResult
    {
        public IReadOnlyList<GalleryModel> Results { get; set; }
        public int TotalResults { get; set; }
    }
}
