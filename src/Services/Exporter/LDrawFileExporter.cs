/*
 * Saves an LDrawFile to disk as an LDraw text file through the MPD writer, leaving out
 * Studio-specific part data, and then records the written path as a recently opened model along
 * with the current viewport camera states. The work runs synchronously and the returned task is
 * already complete.
 */
using System.IO;
using Cysharp.Threading.Tasks;
using Preference;
using Script.LDrawFiles;
using Services.LDraw.Writer;
using Studio.Application.Services;

namespace Services.Exporter
{
    public class LDrawFileExporter : ILDrawFileExporter
    {
        private readonly Preferences _preferences;
        private readonly IFileSystemService _fileSystemService;
        private readonly ILDrawMpdFileWriter _mpdFileWriter;

        public LDrawFileExporter(Preferences preferences, IFileSystemService fileSystemService, ILDrawMpdFileWriter mpdFileWriter)
        {
            _preferences = preferences;
            _fileSystemService = fileSystemService;
            _mpdFileWriter = mpdFileWriter;
        }

        public UniTask ExportModelAsLDraw(LDrawFile file, string path)
        {
            if (path == null)
                throw new System.ArgumentNullException(nameof(path));
            
            // Prunes submodels that nothing references. This changes the caller's file object
            // itself.
            if (file.SubModels.Count > 0)
                LDrawFileUtility.RemoveUnreferencedSubmodels(file);

            // The check is case-insensitive. Any other name gets ".ldr" appended, so "model.txt"
            // becomes "model.txt.ldr".
            if (!path.EndsWith(".ldr", System.StringComparison.OrdinalIgnoreCase)
                && !path.EndsWith(".mpd", System.StringComparison.OrdinalIgnoreCase))
            {
                path += ".ldr";
            }

            // The writer and the stream are disposed before AddModel, so the file is fully written
            // before its path is recorded.
            using (Stream targetStream = _fileSystemService.CreateFile(path))
            {
                using (var sw = new StreamWriter(targetStream))
                {
                    _mpdFileWriter.Write(file, sw, new LDrawFileWriteOptions
                    {
                        IncludeStudioPartData = false,
                        WriteWithPriviNexIds = false
                    });   
                }
            }

            _preferences.RecentlyOpenedModels.AddModel(path, true);
            return UniTask.CompletedTask;
        }
    }
}
