/*
 * Describes a disposable cube that is drawn into a render texture and hit-tested at viewport
 * points. Its rotation and hovered face are held in a settable CubeState, and instances come from
 * the Zenject factory.
 */
using System;
using Zenject;
using UnityEngine;

namespace Studio.Presentation.Camera
{
	public enum CubeFace
	{
		Front,
		Back,
		Left,
		Right,
		Top,
		Bottom
	}

	public interface IOrientationCube : IDisposable
	{
		CubeState State { get; set; }

		bool RaycastAtViewportPoint(Vector2 viewportPosition, out CubeFace hitFace);

		void RenderToTexture(RenderTexture renderTexture);

		public struct CubeState : IEquatable<CubeState>
		{
			public Quaternion Rotation { get; set; }
			public CubeFace? HoveredFace { get; set; }

			public override string ToString() => $"(Rotation: {Rotation}, HoveredFace: {HoveredFace})";

			public bool Equals(CubeState other)
			{
				// Two states are equal only when Quaternion.Equals matches exactly and both
				// hovered faces match, with null counting as equal to null.
				return Rotation.Equals(other.Rotation) && HoveredFace == other.HoveredFace;
			}

			public override bool Equals(object obj)
			{
				return obj is CubeState state && Equals(state);
			}

			public override int GetHashCode() => HashCode.Combine(Rotation, HoveredFace);
		}

		public class Factory : PlaceholderFactory<IOrientationCube> { }
	}
}
