/*
 * Returns a thumbnail texture for an LDraw model and color code. It defaults to 96 by 96, no cache
 * and no camera info.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.Camera;
using UnityEngine;

namespace Studio.Presentation.Utility
{
	public interface IThumbnailGenerator
	{
		UniTask<Texture2D> GetOrGenerateThumbnail(string ldrawModelname, int ldrawColorCode, CancellationToken cancellationToken, int width = 96, int height = 96, bool useCache = false, CameraControlInfo cameraControlInfo = null);
	}
}
