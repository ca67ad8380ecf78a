/*
 * Connectivity form of the generic physics database service. It supplies the .conn extension, the
 * connectivity folder name and the custom and optional official directories to the base path
 * scanning. It also creates three ConnectivityDatabase instances that share one file reader queue.
 * Initialize builds the model-to-path maps, and LoadCustomPhysics rescans the custom and official
 * directories later.
 */
using Studio.Application.Configuration.Path;
using Studio.Connectivity;
using Zenject;

namespace Studio.Application.Services.Physics
{
    public class ConnectivityDatabaseService : PhysicsDatabaseService<ConnectivityDatabase, IConnectivity, ConnectivityFile>,
        IConnectivityDatabaseService
    {
        public const string ConnectivityDirectoryName = "connectivity";
        private const string k_ConnectivityExtensionName = ".conn";

        private readonly StudioPath.CustomConnectivityDirectory _customConnectivityDirectory;
        private readonly StudioPath.OfficialBrickConnectivityDirectory _officialBrickConnectivityDirectory;

        /// <summary>
        /// Assigned in the constructor, so it stays null until the container builds the service,
        /// and the most recent construction wins.
        /// </summary>
        public static IConnectivityDatabaseService Instance { get; private set; }

        public override void LoadCustomPhysics()
        {
            // The base scan uses TryAdd, so a rescan adds new files but keeps the path already
            // recorded for a known model id.
            LoadPhysicsFromPath(k_ConnectivityExtensionName, _customConnectivityDirectory.Path, _officialBrickConnectivityDirectory?.Path);
        }

        public override void LoadCustomPhysicsFrom(string path)
        {
            // Only the given directory is scanned, and its files go into the custom map; the
            // official map is left unchanged.
            LoadPhysicsFromPath(k_ConnectivityExtensionName, path, null);
        }

        [Inject]
        public ConnectivityDatabaseService(IFileSystemService fileSystemService, 
            StudioPath.LDrawHomeDirectory lDrawHomeDirectory, 
            INewPartsUpdatePathList newPartsUpdatePathList,
            IPartInfoService partInfoService,
            StudioPath.CustomConnectivityDirectory customConnectivityDirectory,
            [Inject(Optional = true)] StudioPath.OfficialBrickConnectivityDirectory officialBrickConnectivityDirectory,
            PhysicsFileReaderQueue fileReaderQueue)
        {
            _fileSystemService = fileSystemService;
            _lDrawHomeDirectory = lDrawHomeDirectory.Path;
            _newPartsUpdatePathList = newPartsUpdatePathList;
            _partInfoService = partInfoService;
            _customConnectivityDirectory = customConnectivityDirectory;
            _officialBrickConnectivityDirectory = officialBrickConnectivityDirectory;
            _defaultDatabase = new ConnectivityDatabase(fileReaderQueue);
            _customDatabase = new ConnectivityDatabase(fileReaderQueue);
            _loadedFileCustomDatabase = new ConnectivityDatabase(fileReaderQueue);
            Instance = this;
        }

        public override void Initialize()
        {
            // Must run before lookups, because IsPhysicsForModelLoaded only queues loads for model
            // ids found in these maps.
            InitializeModelIdToPathMap(ConnectivityDirectoryName, k_ConnectivityExtensionName, _customConnectivityDirectory.Path, _officialBrickConnectivityDirectory?.Path);
        }
    }
}
