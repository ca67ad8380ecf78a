/*
 * Publishes the folder and file locations set on this Unity component into the Zenject container,
 * wrapping each path string in its own directory type bound as a single, eagerly created instance.
 * Every binding uses the IfNotBound form, so when an earlier installer already bound that type
 * this one is skipped and the earlier path wins. The first group passes each configured string
 * through unchanged, while the second group turns it into an absolute path first. After all
 * bindings, web request temporary storage is pointed at the same temporary cache path, and in the
 * editor OnValidate reports the unset paths it checks in one exception.
 */
using System.IO;
using System.Text;

using PartnerTool.LxfmlSupport;
using Script.PartnerTool.DebugInfo;

using Studio.Application.Configuration.Path;
using static Studio.Application.Configuration.Path.StudioPath;
using Studio.Application.Services.Backend;
using Studio.NorveVik;
using Studio.Common.Path;
using Studio.Startup.Utility;

using UnityEngine;
using UnityEngine.SceneManagement;

using Zenject;
using WebRequest = Studio.DRAVILIX.Request.WebRequest;

namespace Studio.Startup.MonoInstallers
{
    /// <summary>
    /// Binds each configured data folder as its own typed directory object so services request a
    /// folder by type rather than by string.
    /// </summary>
    public class StudioPathMonoInstaller : MonoInstaller
    {
        /// <summary>
        /// Passed as stored to AppDirectory, so a relative value stays relative there.
        /// </summary>
        [Tooltip("Root path to the Studio App's Data")] [SerializeField]
        private DynamicPathBase _appFolderPath;

        [Tooltip("Path to the Studio App's Data")] [SerializeField]
        private DynamicPathBase _appDataFolderPath;

        [Tooltip("Current Directory to Studio App")] [SerializeField]
        private DynamicPathBase _currentDirectory;

        /// <summary>
        /// Not checked by OnValidate, so an unassigned value only shows up when InstallBindings
        /// reads its Path.
        /// </summary>
        [Tooltip("Path where custom parts are stored (the parent directory for colliders and connectivity).")] [SerializeField]
        private DynamicPathBase _customPartsPath;

        /// <summary>
        /// Bound as OfficialBrickPartsDirectory, not OfficialBricksDirectory; the two folders come
        /// from separate fields.
        /// </summary>
        [Tooltip("Path where the data for official parts are stored.")] [SerializeField]
        private DynamicPathBase _officialPartsPath;

        [Tooltip("Path where colliders for custom parts are stored.")] [SerializeField]
        private DynamicPathBase _customColliderPath;

        [Tooltip("Path where colliders for official parts are stored.")] [SerializeField]
        private DynamicPathBase _officialColliderPath;

        [Tooltip("Path where connectivity for official parts are stored.")] [SerializeField]
        private DynamicPathBase _officialConnectivityPath;

        /// <summary>
        /// Not checked by OnValidate; an unset value only shows up when InstallBindings reads its
        /// Path.
        /// </summary>
        [Tooltip("Path where official bricks are stored.")] [SerializeField]
        private DynamicPathBase _officialBricksPath;

        [Tooltip("Path where connectivity for custom parts are stored.")] [SerializeField]
        private DynamicPathBase _customConnectivityPath;

        /// <summary>
        /// Read twice, once for TemporaryCacheDirectory and once for the web request override, so
        /// both use the same folder.
        /// </summary>
        [Tooltip("Path where temporary files are saved.")] [SerializeField]
        private UnityTemporaryCachePath _temporaryCachePath;

        /// <summary>
        /// Not covered by OnValidate, unlike the temporary cache path.
        /// </summary>
        [Tooltip("Path where thumbnail cache are saved.")] [SerializeField]
        private DynamicPathBase _thumbnailCachePath;

        [Tooltip("Path where cached Stud.io Application data are saved.")] [SerializeField]
        private DynamicPathBase _cachedApplicationDataDirectory;

        [Tooltip("Path to cached gallery models.")] [SerializeField]
        private DynamicPathBase _cachedGalleryDataDirectory;

        /// <summary>
        /// Its Path goes through Path.GetFullPath, so an empty value throws at install time rather
        /// than binding an empty folder.
        /// </summary>
        [Tooltip("Path to LDraw library.")] [SerializeField]
        private PartnerToolCompilerFlagPathSelector _ldrawHomeDirectory;

        [Tooltip("Path to new parts directory.")] [SerializeField]
        private DynamicPathBase _newPartsDirectory;

        /// <summary>
        /// Not checked by OnValidate, though its Path is expanded with Path.GetFullPath during
        /// binding.
        /// </summary>
        [Tooltip("Path where new parts are downloaded.")] [SerializeField]
        private DynamicPathBase _newPartsUpdatesDirectory;

        [Tooltip("Path to patcher directory.")] [SerializeField]
        private DynamicPathBase _patcherDirectory;

        [Tooltip("Path to patcher update zip file.")] [SerializeField]
        private DynamicPathBase _patcherUpdateZipFile;

