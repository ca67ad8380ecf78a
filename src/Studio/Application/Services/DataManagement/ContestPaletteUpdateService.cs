/*
 * Keeps a local copy of contest palettes in step with a contest list published on a server.
 * UpdateContestPaletteAsync drives the whole pass: it fetches and parses the server list, reads
 * the list saved by the previous pass, works out which active contests are new or changed, deletes
 * palette files that are no longer wanted, downloads new palettes and their optional parts-data
 * zips, and saves the server list minus contests whose palette download failed. Contests are
 * matched across lists by palette name, trimmed and lower-cased. The saved list is what the next
 * pass compares against, so a contest only stops counting as new once it has been written there.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;
using Studio.Utility;
using UnityEngine;

namespace Studio.Application.Services.DataManagement
{
    public class ContestPaletteUpdateService : IContestPaletteUpdateService
    {
        private readonly INetworkFileService _networkFileService;
        private readonly IFileSystemService _fileSystemService;
        private string ServerURL { get; }
        private string LocalContestInfoFolderPath { get; }
        /// <summary>
        /// Holds the JSON array written by UpdateLocalContestInfo and read back by
        /// GetContestInfoListFromLocal.
        /// </summary>
        private string LocalContestInfoFilePath => $"{LocalContestInfoFolderPath}{Path.DirectorySeparatorChar}ContestInfo.txt";
        /// <summary>
        /// Ends with a separator and is combined with each palette name to get the palette file
        /// path; DeleteOutdatedContestPalette matches file names in this folder against palette
        /// names.
        /// </summary>
        private string LocalContestPaletteFolderPath => $"{LocalContestInfoFolderPath}{Path.DirectorySeparatorChar}palettes{Path.DirectorySeparatorChar}";
        /// <summary>
        /// Parts-data zips of all contests are extracted into this one folder, and nothing in this
        /// class deletes its contents.
        /// </summary>
        private string LocalContestPartsDataFolderPath => $"{LocalContestInfoFolderPath}{Path.DirectorySeparatorChar}submodelparts{Path.DirectorySeparatorChar}";

        public ContestPaletteUpdateService(string serverURL, string localContestInfoFolderPath, INetworkFileService networkFileService, IFileSystemService fileSystemService)
        {
            ServerURL = serverURL;
            LocalContestInfoFolderPath = localContestInfoFolderPath;
            _networkFileService = networkFileService;
            _fileSystemService = fileSystemService;

            // The check runs after the assignments, so a null URL or folder path rejects
            // construction with a ZenjectException; empty strings are not rejected.
            if (ServerURL == null || LocalContestInfoFolderPath == null)
            {
                throw new Zenject.ZenjectException("Server URL or Local Contest palette folder path is not configured.");
            }
        }

        public async UniTask UpdateContestPaletteAsync(CancellationToken cancellationToken)
        {
            List<ContestInfo> contestInfoListFromServer;

            try
            {
                // The fetch is not given this token, so cancellation is only noticed once the
                // request has finished.
                contestInfoListFromServer = await GetContestInfoListFromServerAsync();
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, such as a network error or malformed JSON, ends the pass
                // before local files or the saved list are touched.
                Debug.LogError("Failed to get contest info from the server. Skip updating Contest Palette data.");
                Debug.LogException(e);
                return;
            }

            // If the saved file is missing or cannot be parsed this is empty, which makes every
            // active server contest count as new and be downloaded again.
            List<ContestInfo> contestInfoListFromLocal = GetContestInfoListFromLocal();
            List<ContestInfo> newContestInfoListFromServer = FindNewContestInfoList(contestInfoListFromServer, contestInfoListFromLocal);

            // Runs before the downloads, so stale copies of contests about to be re-downloaded are
            // removed first; a new contest whose download then fails is left with no palette file.
            DeleteOutdatedContestPalette(contestInfoListFromServer, newContestInfoListFromServer);

            // create the folder if it does not exist
            if (!Directory.Exists(LocalContestInfoFolderPath))
            {
                Directory.CreateDirectory(LocalContestInfoFolderPath);
            }

            if (!Directory.Exists(LocalContestPaletteFolderPath))
            {
                Directory.CreateDirectory(LocalContestPaletteFolderPath);
            }

            if (!Directory.Exists(LocalContestPartsDataFolderPath))
            {
                Directory.CreateDirectory(LocalContestPartsDataFolderPath);
            }

            // A copy is passed because DownLoadPaletteAsync removes failed contests from the list
            // it receives; comparing it with the original afterwards shows which ones failed.
            var downloadedContestInfoList = new List<ContestInfo>(newContestInfoListFromServer);
            await DownLoadPaletteAsync(downloadedContestInfoList, cancellationToken);
            // Contests whose palette download failed are left out of the saved list, so they are
            // downloaded again on the next run.
            foreach (ContestInfo contestInfo in newContestInfoListFromServer)
            {
                if (!downloadedContestInfoList.Contains(contestInfo))
                {
                    // Example: the server lists A, B and C with B and C new; if C's palette fails,
                    // the saved list is A and B, so C is found as new again next time.
                    contestInfoListFromServer.Remove(contestInfo);
                }
            }
            // Inactive contests are saved as they came from the server; the IsActive checks leave
            // them out again on the next pass.
            UpdateLocalContestInfo(contestInfoListFromServer);
        }

        /// <summary>
        /// Builds the set of names to keep, every active server contest minus the new ones, then
        /// deletes each file in the palette folder whose lower-cased name is not in that set.
        /// Example: active A, B and C with C new keeps files a and b and deletes c, along with
        /// palettes of inactive or removed contests and any other file there.
        /// </summary>
        private void DeleteOutdatedContestPalette(List<ContestInfo> contestInfoListFromServer, List<ContestInfo> newContestInfoListFromServer)
        {
            if (!Directory.Exists(LocalContestPaletteFolderPath))
            {
                return;
            }

            // Keep only palettes of active contests that are already up to date.
            var paletteNamesFromServer = new HashSet<string>();

            foreach (ContestInfo contestInfo in contestInfoListFromServer)
            {
                if (contestInfo.IsActive)
                {
                    paletteNamesFromServer.Add(contestInfo.PaletteName.Trim().ToLower());
                }
            }

            foreach (ContestInfo contestInfo in newContestInfoListFromServer)
            {
                paletteNamesFromServer.Remove(contestInfo.PaletteName.Trim().ToLower());
            }

            foreach (string filePath in Directory.GetFiles(LocalContestPaletteFolderPath))
            {
                // Lower-cased but not trimmed, so a file is only kept when its name equals the
                // trimmed palette name.
                string fileName = System.IO.Path.GetFileName(filePath).ToLower();

                if (!paletteNamesFromServer.Contains(fileName))
                {
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// Returns active server contests with no matching local entry: server entries are keyed by
        /// trimmed, lower-cased palette name, and a key is dropped when the local list has the same
        /// key and IsTheSameContest agrees. A contest whose name matches but IsTheSameContest
        /// reports a difference counts as new and is downloaded again.
        /// </summary>
        private List<ContestInfo> FindNewContestInfoList(List<ContestInfo> contestInfoListFromServer, List<ContestInfo> contestInfoListFromLocal)
        {
            var newContestInfoList = new List<ContestInfo>();
            var contestInfoListFromServerDic = new Dictionary<string, ContestInfo>();

            foreach (ContestInfo serverInfo in contestInfoListFromServer)
            {
                if (serverInfo.IsActive)
                {
                    string key = serverInfo.PaletteName.ToLower().Trim();
                    // TryAdd keeps the first active entry when two share a palette name, so later
                    // duplicates are ignored.
                    contestInfoListFromServerDic.TryAdd(key, serverInfo);
                }
            }

            foreach (ContestInfo localInfo in contestInfoListFromLocal)
            {
                string key = localInfo.PaletteName.ToLower().Trim();

                if (contestInfoListFromServerDic.TryGetValue(key, out ContestInfo serverInfo) && serverInfo.IsTheSameContest(localInfo))
                {
                    contestInfoListFromServerDic.Remove(key);
                }
            }

            newContestInfoList.AddRange(contestInfoListFromServerDic.Values);

            return newContestInfoList;
        }

        /// <summary>
        /// For each contest, downloads the palette text and then, if a URL is given, a parts-data
        /// zip that is extracted into the shared parts folder. Contests whose palette text fails
        /// are removed from the passed list; a parts-data failure is only logged and leaves the
        /// contest in the list. Cancellation is rethrown from either step and ends the loop.
        /// </summary>
        private async UniTask DownLoadPaletteAsync(List<ContestInfo> newContestInfoListFromServer, CancellationToken cancellationToken)
        {
            // Iterates over a snapshot because the catch below removes entries from the list being
            // looped over.
            foreach (ContestInfo contestInfo in newContestInfoListFromServer.ToArray())
            {
                // The local file name is built from the server-provided palette name, so it
                // must stay inside the palette folder.
                if (!SafePathUtility.TryCombineWithinDirectory(LocalContestPaletteFolderPath, contestInfo.PaletteName, out string localPaletteFilePath))
                {
                    Debug.LogError($"Skipped contest palette '{contestInfo.PaletteName}': its name is not a safe file name.");
                    continue;
                }

                try
                {
                    // Uses a 10-second timeout, and the text is written exactly as returned,
                    // without parsing.
                    string lxfmlContentStr = await _networkFileService.GetStringFromURLAsync(contestInfo.PaletteURL, cancellationToken, 10);
                    await File.WriteAllTextAsync(localPaletteFilePath, lxfmlContentStr, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed to download contest palette {contestInfo.PaletteName} from the server.");
                    Debug.LogException(e);
                    // Execution still goes on to the parts-data step after this failure.
                    newContestInfoListFromServer.Remove(contestInfo);
                }

                if (!string.IsNullOrEmpty(contestInfo.PalettePartsDataZipURL))
                {
                    // The temporary zip file must stay inside the temporary folder.
                    if (!SafePathUtility.TryCombineWithinDirectory(Path.GetTempPath(), $"{contestInfo.PaletteName}.zip", out string zipFilePath))
                    {
                        Debug.LogError($"Skipped contest parts data '{contestInfo.PaletteName}': its temporary file path is not safe.");
                        continue;
                    }

                    try
                    {
                        // Parts data downloads use a much longer timeout than the palette text request.
                        bool isDownLoadSuccess = await _networkFileService.DownloadFileASync(contestInfo.PalettePartsDataZipURL, zipFilePath, cancellationToken, 3600);

                        // A false result skips extraction; the continue still passes through the
                        // finally block below.
                        if (!isDownLoadSuccess)
                        {
                            Debug.LogError($"Failed to download contest parts data {contestInfo.PaletteName} from the server.");
                            continue;
                        }

                        string extractedFilePath = LocalContestPartsDataFolderPath;
                        await _fileSystemService.UnzipFileAsync(zipFilePath, extractedFilePath, null);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"Failed to download or extract contest parts data {contestInfo.PaletteName} from the server.");
                        Debug.LogException(e);
                    }
                    finally
                    {
                        // Runs on success, failure, cancellation and continue alike, so the
                        // temporary zip is removed at the end of each iteration.
                        if (File.Exists(zipFilePath))
                        {
                            File.Delete(zipFilePath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the list with Json.NET and overwrites ContestInfo.txt; JToken.ToString writes
        /// indented JSON. A write failure is only logged, and the next pass then compares against
        /// whatever the file holds.
        /// </summary>
        private void UpdateLocalContestInfo(List<ContestInfo> newContestInfoListFromServer)
        {
            JToken contestInfoJToken = JToken.FromObject(newContestInfoListFromServer);

            try
            {
                File.WriteAllText(LocalContestInfoFilePath, contestInfoJToken.ToString());
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private async UniTask<List<ContestInfo>> GetContestInfoListFromServerAsync()
        {
            // Uses a 3-second timeout; failures surface as exceptions from GetStringFromURLAsync,
            // which the caller catches.
            string jsonStr = await _networkFileService.GetStringFromURLAsync(ServerURL, CancellationToken.None, 3);

            // Parse failures throw here so the caller leaves the local data untouched.
            var contestInfoArray = Newtonsoft.Json.JsonConvert.DeserializeObject<ContestInfo[]>(jsonStr);
            // A body holding the JSON literal null deserializes to null, and the List constructor
            // then throws ArgumentNullException, which the caller treats like any other fetch
            // failure.
            return new List<ContestInfo>(contestInfoArray);
        }

        private List<ContestInfo> GetContestInfoListFromLocal()
        {
            if (!File.Exists(LocalContestInfoFilePath))
            {
                return new List<ContestInfo>();
            }

            string jsonStr = File.ReadAllText(LocalContestInfoFilePath);

            return GetContestInfoList(jsonStr);
        }

        /// <summary>
        /// Never throws: any parse failure, including a null result from the literal null, is
        /// logged with the raw text and yields an empty list.
        /// </summary>
        private List<ContestInfo> GetContestInfoList(string jsonStr)
        {
            var contestInfos = new List<ContestInfo>();

            try
            {
                var contestInfoJArray = Newtonsoft.Json.JsonConvert.DeserializeObject<ContestInfo[]>(jsonStr);
                contestInfos.AddRange(contestInfoJArray);
            }
            catch
            {
                Debug.LogException(new Exception("Failed to parse ContestInfo: " + jsonStr));
            }

            return contestInfos;
        }
    }
}
