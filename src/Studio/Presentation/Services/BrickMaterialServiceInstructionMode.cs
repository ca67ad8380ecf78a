/*
 * Instruction-mode material service: face colors come from the library's instruction colors, and
 * the instruction-mode state chooses between the CMYK palette and the other one. When that setting
 * changes, every cached face material is destroyed and a ColorMapChangedSignal is fired, so faces
 * are rebuilt with the new colors on the next request. The transparent edge material always uses
 * the mode-3 premultiply setup, whatever the outline preference is.
 */
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.Application.Services.InstructionMaker;
using Studio.Application.Signals;
using Studio.Presentation.Configuration;
using Studio.Presentation.World;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.Services
{
    public class BrickMaterialServiceInstructionMode : BrickMaterialServiceBase
    {
        private readonly IInstructionModeStateService _instructionModeStateService;
        private readonly SignalBus _signalBus;

        public BrickMaterialServiceInstructionMode(
            IColorLibrary colorLibrary,
            IBrickMaterialConfiguration materialConfiguration,
            IAppearancePreferences appearancePreferences,
            IInstructionModeStateService instructionModeStateService,
            SignalBus signalBus) :
            base(colorLibrary, materialConfiguration, appearancePreferences)
        {
            _instructionModeStateService = instructionModeStateService;
            _signalBus = signalBus;

            // Subscribed in the constructor and removed in Dispose, after the base has released
            // the materials.
            _instructionModeStateService.UseCMYKColorChanged += HandleUseCMYKColorChanged;
        }

        protected override void ConfigureCachedEdgeMaterials()
        {
            base.ConfigureCachedEdgeMaterials();

            CachedTransparentEdgeMaterial.SetFloat(ParamMode, 3);
            CachedTransparentEdgeMaterial.DisableKeyword(KeywordAlphaBlend);
            CachedTransparentEdgeMaterial.EnableKeyword(KeywordAlphaPremultiply);
        }

        protected override Color GetFaceColor(in BrickMaterialParameters parameters)
        {
            return ColorLibrary.GetInsColorForLDrawCode(parameters.ColorCode, _instructionModeStateService.UseCMYKColor);
        }

        private void HandleUseCMYKColorChanged(bool useCMYK)
        {
            // The caches are cleared before the signal fires, so a listener that requests
            // materials in response gets freshly tinted ones.
            ClearCachedMaterials();
            _signalBus.Fire(new ColorMapChangedSignal());
        }

        public override void Dispose()
        {
            base.Dispose();

            _instructionModeStateService.UseCMYKColorChanged -= HandleUseCMYKColorChanged;
        }
    }
}