        [Tooltip("Path to the directory where contest submodel parts are cached.")] [SerializeField]
        private DynamicPathBase _cachedContestSubmodelPartsDirectory;

        [Tooltip("Path to the directory holding the downloaded replace info (part replacement data).")] [SerializeField]
        private DynamicPathBase _replaceInfoDirectory;

        /// <summary>
        /// Every .Path is read here, so an unassigned field throws before any later binding runs;
        /// OnValidate only catches this in the editor.
        /// </summary>
        public override void InstallBindings()
        {
            // The same class is passed as contract and implementation so it can be injected
            // directly as well as through its interfaces.
            Container.BindInterfacesAndSelfToIfNotBound<ThumbnailCacheDirectory, ThumbnailCacheDirectory>()
                ?.AsSingle()
                .WithArguments(_thumbnailCachePath.Path)
                .NonLazy();

            // Takes the UnityTemporaryCachePath field, the same value later handed to WebRequest,
            // so both resolve to one folder.
            Container.BindInterfacesAndSelfToIfNotBound<TemporaryCacheDirectory, TemporaryCacheDirectory>()
                ?.AsSingle()
                .WithArguments(_temporaryCachePath.Path)
                .NonLazy();

            // No expansion is done here, so a relative setting such as "Data" is handed to
            // AppDirectory as "Data".
            Container.BindInterfacesAndSelfToIfNotBound<AppDirectory, AppDirectory>()?.AsSingle()
                .WithArguments(_appFolderPath.Path)
                .NonLazy();

            Container.BindInterfacesAndSelfToIfNotBound<AppDataDirectory, AppDataDirectory>()?.AsSingle()
                .WithArguments(_appDataFolderPath.Path)
                .NonLazy();

            // The tooltip calls this the parent of the custom collider and connectivity folders,
            // yet each of those is bound from its own field, so nothing here derives one path from
            // another.
            Container.BindInterfacesAndSelfToIfNotBound<CustomPartsDirectory, CustomPartsDirectory>()
                ?.AsSingle()
                .WithArguments(_customPartsPath.Path)
                .NonLazy();

            // Comes from its own field, so moving the custom parts folder does not move this one.
            Container.BindInterfacesAndSelfToIfNotBound<CustomColliderDirectory, CustomColliderDirectory>()
                ?.AsSingle()
                .WithArguments(_customColliderPath.Path)
                .NonLazy();

            Container.BindInterfacesAndSelfToIfNotBound<CustomConnectivityDirectory, CustomConnectivityDirectory>()
                ?.AsSingle()
                .WithArguments(_customConnectivityPath.Path)
                .NonLazy();

            // Fed from _officialPartsPath; the type name and field name differ, which matters when
            // tracing where a folder is set.
            Container.BindInterfacesAndSelfToIfNotBound<OfficialBrickPartsDirectory, OfficialBrickPartsDirectory>()
                ?.AsSingle()
                .WithArguments(_officialPartsPath.Path)
                .NonLazy();

            Container
                .BindInterfacesAndSelfToIfNotBound<OfficialBrickColliderDirectory, OfficialBrickColliderDirectory>()
                ?.AsSingle()
                .WithArguments(_officialColliderPath.Path)
                .NonLazy();

            Container
                .BindInterfacesAndSelfToIfNotBound<OfficialBrickConnectivityDirectory,
                    OfficialBrickConnectivityDirectory>()
                ?.AsSingle()
                .WithArguments(_officialConnectivityPath.Path)
                .NonLazy();

            // A separate type from OfficialBrickPartsDirectory, so services asking for one never
            // receive the other's path.
            Container.BindInterfacesAndSelfToIfNotBound<OfficialBricksDirectory, OfficialBricksDirectory>()
                ?.AsSingle()
                .WithArguments(_officialBricksPath.Path)
                .NonLazy();

            // The value comes from the serialized field, not from the process working directory.
            Container.BindInterfacesAndSelfToIfNotBound<CurrentDirectory, CurrentDirectory>()
                ?.AsSingle()
                .WithArguments(_currentDirectory.Path)
                .NonLazy();

            Container
                .BindInterfacesAndSelfToIfNotBound<CachedApplicationDataDirectory, CachedApplicationDataDirectory>()
                ?.AsSingle()
                .WithArguments(_cachedApplicationDataDirectory.Path)
                .NonLazy();

            Container.BindInterfacesAndSelfToIfNotBound<CachedGalleryDataDirectory, CachedGalleryDataDirectory>()
                ?.AsSingle()
                .WithArguments(_cachedGalleryDataDirectory.Path)
                .NonLazy();

            // From here on paths are expanded with Path.GetFullPath, so a relative setting is
            // resolved against the process working directory at install time, not kept relative.
            Container.BindInterfacesAndSelfToIfNotBound<LDrawHomeDirectory, LDrawHomeDirectory>()?.AsSingle()
                .WithArguments(Path.GetFullPath(_ldrawHomeDirectory.Path))
                .NonLazy();

            // Path.GetFullPath throws on an empty string, so from here an empty setting fails
            // during binding, whereas the earlier group would pass it on unchanged.
            Container.BindInterfacesAndSelfToIfNotBound<NewPartsDirectory, NewPartsDirectory>()?.AsSingle()
                .WithArguments(Path.GetFullPath(_newPartsDirectory.Path))
                .NonLazy();

            Container
                .BindInterfacesAndSelfToIfNotBound<NewPartsUpdatesDirectory,
                    NewPartsUpdatesDirectory>()?.AsSingle()
                .WithArguments(Path.GetFullPath(_newPartsUpdatesDirectory.Path))
                .NonLazy();

            // A relative setting is expanded against the working directory at the moment this
            // runs.
            Container.BindInterfacesAndSelfToIfNotBound<PatcherDirectory, PatcherDirectory>()?.AsSingle()
                .WithArguments(Path.GetFullPath(_patcherDirectory.Path))
                .NonLazy();

            // Although this names a single file, it follows the same expansion and binding pattern
            // as the folders.
            Container.BindInterfacesAndSelfToIfNotBound<PatcherUpdateZipFile, PatcherUpdateZipFile>()?.AsSingle()
                .WithArguments(Path.GetFullPath(_patcherUpdateZipFile.Path))
                .NonLazy();

            Container
                .BindInterfacesAndSelfToIfNotBound<CachedContestSubmodelPartsDirectory,
                    CachedContestSubmodelPartsDirectory>()?.AsSingle()
                .WithArguments(Path.GetFullPath(_cachedContestSubmodelPartsDirectory.Path))
                .NonLazy();

            // Last binding before the web request override; an exception in any binding above
            // means that override never runs.
            Container
                .BindInterfacesAndSelfToIfNotBound<ReplaceInfoDirectory,
                    ReplaceInfoDirectory>()?.AsSingle()
                .WithArguments(Path.GetFullPath(_replaceInfoDirectory.Path))
                .NonLazy();
            
            // Done last, after all bindings succeed, so web request temporary files go to the same
            // folder bound as TemporaryCacheDirectory.
            WebRequest.OverrideTemporaryCachePath(_temporaryCachePath.Path);
        }

