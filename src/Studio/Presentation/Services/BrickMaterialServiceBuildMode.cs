/*
 * Build-mode material service. Face colors come from the library's standard color for each code.
 * String parts get their own template material and their own cache, and the stability-test state
 * is drawn through the normal face and edge paths with a substitute color code. On top of the base
 * recoloring, the blend setup of the transparent edge material also switches with the outline-edge
 * preference.
 */
using System.Collections.Generic;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.Presentation.Configuration;
using Studio.Presentation.World;
using UnityEngine;
using UnityEngine.Rendering;

namespace Studio.Presentation.Services
{
    public class BrickMaterialServiceBuildMode : BrickMaterialServiceBase
    {
        /// <summary>
        /// Keyed by color code and kept apart from the base caches, so a string part and a regular
        /// brick of the same color get different materials. This cache ignores the
        /// simplified-material split.
        /// </summary>
        private readonly Dictionary<int, Material> _faceMaterialForString = 
            new Dictionary<int, Material>();

        public BrickMaterialServiceBuildMode(
            IColorLibrary colorLibrary,
            IBrickMaterialConfiguration materialConfiguration,
            IAppearancePreferences appearancePreferences) :
            base(colorLibrary, materialConfiguration, appearancePreferences)
        { }

        protected override void ConfigureCachedEdgeMaterials()
        {
            base.ConfigureCachedEdgeMaterials();

            // With outline off, the material gets mode 2 with source-alpha blending, no depth
            // writes and the alpha-blend keyword. With outline on, it gets mode 3 and the
            // premultiply keyword in place of alpha blend. The keyword of the other branch is
            // disabled in each case, so only one of the two is active.
            if (AppearancePreferences.OutlineEdge.Value == false)
            {
                CachedTransparentEdgeMaterial.SetFloat(ParamMode, 2);
                CachedTransparentEdgeMaterial.DisableKeyword(KeywordAlphaPremultiply);
                CachedTransparentEdgeMaterial.SetInt(ParamSrcBlend, (int) BlendMode.SrcAlpha);
                CachedTransparentEdgeMaterial.SetInt(ParamDstBlend, (int) BlendMode.OneMinusSrcAlpha);
                CachedTransparentEdgeMaterial.SetInt(ParamZWrite, 0);
                CachedTransparentEdgeMaterial.EnableKeyword(KeywordAlphaBlend);
            }
            else
            {
                CachedTransparentEdgeMaterial.SetFloat(ParamMode, 3);
                CachedTransparentEdgeMaterial.DisableKeyword(KeywordAlphaBlend);
                CachedTransparentEdgeMaterial.EnableKeyword(KeywordAlphaPremultiply);
            }
        }

        /// <summary>
        /// Checked before the color type, so a string part uses the string material whatever its
        /// color type is.
        /// </summary>
        protected override Material GetBaseFaceMaterial(in BrickMaterialParameters parameters)
        {
            if (parameters.IsString)
            {
                return MaterialConfiguration.StringMaterial;
            }
            return base.GetBaseFaceMaterial(parameters);
        }

        protected override Color GetFaceColor(in BrickMaterialParameters parameters)
        {
            return ColorLibrary.GetColorForLDrawCode(parameters.ColorCode);
        }

        protected override bool TryGetCachedFaceMaterial(in BrickMaterialParameters parameters, out Material material)
        {
            if (parameters.IsString)
            {
                return _faceMaterialForString.TryGetValue(parameters.ColorCode, out material);
            }
            return base.TryGetCachedFaceMaterial(parameters, out material);
        }

        protected override void SaveCachedFaceMaterial(in BrickMaterialParameters parameters, Material material)
        {
            if (parameters.IsString)
            {
                _faceMaterialForString[parameters.ColorCode] = material;
                return;
            }
            base.SaveCachedFaceMaterial(parameters, material);
        }

        /// <summary>
        /// IsString is forced off, so the string material and cache are bypassed. The face comes
        /// from the same cache as a normal brick of the substitute color. This method always
        /// returns true and leaves AllowTexture at its default.
        /// </summary>
        private bool GetMaterialsForStabilityTest(in BrickMaterialParameters parameters, out BrickMaterials materials)
        {
            materials = default;
            var stabilityTestParameters = parameters; 
            stabilityTestParameters.ColorCode = parameters.ColorCodeForStabilityTest;
            stabilityTestParameters.IsString = false;

            if (stabilityTestParameters.HasFace)
            {
                materials.MaterialForFace = GetFaceMaterial(in stabilityTestParameters);
            }
            if (stabilityTestParameters.HasColoredFace)
            {
                materials.MaterialForColoredFace = GetColoredFaceMaterial(in stabilityTestParameters);
            }
            if (stabilityTestParameters.HasEdge)
            {
                materials.MaterialForEdge = GetEdgeMaterial(in stabilityTestParameters);
            }
            return true;
        }

        public override bool TryGetBrickMaterials(
            in BrickMaterialParameters parameters, out BrickMaterials materials)
        {
            // StabilityTest is handled before the base switch, which would otherwise return false
            // for it.
            if (parameters.State == DrawableElementState.StabilityTest)
            {
                return GetMaterialsForStabilityTest(in parameters, out materials);
            }

            return base.TryGetBrickMaterials(in parameters, out materials);
        }

        /// <summary>
        /// Also destroys the string-part clones, so Dispose in the base releases all three caches.
        /// </summary>
        protected override void ClearCachedMaterials()
        {
            base.ClearCachedMaterials();
            
            foreach (var (_, material) in _faceMaterialForString)
            {
                Object.DestroyImmediate(material);
            }
            
            _faceMaterialForString.Clear();
        }
    }
}
