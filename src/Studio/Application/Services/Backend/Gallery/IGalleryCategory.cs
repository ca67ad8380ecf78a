using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;

namespace Studio.Application.Services.Backend.Gallery
{
    /// <summary>
    /// A named gallery category that pages through its models.
    /// </summary>
    public interface IGalleryCategory
    {
        string Name { get; }
        UniTask<GalleryModelQueryResult> GetModelsAsync(int page, int pageSize, GalleryModelQueryParameters param);
    }
}
