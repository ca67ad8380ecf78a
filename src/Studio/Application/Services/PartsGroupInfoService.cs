/*
 * Maps Studio item numbers to the item number of a representative part, read from a tab-separated
 * data file at initialization. Initialize picks the file: the default path, unless a new-parts
 * update subfolder holds a file of the same name, in which case the last such subfolder wins. The
 * file is then loaded into a dictionary. A lookup resolves an LDraw part name to its first
 * PartInfo mapping and swaps it for the representative part's info where the dictionary has an
 * entry. Flipped and rotated variants fall back to their base item number.
 */
using System.IO;
using Studio.Application.Configuration.Path;
using Studio.Common.Path;
using System.Collections.Generic;
using Studio.DataModel.Info;
using Zenject;

namespace Studio.Application.Services
{
    /// <inheritdoc cref="IPartsGroupInfoService"/>
    public class PartsGroupInfoService : IInitializable, IPartsGroupInfoService
    {
        private IPartInfoService _partInfoService;
        private readonly IFileSystemService _fileSystemService;
        private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
        private readonly string _defaultDataFilePath;
        /// <summary>
        /// Keys are Studio item numbers and values are the representative part's Studio item
        /// number. The dictionary is rebuilt from scratch on each load.
        /// </summary>
        private readonly Dictionary<string, string> _studioIdToRepresentativePartStudioIdDic
            = new Dictionary<string, string>();

        public PartsGroupInfoService(
            IPartInfoService partInfoService,
            IFileSystemService fileSystemService,
            INewPartsUpdatePathList newPartsUpdatePathList,
            [Inject(Id = DynamicPathId.RepresentativePartsMappingDataFile)]
            DynamicPathBase defaultDataFilePath)
        {
            _partInfoService = partInfoService;
            _fileSystemService = fileSystemService;
            _newPartsUpdatePathList = newPartsUpdatePathList;
            _defaultDataFilePath = defaultDataFilePath.Path;
        }

        public void Initialize()
        {
            string dataFilePath = GetUpToDatedDataFilePath();
            LoadAndBuildPartsGroupInfoDicFromDataFile(dataFilePath);
        }

        private void LoadAndBuildPartsGroupInfoDicFromDataFile(string dataFilePath)
        {
            // Clearing first makes a reload replace the old entries instead of merging with them.
            _studioIdToRepresentativePartStudioIdDic.Clear();

            string[] lines = _fileSystemService.ReadAllLines(dataFilePath);
            // Starts at index 1 to skip the header line. Rows with fewer than two tab fields are
            // skipped, and any extra columns are ignored. A duplicate ID keeps the last row, so
            // "A\tB" followed by "A\tC" maps A to C.
            for (int i = 1; i < lines.Length; i++)
            {
                var items = lines[i].Split('\t');
                if (items.Length < 2)
                {
                    continue;
                }
                
                string studioId = items[0];
                string representativePartStudioId = items[1];
                _studioIdToRepresentativePartStudioIdDic[studioId] = representativePartStudioId;
            }
        }

        private string GetUpToDatedDataFilePath()
        {
            string dataFilePath = _defaultDataFilePath;
            string fileName = Path.GetFileName(_defaultDataFilePath);
            // Every subfolder that contains the file overwrites dataFilePath, so the last one in
            // the sorted order is used. If none contains it, or there is no updates directory, the
            // default path stays.
            if (_newPartsUpdatePathList.HasUpdatesDirectory)
            {
                // The latest version is at the end so that it overrides earlier revisions.
                var newPartsSubFolders = _newPartsUpdatePathList.GetSortedNewPartsSubFolders();
                foreach (var subFolderPath in newPartsSubFolders)
                {
                    var filePathForSubFolder = Path.Combine(subFolderPath, fileName);
                    if (_fileSystemService.FileExists(filePathForSubFolder))
                    {
                        dataFilePath = filePathForSubFolder;
                    }
                }
            }

            return dataFilePath;
        }

       public PartInfo GetRepresentativePartInfoFromLdrawPartName(string ldrawPartName)
       {
            // Returns null when the LDraw name has no mapping. With no representative entry for
            // either the item number or the base item number, the original PartInfo is returned
            // unchanged.
            PartInfo partInfo = _partInfoService.GetFirstMappingInfoFromLDraw(ldrawPartName);
            if(partInfo == null) {
                return null;
            }

            if(_studioIdToRepresentativePartStudioIdDic.TryGetValue(partInfo.StudioItemNo, out string representativePartStudioId)) {
                return _partInfoService.GetMappingInfoFromStudioItemNo(representativePartStudioId);
            }

            // To reduce the size of data, _studioIdToRepresentativePartStudioIdDic does not keep flipped and rotated item no.
            // That's why we need to take care of such items as well.
            if(partInfo.StudioItemNo != partInfo.BaseStudioItemNo
                && _studioIdToRepresentativePartStudioIdDic.TryGetValue(partInfo.BaseStudioItemNo, out representativePartStudioId)) {
                return _partInfoService.GetMappingInfoFromStudioItemNo(representativePartStudioId);
            }
            return partInfo;
        }
    }
}
