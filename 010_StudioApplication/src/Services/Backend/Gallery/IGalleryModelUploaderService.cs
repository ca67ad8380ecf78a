using Studio.Application.Exceptions;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Studio.DataModel.BackendData;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Mapping;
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
