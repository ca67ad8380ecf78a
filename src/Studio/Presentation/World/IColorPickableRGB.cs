/*
 * Reports the color at a raycast hit on the implementing object.
 */
using UnityEngine;

namespace Studio.Presentation.World
{
	public interface IColorPickableRGB
	{
		Color GetHitColor(RaycastHit hit);
	}
}
