/*
 * Read-only source of the Unity materials for each brick finish and edge variant, plus the edge
 * colors, so renderers fetch them all from one object.
 */
using UnityEngine;

namespace Studio.Presentation.Configuration
{
	public interface IBrickMaterialConfiguration
	{
		Material EdgeMaterial { get; }
		Material LightEdgeMaterial { get; }
		Material DisabledEdgeMaterial { get; }
		Material TransparentEdgeMaterial { get; }
		Material DisabledMaterial { get; }
		Material ColoredVertexMaterial { get; }
		Material SolidMaterial { get; }
		Material ChromeMaterial { get; }
		Material TransparentMaterial { get; }
		Material PearlMaterial { get; }
		Material MetallicMaterial { get; }
		Material RubberMaterial { get; }
		Material TransparentRubberMaterial { get; }
		Material SatinMaterial { get; }
		Material MilkyMaterial { get; }
		Material GlitterMaterial { get; }
		Material SpeckleMaterialGold { get; }
		Material SpeckleMaterialSilver { get; }
		Material SpeckleMaterialCopper { get; }
		Material StringMaterial { get; }

		/// <summary>
		/// Each colored edge kind (dark, light and transparent) has a Normal and a Strong color,
		/// pairing with the three colored edge materials above.
		/// </summary>
		Color EdgeColorNormal { get; }
		Color LightEdgeColorNormal { get; }
		Color TransparentEdgeColorNormal { get; }
		Color EdgeColorStrong { get; }
		Color LightEdgeColorStrong { get; }
		Color TransparentEdgeColorStrong { get; }
	}
}
