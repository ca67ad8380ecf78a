/*
 * Hit-tests and renders an orientation cube from a state passed in on each call rather than
 * stored, so callers can share one instance.
 */
using Studio.Presentation.Camera;
using UnityEngine;

namespace Studio.Presentation.Services
{
	public interface ISharedCameraOrientationCubeService
	{
		bool TryGetHitCubeFaceForClickPoint(IOrientationCube.CubeState state, Vector2 viewportPosition, out CubeFace face);
		void RenderCubeToTexture(IOrientationCube.CubeState state, RenderTexture target);
	}
}
