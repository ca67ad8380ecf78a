/*
 * Persists the partner tool config as indented JSON in a fixed file under the cached application
 * data directory. Reading returns the file's deserialized contents. When the file is absent,
 * reading writes and returns a default config that holds only the built-in endpoint.
 */
using System.IO;
using Newtonsoft.Json;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;

namespace PartnerTool.PartnerToolBackend
{
    public class PartnerToolConfigFileIOService : IPartnerToolConfigFileIOService
    {
        private readonly IFileSystemService _fileSystemService;
        private readonly StudioPath.CachedApplicationDataDirectory _applicationDataDirectory;

        /// <summary>
        /// Recomputed on each access from the cached data directory and the fixed file name.
        /// </summary>
        private string Path => System.IO.Path.Combine(_applicationDataDirectory.Path, k_ConfigFile);

        private const string k_ConfigFile = "partner-tool-config.json";
        private const string k_DefaultEndpoint = "https://partner-backend.example/api/";

        public PartnerToolConfigFileIOService(
            IFileSystemService fileSystemService,
            StudioPath.CachedApplicationDataDirectory applicationDataDirectory)
        {
            _fileSystemService = fileSystemService;
            _applicationDataDirectory = applicationDataDirectory;
        }

        public IPartnerToolConfig ReadConfigFileFromSystem()
        {
            if (!_fileSystemService.FileExists(Path))
            {
                return CreateDefaultConfigFile();
            }
            
            var fileContents = _fileSystemService.ReadAllText(Path);
            return JsonConvert.DeserializeObject<PartnerToolConfig>(fileContents);
        }

        public void UpdateConfigFileOnSystem(IPartnerToolConfig config)
        {
            SaveConfigToFile(Path, config);
        }

        private IPartnerToolConfig CreateDefaultConfigFile()
        {
            // ApiKey is left null, so the new file has an endpoint but no key until
            // UpdateConfigFileOnSystem saves one.
            var config = new PartnerToolConfig { Endpoint = k_DefaultEndpoint };
            SaveConfigToFile(Path, config);
            
            return config;
        }
        
        private void SaveConfigToFile(string path, IPartnerToolConfig config)
        {
            var contents = JsonConvert.SerializeObject(config, Formatting.Indented);
            // Overwrites the whole file, so any JSON members not on the config type are dropped.
            _fileSystemService.WriteAllText(path, contents);
        }
    }
}
