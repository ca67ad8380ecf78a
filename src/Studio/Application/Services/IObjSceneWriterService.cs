/*
 * Writes the scene as an OBJ file at a path, taking a transform matrix. It runs asynchronously
 * with optional progress.
 */
using System;
using Studio.DataModel.Info;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Studio.Application.Services
{
    public interface IObjSceneWriterService
    {
        UniTask WriteSceneAsObjAsync(string objPath, Matrix4x4 transform, IProgress<BasicProgressData> progress = null);
    }
}