        /// <summary>
        /// Editor-only check; throwing here reports the missing paths in the console and does not
        /// stop play mode by itself.
        /// </summary>
        private void OnValidate()
        {
            var hasAny = false;
            // Collects the names of every failing field, each followed by ", ", so the list keeps
            // a trailing separator.
            var stringBuilder = new StringBuilder();
            // The non-short-circuit | evaluates every field so all gaps are reported together,
            // with the active scene named to locate the installer.
            if (hasAny =
                IsMissingReference(_temporaryCachePath, nameof(_temporaryCachePath), stringBuilder) |
                IsMissingReference(_appFolderPath, nameof(_appFolderPath), stringBuilder) |
                IsMissingReference(_appDataFolderPath, nameof(_appDataFolderPath), stringBuilder) |
                IsMissingReference(_customColliderPath, nameof(_customColliderPath), stringBuilder) |
                IsMissingReference(_currentDirectory, nameof(_currentDirectory), stringBuilder) |
                IsMissingReference(_cachedApplicationDataDirectory, nameof(_cachedApplicationDataDirectory), stringBuilder) |
                IsMissingReference(_customConnectivityPath, nameof(_customConnectivityPath), stringBuilder) |
                IsMissingReference(_ldrawHomeDirectory, nameof(_ldrawHomeDirectory), stringBuilder) |
                IsMissingReference(_patcherDirectory, nameof(_patcherDirectory), stringBuilder) |
                IsMissingReference(_patcherUpdateZipFile, nameof(_patcherUpdateZipFile), stringBuilder) |
                IsMissingReference(_cachedContestSubmodelPartsDirectory, nameof(_cachedContestSubmodelPartsDirectory),
                    stringBuilder) | IsMissingReference(_replaceInfoDirectory, nameof(_replaceInfoDirectory), stringBuilder))
            {
                // For example, with _patcherDirectory unassigned and _replaceInfoDirectory holding
                // an empty path, the message ends "Missing Settings: _patcherDirectory,
                // _replaceInfoDirectory, ".
                throw new ZenjectException(
                    $"The following settings have not been configured in the MonoInstaller. \n" +
                    $" Scene: {SceneManager.GetActiveScene().name}" +
                    $" \n Missing Settings: {stringBuilder}");
            }
         }

        /// <summary>
        /// A path counts as missing when the reference is null or its Path is null or empty.
        /// </summary>
        private bool IsMissingReference(DynamicPathBase fieldReference, string fieldName, StringBuilder sb)
        {
            // The null check comes first, so Path is read only on an assigned reference and an
            // empty Path is reported like a missing one.
            if (fieldReference != null && !string.IsNullOrEmpty(fieldReference.Path))
            {
                // A set path adds nothing to the builder, so only failing fields appear in the
                // message.
                return false;
            }

            // The field name from nameof is used rather than the type name, so two unset path
            // fields of the same type are still told apart.
            sb.Append(fieldName + ", ");
            // Returning true lets the caller combine results with | and still run every check.
            return true;
        }
    }
}
