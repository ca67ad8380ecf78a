/*
 * Reads summary information from a Studio ".io" project, which is a password-protected zip opened
 * with Ionic.Zip. The preview image bytes and the info JSON are pulled out of their named entries
 * into a StudioFileInfo. ParseFileInfo and WriteFileInfoToString convert between that object and
 * the JSON form, using the snake_case keys declared on InfoJsonContents.
 */
using Newtonsoft.Json;
using Studio.DataModel.Info;
using Studio.DataModel.Version;
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using Ionic.Zip;

namespace Studio.Application.Services
{
    public class StudioFileInfoService: IStudioFileInfoService
    {
        public async UniTask<StudioFileInfo> LoadFileInfo(string ioFilePath)
        {
            // The extension check ignores case, so ".IO" is accepted. Any other extension throws
            // ArgumentException before the archive is opened.
            if(!ioFilePath.ToLower().EndsWith(".io"))
            {
                throw new ArgumentException($"File {ioFilePath} must be an IO file.");
            }
            // Any entry the archive lacks leaves its fields at their defaults, for example a null
            // ThumbnailBytes when there is no preview.
            StudioFileInfo fileInfo = new StudioFileInfo();
            using (var zipFile = new Ionic.Zip.ZipFile(ioFilePath))
            {
                // The password has to be set before extraction, because the entries are encrypted
                // with the project archive password.
                zipFile.Password = DataModel.Project.StudioIOProject.ArchivePassword;
                foreach (ZipEntry ioEntry in zipFile.Entries)
                {
                    if (ioEntry.FileName.Equals(DataModel.Project.StudioIOProject.ArchivePreviewName))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            ioEntry.Extract(memoryStream);
                            fileInfo.ThumbnailBytes = memoryStream.ToArray();
                        }
                    }
                    
                    if(ioEntry.FileName.Equals(DataModel.Project.StudioIOProject.ArchiveInfoName))
                    {
                        using (var ms = new MemoryStream())
                        {
                            ioEntry.Extract(ms);
                            // Extract leaves the stream positioned at its end, so without
                            // rewinding, ReadToEndAsync would return an empty string.
                            ms.Position = 0;
                    
                            string fileContents;
                            using (var sr = new StreamReader(ms))
                            {
                                fileContents = await sr.ReadToEndAsync();
                            }
                            
                            // Only the three parsed fields are copied across, so thumbnail bytes
                            // extracted from the preview entry are kept.
                            var tempFileInfo = ParseFileInfo(fileContents);
                            fileInfo.Version = tempFileInfo.Version;
                            fileInfo.PartsDBVersion = tempFileInfo.PartsDBVersion;
                            fileInfo.PartCount = tempFileInfo.PartCount;
                        }
                    }
                }
            }

            return fileInfo;
        }

        /// <summary>
        /// The JSON "version" string is loaded into a fresh VersionInfoForClient. A missing integer
        /// key deserializes as 0.
        /// </summary>
        public StudioFileInfo ParseFileInfo(string infoStr)
        {
            var infoJsonContent = JsonConvert.DeserializeObject<InfoJsonContents>(infoStr);
            var versionInfo = new VersionInfoForClient();
            versionInfo.version.SetVersion(infoJsonContent.Version);
            return new StudioFileInfo
            {
                Version = versionInfo,
                PartCount = infoJsonContent.PartCount,
                PartsDBVersion =  infoJsonContent.PartsDBVersion,
            };
        }

        public string WriteFileInfoToString(StudioFileInfo studioFileInfo)
        {
            var infoJsonContent = new InfoJsonContents()
            {
                Version = studioFileInfo.Version.version.ToString(),
                PartCount = studioFileInfo.PartCount,
                PartsDBVersion = studioFileInfo.PartsDBVersion
            };
            
            return JsonConvert.SerializeObject(infoJsonContent);
        }

        /// <summary>
        /// The JsonProperty names set the key spelling in both directions, for example PartCount is
        /// stored as "total_parts".
        /// </summary>
        private struct InfoJsonContents
        {
            [JsonProperty("version")]
            public string Version { get; set; }
            [JsonProperty("total_parts")]
            public int PartCount { get; set; }
            [JsonProperty("parts_db_version")]
            public int PartsDBVersion { get; set; }
        }
    }
}
