/*
 * Specializes the generic physics database service for collider data stored in ".col" files. It
 * builds three ColliderDatabase instances that share one PhysicsFileReaderQueue, one each for
 * default, custom and loaded-file colliders. Each loading entry point passes the collider
 * extension, a source directory and the official collider directory to the base class helpers. The
 * official directory is an optional binding, so it may be absent.
 */
using Studio.Application.Configuration.Path;
using Studio.Application.Utility;
using Studio.Connectivity;
using UnityEngine;
using Zenject;

namespace Studio.Application.Services.Physics
{
    public class ColliderDatabaseService : PhysicsDatabaseService<ColliderDatabase, ICollider, ColliderFile>, IColliderDatabaseService
    {
        /// <summary>
        /// Unlike the other services, this setter is public and Instance is typed as the interface.
        /// </summary>
        public static IColliderDatabaseService Instance { get; set; }

        public const string ColliderDirectoryName = "collider";
        private const string k_ColliderExtensionName = ".col";

        private readonly StudioPath.CustomColliderDirectory _customColliderDirectory;
        private readonly StudioPath.OfficialBrickColliderDirectory _officialColliderDirectory;

        [Inject]
        public ColliderDatabaseService(IFileSystemService fileSystemService, 
            StudioPath.LDrawHomeDirectory lDrawHomeDirectory, 
            INewPartsUpdatePathList newPartsUpdatePathList,
            IPartInfoService partInfoService,
            StudioPath.CustomColliderDirectory customColliderDirectory,
            [Inject(Optional = true)]StudioPath.OfficialBrickColliderDirectory officialColliderDirectory,
            PhysicsFileReaderQueue fileReaderQueue)
        {
            _fileSystemService = fileSystemService;
            _lDrawHomeDirectory = lDrawHomeDirectory.Path;
            _newPartsUpdatePathList = newPartsUpdatePathList;
            _partInfoService = partInfoService;
            _customColliderDirectory = customColliderDirectory;
            _officialColliderDirectory = officialColliderDirectory;
            
            _defaultDatabase = new ColliderDatabase(fileReaderQueue);
            _customDatabase = new ColliderDatabase(fileReaderQueue);
            _loadedFileCustomDatabase = new ColliderDatabase(fileReaderQueue);
            Instance = this;
        }
        
        public override void LoadCustomPhysics()
        {
            // ?.Path passes null as the official directory when no official collider directory was
            // injected.
            LoadPhysicsFromPath(k_ColliderExtensionName, _customColliderDirectory.Path, _officialColliderDirectory?.Path);
        }

        /// <summary>
        /// Same as LoadCustomPhysics, but reads from a caller-chosen path instead of the configured
        /// custom collider directory.
        /// </summary>
        public override void LoadCustomPhysicsFrom(string path)
        {
            LoadPhysicsFromPath(k_ColliderExtensionName, path, _officialColliderDirectory?.Path);
        }
        
        public override void Initialize()
        {
            InitializeModelIdToPathMap(ColliderDirectoryName, k_ColliderExtensionName, _customColliderDirectory.Path, _officialColliderDirectory?.Path);
        }
    }
}
