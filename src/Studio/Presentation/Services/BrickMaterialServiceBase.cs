/*
 * Base for services that choose Unity materials for brick meshes from a color code and a drawable
 * state. TryGetBrickMaterials is the entry point. Enabled-like states get per-color face
 * materials, a shared colored-vertex material and edge materials; disabled and collision states
 * get fixed disabled materials; any other state yields false. Face materials are cloned from a
 * template per color code, tinted by the subclass's GetFaceColor, and cached in two dictionaries
 * split by whether simplified materials apply. Three edge materials are cloned once in Init and
 * recolored whenever the outline-edge preference changes, and Dispose destroys every clone and
 * removes that subscription.
 */
using System.Collections.Generic;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Studio.Presentation.Configuration;
using Studio.Presentation.World;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.Services
{
    public abstract class BrickMaterialServiceBase : IBrickMaterialService, System.IDisposable
    {
        /// <summary>
        /// Property IDs are resolved once with Shader.PropertyToID so that material calls skip
        /// string lookups; subclasses reuse them.
        /// </summary>
        public static readonly int ParamTintColor = Shader.PropertyToID("_TintColor");
        public static readonly int ParamMode = Shader.PropertyToID("_Mode");
        public static readonly int ParamSrcBlend = Shader.PropertyToID("_SrcBlend");
        public static readonly int ParamDstBlend = Shader.PropertyToID("_DstBlend");
        public static readonly int ParamZWrite = Shader.PropertyToID("_ZWrite");
        public static readonly string KeywordAlphaPremultiply = "_ALPHAPREMULTIPLY_ON";
        public static readonly string KeywordAlphaBlend = "_ALPHABLEND_ON";

        protected readonly IColorLibrary ColorLibrary;
        protected readonly IBrickMaterialConfiguration MaterialConfiguration;
        protected readonly IAppearancePreferences AppearancePreferences;
        
        /// <summary>
        /// Keyed by color code. A single code can have entries in both dictionaries, because the
        /// simplified choice depends on ExistsInWorld and on the rendering quality at the time of
        /// each call.
        /// </summary>
        private readonly IDictionary<int, Material> _faceMaterialForColorCode = 
            new Dictionary<int, Material>();

        private readonly IDictionary<int, Material> _simplifiedFaceMaterialForColorCode =
            new Dictionary<int, Material>();

        /// <summary>
        /// Copies made in CreateCachedEdgeMaterials, so recoloring them leaves the configured
        /// assets untouched. Every brick of the matching edge type shares one copy.
        /// </summary>
        protected Material CachedEdgeMaterial;
        protected Material CachedLightEdgeMaterial;
        protected Material CachedTransparentEdgeMaterial;

        protected BrickMaterialServiceBase(
            IColorLibrary colorLibrary,
            IBrickMaterialConfiguration materialConfiguration,
            IAppearancePreferences appearancePreferences)
        {
            ColorLibrary = colorLibrary;
            MaterialConfiguration = materialConfiguration;
            AppearancePreferences = appearancePreferences;

            // The last-constructed service wins; Dispose clears it only while this instance is
            // still the registered one.
            IBrickMaterialService.Instance = this;
        }

        /// <summary>
        /// Zenject calls this after construction. The edge materials must exist before
        /// ConfigureCachedEdgeMaterials colors them, and subscribing last keeps the handler from
        /// running against unset fields.
        /// </summary>
        [Inject]
        public void Init()
        {
            CreateCachedEdgeMaterials();
            ConfigureCachedEdgeMaterials();
            AppearancePreferences.OutlineEdge.ValueChanged += HandleOutlineEdgeChanged;
        }

        protected virtual void CreateCachedEdgeMaterials()
        {
            CachedEdgeMaterial = Object.Instantiate(MaterialConfiguration.EdgeMaterial);
            CachedLightEdgeMaterial = Object.Instantiate(MaterialConfiguration.LightEdgeMaterial);
            CachedTransparentEdgeMaterial = Object.Instantiate(MaterialConfiguration.TransparentEdgeMaterial);
        }

        /// <summary>
        /// Uses the strong colors when outline edges are on and the normal colors otherwise.
        /// Because the materials are shared, the edges of every brick change at once.
        /// </summary>
        protected virtual void ConfigureCachedEdgeMaterials()
        {
            var outlineEdgeOn = AppearancePreferences.OutlineEdge.Value;

            var edgeColor = (outlineEdgeOn)
                ? MaterialConfiguration.EdgeColorStrong
                : MaterialConfiguration.EdgeColorNormal;

            var lightEdgeColor = (outlineEdgeOn)
                ? MaterialConfiguration.LightEdgeColorStrong
                : MaterialConfiguration.LightEdgeColorNormal;
            
            var transparentEdgeColor = (outlineEdgeOn)
                ? MaterialConfiguration.TransparentEdgeColorStrong
                : MaterialConfiguration.TransparentEdgeColorNormal;
            
            SetColor(CachedEdgeMaterial, edgeColor);
            SetColor(CachedLightEdgeMaterial, lightEdgeColor);
            SetColor(CachedTransparentEdgeMaterial, transparentEdgeColor);
        }

        /// <summary>
        /// Shaders that expose _TintColor receive the color there; any other shader falls back to
        /// Material.color.
        /// </summary>
        private void SetColor(Material material, Color color)
        {
            if (material.HasProperty(ParamTintColor))
            {
                material.SetColor(ParamTintColor, color);
            }
            else
            {
                material.color = color;
            }
        }

        /// <summary>
        /// Simplified materials apply to any brick not in the world, and to world bricks when
        /// rendering quality is 3 or lower. For example, quality 4 with ExistsInWorld true gives
        /// the full materials.
        /// </summary>
        protected virtual bool ShouldUseSimpleMaterials(in BrickMaterialParameters parameters)
        {
            return !parameters.ExistsInWorld || AppearancePreferences.RenderingQuality.Value <= 3;
        }

        /// <summary>
        /// Maps the color's type to a template material. Only Chrome and Metallic depend on the
        /// simplified flag, and in that case they fall back to the solid material. Speckle picks
        /// copper for code 75, gold for 133 and silver for any other code. Rubber with alpha below
        /// 1 uses the transparent rubber material. Unknown codes and unlisted types use the solid
        /// material.
        /// </summary>
        protected virtual Material GetBaseFaceMaterial(in BrickMaterialParameters parameters)
        {
            var studioColor = ColorLibrary.GetStudioColorForLDrawCode(parameters.ColorCode);
            var useSimpleMaterials = ShouldUseSimpleMaterials(parameters);

            if (studioColor != null)
            {
                return studioColor.ColorType switch
                {
                    ColorType.Solid => MaterialConfiguration.SolidMaterial,
                    ColorType.Transparent => MaterialConfiguration.TransparentMaterial,
                    ColorType.Chrome => useSimpleMaterials
                        ? MaterialConfiguration.SolidMaterial
                        : MaterialConfiguration.ChromeMaterial,
                    ColorType.Pearl => MaterialConfiguration.PearlMaterial,
                    ColorType.Metallic => useSimpleMaterials
                        ? MaterialConfiguration.SolidMaterial
                        : MaterialConfiguration.MetallicMaterial,
                    ColorType.Milky => MaterialConfiguration.MilkyMaterial,
                    ColorType.Glitter => MaterialConfiguration.GlitterMaterial,
                    ColorType.Speckle => parameters.ColorCode switch
                    {
                        75 => MaterialConfiguration.SpeckleMaterialCopper,
                        133 => MaterialConfiguration.SpeckleMaterialGold,
                        _ => MaterialConfiguration.SpeckleMaterialSilver
                    },
                    ColorType.Rubber => studioColor.Alpha < 1
                        ? MaterialConfiguration.TransparentRubberMaterial
                        : MaterialConfiguration.RubberMaterial,
                    ColorType.Satin => MaterialConfiguration.SatinMaterial,
                    _ => MaterialConfiguration.SolidMaterial
                };
            }

            return MaterialConfiguration.SolidMaterial;
        }

        /// <summary>
        /// The dictionary choice here has to match SaveCachedFaceMaterial, or entries would be
        /// stored in one cache and looked up in the other.
        /// </summary>
        protected virtual bool TryGetCachedFaceMaterial(in BrickMaterialParameters parameters, out Material material)
        {
            var materialForCode = ShouldUseSimpleMaterials(parameters)
                ? _simplifiedFaceMaterialForColorCode
                : _faceMaterialForColorCode;
            
            return materialForCode.TryGetValue(parameters.ColorCode, out material);
        }

        protected virtual void SaveCachedFaceMaterial(in BrickMaterialParameters parameters, Material material)
        {
            var materialForCode = ShouldUseSimpleMaterials(parameters)
                ? _simplifiedFaceMaterialForColorCode
                : _faceMaterialForColorCode;
            
            materialForCode[parameters.ColorCode] = material;
        }

        /// <summary>
        /// On a cache miss this clones the template, tints the clone with GetFaceColor and appends
        /// the color code to its name. Later calls with the same code and the same simplified
        /// choice get that clone back, even if the color library has changed since, until
        /// ClearCachedMaterials runs.
        /// </summary>
        protected virtual Material GetFaceMaterial(in BrickMaterialParameters parameters)
        {
            if (TryGetCachedFaceMaterial(parameters, out var material))
            {
                return material;
            }
            
            var baseMaterial = GetBaseFaceMaterial(parameters);
            var newMaterial = Object.Instantiate(baseMaterial);
            newMaterial.color = GetFaceColor(parameters);
            newMaterial.name += $" (ColorCode {parameters.ColorCode})";

            SaveCachedFaceMaterial(parameters, newMaterial);
            return newMaterial;
         }

        /// <summary>
        /// Subclasses decide which palette a color code maps to; the result is applied only when a
        /// clone is first created.
        /// </summary>
        protected abstract Color GetFaceColor(in BrickMaterialParameters parameters);

        /// <summary>
        /// Colored-vertex faces share the configured asset directly, so it is not cloned, cached or
        /// destroyed here.
        /// </summary>
        protected virtual Material GetColoredFaceMaterial(in BrickMaterialParameters parameters)
        {
            return MaterialConfiguration.ColoredVertexMaterial;
        }

        /// <summary>
        /// Color code 0 in the opaque-like types gets the light edge material. Transparent-like
        /// types share the transparent edge material. Unknown codes and unlisted types get the
        /// normal edge material.
        /// </summary>
        protected virtual Material GetEdgeMaterial(in BrickMaterialParameters parameters)
        {
            var studioColor = ColorLibrary.GetStudioColorForLDrawCode(parameters.ColorCode);
            if (studioColor != null)
            {
                return studioColor.ColorType switch
                {
                    ColorType.Solid or
                    ColorType.Chrome or
                    ColorType.Pearl or
                    ColorType.Metallic or
                    ColorType.Speckle or
                    ColorType.Rubber => parameters.ColorCode == 0 ? CachedLightEdgeMaterial : CachedEdgeMaterial,
                        ColorType.Transparent or
                        ColorType.Milky or
                        ColorType.Glitter or
                        ColorType.Satin => CachedTransparentEdgeMaterial,
                    _ => CachedEdgeMaterial
                };
            }

            return CachedEdgeMaterial;
        }

        /// <summary>
        /// The disabled materials are configured assets returned directly, so every disabled brick
        /// shares them regardless of color.
        /// </summary>
        protected virtual Material GetDisabledFaceMaterial(in BrickMaterialParameters parameters)
        {
            return MaterialConfiguration.DisabledMaterial;
        }

        protected virtual Material GetDisabledColoredFaceMaterial(in BrickMaterialParameters parameters)
        {
            return MaterialConfiguration.DisabledMaterial;
        }
        
        protected virtual Material GetDisabledEdgeMaterial(in BrickMaterialParameters parameters)
        {
            return MaterialConfiguration.DisabledEdgeMaterial;
        }

        /// <summary>
        /// The materials start as default, so fields for parts the brick lacks stay unset. Only the
        /// enabled-like branch sets AllowTexture, and the disabled and collision branch leaves it
        /// at its default.
        /// </summary>
        public virtual bool TryGetBrickMaterials(
            in BrickMaterialParameters parameters,
            out BrickMaterials materials)
        {
            materials = default;
            switch (parameters.State)
            {
                case DrawableElementState.Enable:
                case DrawableElementState.ExitCollision:
                case DrawableElementState.DisableWithoutGhost:
                    if (parameters.HasFace)
                    {
                        materials.MaterialForFace = GetFaceMaterial(parameters);
                    }
                    if (parameters.HasColoredFace)
                    {
                        materials.MaterialForColoredFace = GetColoredFaceMaterial(parameters);
                    }
                    if (parameters.HasEdge)
                    {
                        materials.MaterialForEdge = GetEdgeMaterial(parameters);
                    }
                    materials.AllowTexture = true;
                    return true;

                case DrawableElementState.Disable:
                case DrawableElementState.Collision:
                    if (parameters.HasFace)
                    {
                        materials.MaterialForFace = GetDisabledFaceMaterial(parameters);
                    }
                    if (parameters.HasColoredFace)
                    {
                        materials.MaterialForColoredFace = GetDisabledColoredFaceMaterial(parameters);
                    }
                    if (parameters.HasEdge)
                    {
                        materials.MaterialForEdge = GetDisabledEdgeMaterial(parameters);
                    }
                    return true;

                // Any state outside both groups returns false with materials left at default; an
                // override can handle such states before calling this method.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only the edge colors depend on the outline preference, so the face caches are left
        /// intact.
        /// </summary>
        private void HandleOutlineEdgeChanged(bool oldValue, bool newValue)
        {
            ConfigureCachedEdgeMaterials();
        }

        /// <summary>
        /// DestroyImmediate frees the cloned materials at once, and the dictionaries are cleared
        /// afterwards so they never hold destroyed objects. The next GetFaceMaterial call rebuilds
        /// entries on demand.
        /// </summary>
        protected virtual void ClearCachedMaterials()
        {
            foreach (var (_, material) in _simplifiedFaceMaterialForColorCode)
            {
                Object.DestroyImmediate(material);
            }

            foreach (var (_, material) in _faceMaterialForColorCode)
            {
                Object.DestroyImmediate(material);
            }
            
            _simplifiedFaceMaterialForColorCode.Clear();
            _faceMaterialForColorCode.Clear();
        }

        /// <summary>
        /// The edge fields are tested with Unity's object-to-bool conversion, which is false for
        /// null or destroyed objects, so Dispose also works when Init never ran.
        /// </summary>
        public virtual void Dispose()
        {
            ClearCachedMaterials();

            if (CachedEdgeMaterial)
            {
                Object.DestroyImmediate(CachedEdgeMaterial);
            }
            if (CachedLightEdgeMaterial)
            {
                Object.DestroyImmediate(CachedLightEdgeMaterial);
            }
            if (CachedTransparentEdgeMaterial)
            {
                Object.DestroyImmediate(CachedTransparentEdgeMaterial);
            }
            CachedEdgeMaterial = null;
            CachedLightEdgeMaterial = null;
            CachedTransparentEdgeMaterial = null;
            
            if (ReferenceEquals(IBrickMaterialService.Instance, this))
            {
                IBrickMaterialService.Instance = null;
            }

            AppearancePreferences.OutlineEdge.ValueChanged -= HandleOutlineEdgeChanged;
        }
    }
}
