/*
 * Loads one model file into an LDrawFile during a worker call and passes the result, or null, to
 * the callback from the initialization data. DoWork drives the steps. Read picks a reader by
 * extension, and ReadProject unpacks the project archive, using ExtractText for its text entries.
 * DoWork then links part models and updates outdated parts. Terminate sets a flag that DoWork
 * checks between steps and inside its wait loop; once that flag is set, the callback never runs.
 * Any exception along the way is logged and turned into a null result.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using Script.Services.Mapping;
using Script.Supports;
using Services.LDraw.Reader;
using Services.LxfmlSupport;
using Studio.Application.Services;
using Studio.DataModel.Export;
using Studio.DataModel.Model;
using Studio.DataModel.Project;
using UnityEngine;

namespace Services
{
    /// <summary>
    /// Reads the model file named in its initialization data: .ldr/.mpd/.dat through the LDraw MPD
    /// reader, .io as the project zip (its model, info, thumbnail and reference image entries), .lxf/.lxfml through
    /// the LXFML converters. Part models already in the library are linked before the callback;
    /// outdated part names are then replaced with current ones and those parts linked again.
    /// The callback runs on the thread that created the loader when that thread has a
    /// synchronization context (the main thread), else on the thread that runs DoWork.
    /// </summary>
    public class BrickModelFileLoader : IBrickModelFileLoader
    {
        /// <summary>
        /// Model entries of a project zip, most complete first: modelv2.ldr keeps the Studio part
        /// data, model.ldr does not.
        /// </summary>
        private static readonly string[] k_ProjectModelEntries = { "modelv2.ldr", "model.ldr" };

        private readonly IBrickModelFileLoader.InitializationData _data;
        private readonly ILDrawMpdFileReader _mpdFileReader;
        private readonly IModelLibrary _modelLibrary;
        private readonly IStudioFileInfoService _studioFileInfoService;
        private readonly ILxfmlConverterManagementService _lxfmlConverterManagementService;
        private readonly IOutdatedLDrawPartsUpdateService _outdatedLDrawPartsUpdateService;
        /// <summary>
        /// Captured in the constructor, so the loader must be created on the thread that should
        /// receive the callback. A null context means the callback runs on the worker.
        /// </summary>
        private readonly SynchronizationContext _callbackContext;
        /// <summary>
        /// Terminate writes this flag and the worker polls it; volatile makes sure the wait loop
        /// sees a change made on another thread.
        /// </summary>
        private volatile bool _isTerminated;

        public BrickModelFileLoader(
            IBrickModelFileLoader.InitializationData data,
            ILDrawMpdFileReader mpdFileReader,
            [Zenject.InjectOptional] IModelLibrary modelLibrary,
            [Zenject.InjectOptional] IStudioFileInfoService studioFileInfoService,
            [Zenject.InjectOptional] ILxfmlConverterManagementService lxfmlConverterManagementService,
            [Zenject.InjectOptional] IOutdatedLDrawPartsUpdateService outdatedLDrawPartsUpdateService)
        {
            _data = data;
            _mpdFileReader = mpdFileReader;
            _modelLibrary = modelLibrary;
            _studioFileInfoService = studioFileInfoService;
            _lxfmlConverterManagementService = lxfmlConverterManagementService;
            _outdatedLDrawPartsUpdateService = outdatedLDrawPartsUpdateService;
            _callbackContext = SynchronizationContext.Current;
        }

        public void DoWork()
        {
            LDrawFile file = null;
            try
            {
                file = Read(_data.Path);
                // A null file or a termination here skips all linking, and a termination then also
                // skips the callback below.
                if (file != null && !_isTerminated)
                {
                    file.FilePath = _data.Path;
                    // Without a bound library, no parts are linked and the outdated-part pass is
                    // skipped.
                    _modelLibrary?.AssignPartModelReferencesFromLibrary(file);
                    if (_outdatedLDrawPartsUpdateService != null && _modelLibrary != null)
                    {
                        // The outdated-part check reads every part's model, so the library's loader
                        // thread is waited for; replacing clears the outdated parts' models, so they
                        // are linked again from their new names.
                        foreach (var part in file.SubModels.SelectMany(model => model.SubLDrawPartsList).Where(part => part.ModelWithoutCacheReval == null))
                        {
                            // The wait ends only when the part's model is loaded or Terminate is
                            // called, polling every 10 ms.
                            while (!_isTerminated && !_modelLibrary.IsModelLoaded(part.PartName, part.useLOD1))
                            {
                                Thread.Sleep(10);
                            }
                        }
                        // Linked again so that models which finished loading during the wait are
                        // attached before the outdated check reads them.
                        _modelLibrary.AssignPartModelReferencesFromLibrary(file);
                        if (_outdatedLDrawPartsUpdateService.ContainsOutdatedParts(file, out var outdatedPartNames))
                        {
                            _outdatedLDrawPartsUpdateService.ReplaceOutdatedParts(file, outdatedPartNames);
                            _modelLibrary.AssignPartModelReferencesFromLibrary(file);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Nulling the file makes the callback receive null rather than a partly read or
                // partly linked model.
                Debug.LogError($"Failed to load model file \"{_data.Path}\": {e}");
                file = null;
            }

            // A terminated load ends silently: the callback is skipped whether the read succeeded
            // or failed.
            if (_isTerminated)
            {
                return;
            }

            var callback = _data.Callback;
            if (callback == null)
            {
                return;
            }

            // Posts only when a context was captured and DoWork is running on another thread. If
            // DoWork runs on the capturing thread, or no context was captured, the callback is
            // called inline.
            if (_callbackContext != null && SynchronizationContext.Current != _callbackContext)
            {
                _callbackContext.Post(_ => callback(file), null);
            }
            else
            {
                callback(file);
            }
        }

        public void Terminate()
        {
            _isTerminated = true;
        }

        private LDrawFile Read(string path)
        {
            // Lowercased so ".LDR" and ".ldr" take the same branch; any extension not listed,
            // including none, goes to the MPD reader.
            var extension = Path.GetExtension(path).ToLowerInvariant();
            switch (extension)
            {
                case ".io":
                    return ReadProject(path);
                case LDrawConstants.kLxfExtension:
                case LDrawConstants.kLxfmlExtension:
                    if (_lxfmlConverterManagementService == null)
                    {
                        // Thrown inside DoWork's try block, so a missing converter ends as a
                        // logged error and a null result.
                        throw new InvalidOperationException("No LXFML converter is bound.");
                    }
                    return _lxfmlConverterManagementService.Convert(path);
                default:
                    using (var reader = new StreamReader(path, Encoding.UTF8))
                    {
                        return _mpdFileReader.Read(reader, path);
                    }
            }
        }

        private LDrawFile ReadProject(string path)
        {
            using (var zipFile = ZipFile.Read(path))
            {
                // Set before any entry is extracted, since every Extract call below uses this
                // password.
                zipFile.Password = StudioIOProject.ArchivePassword;

                LDrawFile file = null;
                // The first entry found in k_ProjectModelEntries order is read and the loop stops;
                // later names serve only as fallbacks.
                foreach (var entryName in k_ProjectModelEntries)
                {
                    var entry = zipFile[entryName];
                    if (entry == null)
                    {
                        continue;
                    }

                    using (var reader = new StringReader(ExtractText(entry)))
                    {
                        file = _mpdFileReader.Read(reader, path);
                    }
                    break;
                }

                if (file == null)
                {
                    // An archive with neither model entry fails the whole load.
                    throw new IOException($"\"{path}\" holds no model.");
                }

                var infoEntry = zipFile[StudioIOProject.ArchiveInfoName];
                // The info entry is parsed only when a file-info service is bound; otherwise
                // StudioFileInfo is not assigned here.
                if (infoEntry != null && _studioFileInfoService != null)
                {
                    file.StudioFileInfo = _studioFileInfoService.ParseFileInfo(ExtractText(infoEntry));
                }

                var thumbnailEntry = zipFile[StudioIOProject.ArchivePreviewName];
                if (thumbnailEntry != null)
                {
                    using (var stream = new MemoryStream())
                    {
                        thumbnailEntry.Extract(stream);
                        file.ThumbnailBytes = stream.ToArray();
                    }
                }

                var referenceImagesEntry = zipFile["referenceImages.json"];
                if (referenceImagesEntry != null)
                {
                    // Each array element becomes a ReferenceImage whose bytes come from the entry
                    // of the same name in the ReferenceImages folder. When that entry is missing,
                    // the null-conditional skips the extract and TextureData is an empty array.
                    foreach (var token in JArray.Parse(ExtractText(referenceImagesEntry)))
                    {
                        var image = token.ToObject<ReferenceImage>();
                        using (var stream = new MemoryStream())
                        {
                            zipFile["ReferenceImages/" + image.ImageName]?.Extract(stream);
                            image.TextureData = stream.ToArray();
                        }
                        file.ReferenceImages.Add(image);
                    }
                }

                return file;
            }
        }

        /// <summary>
        /// Extract leaves the stream at its end, so Position is reset to 0; without that reset,
        /// ReadToEnd would return no text. The text is read as UTF-8 unless the entry starts with a
        /// byte-order mark.
        /// </summary>
        private static string ExtractText(ZipEntry entry)
        {
            using (var stream = new MemoryStream())
            {
                entry.Extract(stream);
                stream.Position = 0;
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
