using Studio.Presentation.World;

namespace Studio.Presentation.Services
{
    /// <summary>
    /// <para>Provides access to brick materials. </para>
    /// 
    /// <para>Will be implemented and automatically created/destroyed when an Editor Scene is loaded. </para>
    /// <example>
    /// var matService = IBrickMaterialService.Instance;
    /// matService.TryGetBrickMaterials(...)
    /// </example>
    /// </summary>
    public interface IBrickMaterialService
    {
        /// <summary>
        /// Returns false when no materials exist for the given parameters; callers must check the
        /// result before using the out value.
        /// </summary>
        bool TryGetBrickMaterials(in BrickMaterialParameters parameters, out BrickMaterials materials);
        /// <summary>
        /// Null until an implementation assigns it, so callers should not read it before an Editor
        /// Scene has loaded.
        /// </summary>
        public static IBrickMaterialService Instance { get; protected set; }
    }
}
