/*
 * An asset that holds the material references and edge colors assigned in the inspector. Each one
 * is exposed through a read-only property named like its field without the underscore. Nothing is
 * computed, and an unassigned slot simply returns null.
 */
using UnityEngine;

namespace Studio.Presentation.Configuration
{
    /// <summary>
    /// A ScriptableObject, so one asset instance can be shared by every consumer of
    /// IBrickMaterialConfiguration. No setters exist, so its values change only by editing the
    /// asset.
    /// </summary>
    public class BrickMaterialConfiguration : ScriptableObject, IBrickMaterialConfiguration
    {
        [SerializeField]
        private Material _edgeMaterial;
        [SerializeField]
        private Material _lightEdgeMaterial;
        [SerializeField]
        private Material _disabledEdgeMaterial;
        [SerializeField]
        private Material _transparentEdgeMaterial;
        [SerializeField]
        private Material _disabledMaterial;
        [SerializeField]
        private Material _coloredVertexMaterial;
        [SerializeField]
        private Material _solidMaterial;
        [SerializeField]
        private Material _chromeMaterial;
        [SerializeField]
        private Material _transparentMaterial;
        [SerializeField]
        private Material _pearlMaterial;
        [SerializeField]
        private Material _metallicMaterial;
        [SerializeField]
        private Material _rubberMaterial;
        [SerializeField]
        private Material _transparentRubberMaterial;
        [SerializeField]
        private Material _satinMaterial;
        [SerializeField]
        private Material _milkyMaterial;
        [SerializeField]
        private Material _glitterMaterial;
        [SerializeField]
        private Material _speckleMaterialGold;
        [SerializeField]
        private Material _speckleMaterialSilver;
        [SerializeField]
        private Material _speckleMaterialCopper;
        [SerializeField]
        private Material _stringMaterial;

        /// <summary>
        /// The getters hand out the referenced Material assets themselves. Changing a property on
        /// one alters it for every renderer that uses that material.
        /// </summary>
        public Material EdgeMaterial => _edgeMaterial;
        public Material LightEdgeMaterial => _lightEdgeMaterial;
        public Material DisabledEdgeMaterial => _disabledEdgeMaterial;
        public Material TransparentEdgeMaterial => _transparentEdgeMaterial;
        public Material DisabledMaterial => _disabledMaterial;
        public Material ColoredVertexMaterial => _coloredVertexMaterial;
        public Material SolidMaterial => _solidMaterial;
        public Material ChromeMaterial => _chromeMaterial;
        public Material TransparentMaterial => _transparentMaterial;
        public Material PearlMaterial => _pearlMaterial;
        public Material MetallicMaterial => _metallicMaterial;
        public Material RubberMaterial => _rubberMaterial;
        public Material TransparentRubberMaterial => _transparentRubberMaterial;
        public Material SatinMaterial => _satinMaterial;
        public Material MilkyMaterial => _milkyMaterial;
        public Material GlitterMaterial => _glitterMaterial;
        public Material SpeckleMaterialGold => _speckleMaterialGold;
        public Material SpeckleMaterialSilver => _speckleMaterialSilver;
        public Material SpeckleMaterialCopper => _speckleMaterialCopper;
        public Material StringMaterial => _stringMaterial;

        /// <summary>
        /// Edge colors come in a Normal and a Strong variant for each of the dark, light and
        /// transparent edge kinds. By default only the transparent pair differs.
        /// </summary>
        [SerializeField]
        private Color _edgeColorNormal = Color.black;

        [SerializeField]
        private Color _lightEdgeColorNormal = Color.white;

        /// <summary>
        /// Black at alpha 0.1 by default, half the 0.2 alpha of the strong variant.
        /// </summary>
        [SerializeField]
        private Color _transparentEdgeColorNormal = new Color(0, 0, 0, 0.1f);

        [SerializeField]
        private Color _edgeColorStrong = Color.black;

        [SerializeField]
        private Color _lightEdgeColorStrong = Color.white;

        [SerializeField]
        private Color _transparentEdgeColorStrong = new Color(0, 0, 0, 0.2f);

        /// <summary>
        /// Read-only views of the colors above. The initializer defaults apply only until the asset
        /// stores its own values.
        /// </summary>
        public Color EdgeColorNormal => _edgeColorNormal;
        public Color LightEdgeColorNormal => _lightEdgeColorNormal;
        public Color TransparentEdgeColorNormal => _transparentEdgeColorNormal;
        public Color EdgeColorStrong => _edgeColorStrong;
        public Color LightEdgeColorStrong => _lightEdgeColorStrong;
        public Color TransparentEdgeColorStrong => _transparentEdgeColorStrong;
    }
}
