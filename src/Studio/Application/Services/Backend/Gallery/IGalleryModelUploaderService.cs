using Studio.DataModel.BackendData;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Studio.Application.Services.Backend.Gallery
{
    /// <summary>
    /// Uploads a model file to the gallery.
    /// </summary>
    public interface IGalleryModelUploaderService
    {
        UniTask<ModelUploadResult> UploadModelAsync(System.IO.Stream streamFile, string modelName, CancellationToken cancellationToken);
    }
}
