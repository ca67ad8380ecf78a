using System;
using System.Collections.Generic;
using System.IO;
using Studio.Application.Configuration.Path;
using Studio.Application.Utility;
using Studio.Connectivity;
using Studio.DataModel.Info;

#if HAS_DEPENDENCY_ZENJECT
using Zenject;
#endif

namespace Studio.Application.Services.Physics
{
    public abstract class PhysicsDatabaseService<TDatabase, TPhysics, TFile> : IPhysicsDatabaseService<TPhysics, TFile>
        where TDatabase : PhysicsBaseDatabase<TPhysics, TFile>
        where TPhysics : IPhysics
        where TFile : PhysicsFile
    {
        protected IFileSystemService _fileSystemService;
        protected INewPartsUpdatePathList _newPartsUpdatePathList;
        protected IPartInfoService _partInfoService;

        //cached data
        protected string _lDrawHomeDirectory = null;

        protected TDatabase _defaultDatabase;
        protected TDatabase _customDatabase;

        //Custom physics loaded form a custom file
        protected TDatabase _loadedFileCustomDatabase;

        protected Dictionary<string, string> _modelIdToPathMap = new Dictionary<string, string>();
        protected Dictionary<string, string> _officialIdToPathMap = new Dictionary<string, string>();
        protected Dictionary<string, string> _customModelIdToPathMap = new Dictionary<string, string>();
        protected HashSet<string> _modelIdSetInReaderQueue = new HashSet<string>();

        public bool IsLoadingItems => _modelIdSetInReaderQueue.Count > 0;

        public abstract void LoadCustomPhysics();

        public abstract void LoadCustomPhysicsFrom(string path);

        protected string GetModelIdForModelFileName(string modelFileName)
        {
            return Path.GetFileNameWithoutExtension(modelFileName.ToLower());
        }

        protected string GetBaseModelIdForModelFileName(string modelFileName)
        {
            var modelId = modelFileName.ToLower();
            var info = _partInfoService.GetFirstMappingInfoFromLDraw(modelFileName);
            if (info != null)
            {
                PartInfo baseInfo = info;
                
                while (baseInfo != null && !baseInfo.StudioItemNo.Equals(baseInfo.BaseStudioItemNo))
                {
                    // Find next iteration with new parameters
                    baseInfo = _partInfoService.GetMappingInfoFromStudioItemNo(baseInfo.BaseStudioItemNo);
                    if (baseInfo != null)
                    {
                        modelId = baseInfo.LDrawItemNo;                   
                    }
                }                
            }
            
            return Path.GetFileNameWithoutExtension(modelId);
        }

        public List<TPhysics> GetPhysicsListForModel(string modelFileName)
        {
            if (modelFileName == null)
            {
                return null;
            }

            var baseModelId = GetBaseModelIdForModelFileName(modelFileName);
            List<TPhysics> foundPhysicsList = null;
            
            lock(this)
            {
                foundPhysicsList = _defaultDatabase.GetPhysicsListForModel(baseModelId);
                if (foundPhysicsList == null)
                {
                    foundPhysicsList = _customDatabase.GetPhysicsListForModel(baseModelId);
                }
                if (foundPhysicsList == null)
                {
                    foundPhysicsList = _loadedFileCustomDatabase.GetPhysicsListForModel(baseModelId);
                }
            }
            
            if (foundPhysicsList == null)
            {
                foundPhysicsList = new List<TPhysics>();
            }
            
            return foundPhysicsList;
        }

        public bool IsPhysicsForModelLoaded(string modelFileName)
        {
            lock (this)
            {
                if (modelFileName == null)
                {
                    return true; //since we won't even try loading it back, don't count it as loading
                }

                var modelId = GetBaseModelIdForModelFileName(modelFileName);
                if (_defaultDatabase.GetPhysicsListForModel(modelId) != null ||
                    _customDatabase.GetPhysicsListForModel(modelId) != null)
                {
                    return true;
                }

                if (_modelIdSetInReaderQueue.Contains(modelId))
                {
                    return false;
                }

                if (_modelIdToPathMap.TryGetValue(modelId, out string path))
                {
                    _modelIdSetInReaderQueue.Add(modelId);

                    _defaultDatabase.LoadPhysicsForModel(path, modelId,
                        (list) =>
                        {
                            _modelIdSetInReaderQueue.Remove(modelId);
                        });

                    return false;
                }

                else if (_officialIdToPathMap.TryGetValue(modelId, out path))
                {
                    _modelIdSetInReaderQueue.Add(modelId);

                    _defaultDatabase.LoadPhysicsForModel(path, modelId,
                        (list) =>
                        {
                            _modelIdSetInReaderQueue.Remove(modelId);
                        });
                    return false;
                }

                if (_customModelIdToPathMap.TryGetValue(modelId, out path))
                {
                    _modelIdSetInReaderQueue.Add(modelId);

                    _customDatabase.LoadPhysicsForModel(path, modelId,
                        (list) =>
                        {
                            _modelIdSetInReaderQueue.Remove(modelId);
                        });
                    return false;
                }

                var loadedFileCustomPhysicsList = _loadedFileCustomDatabase?.GetPhysicsListForModel(modelId);

                return true;
            }
        }

        public abstract void Initialize();

        protected void InitializeModelIdToPathMap(string physicsDirectoryName, string physicsExtensionName,
            string customPhysicsDirectoryPath, string officialPhysicsDirectoryPath)
        {
            _modelIdToPathMap.Clear();

            var physicsDirectoryPath = Path.Combine(_lDrawHomeDirectory, physicsDirectoryName);

            if (_fileSystemService.DirectoryExists(physicsDirectoryPath))
            {
                var fileList = _fileSystemService.EnumerateFiles(physicsDirectoryPath);

                foreach (var filePath in fileList)
                {
                    if (filePath.EndsWith(physicsExtensionName))
                    {
                        var modelPath = filePath.Replace("\\", "/").Trim();
                        var fileName = LDrawPathUtility.ExtractFileNameFromPath(modelPath);
                        _modelIdToPathMap.Add(GetModelIdForModelFileName(fileName), modelPath);
                    }
                }
            }

            if (_newPartsUpdatePathList.HasUpdatesDirectory)
            {
                var newPartsSubFolders = _newPartsUpdatePathList.GetSortedNewPartsSubFolders();

                foreach (var newPartsSubFolder in newPartsSubFolders)
                {
                    var updatePhysicsDirectoryPath = Path.Combine(newPartsSubFolder, physicsDirectoryName);

                    if (_fileSystemService.DirectoryExists(updatePhysicsDirectoryPath))
                    {
                        var updateFileList = _fileSystemService.EnumerateFiles(updatePhysicsDirectoryPath);

                        foreach (var filePath in updateFileList)
                        {
                            if (filePath.EndsWith(physicsExtensionName))
                            {
                                var fileName =
                                    LDrawPathUtility.ExtractFileNameFromPath(filePath.Replace("\\", "/").Trim());
                                _modelIdToPathMap[GetModelIdForModelFileName(fileName)] =
                                    filePath.Replace("\\", "/").Trim();
                            }
                        }
                    }
                }
            }

            LoadPhysicsFromPath(physicsExtensionName,
                customPhysicsDirectoryPath,
                officialPhysicsDirectoryPath);
        }

        protected void LoadPhysicsFromPath(string physicsExtensionName, string customPhysicsDirectoryPath,
            string officialPhysicsDirectoryPath)
        {
            LoadPhysics(customPhysicsDirectoryPath, physicsExtensionName, _customModelIdToPathMap);

            if (officialPhysicsDirectoryPath != null)
            {
                LoadPhysics(officialPhysicsDirectoryPath, physicsExtensionName, _officialIdToPathMap);
            }
        }

        protected void LoadPhysics(string customPhysicsDirectoryPath, string physicsExtensionName,
            Dictionary<string, string> physicsDictionary)
        {
            if (!Directory.Exists(customPhysicsDirectoryPath))
            {
                return;
            }

            var filePathList = Directory.GetFiles(customPhysicsDirectoryPath);

            foreach (var filePath in filePathList)
            {
                if (filePath.EndsWith(physicsExtensionName))
                {
                    var modelPath = filePath.Replace("\\", "/").Trim();
                    var fileName = LDrawPathUtility.ExtractFileNameFromPath(modelPath).ToLower();

                    //ignore hidden files
                    if (fileName.StartsWith("."))
                    {
                        continue;
                    }

                    var modelId = GetModelIdForModelFileName(fileName);

                    physicsDictionary.TryAdd(modelId, modelPath);
                }
            }
        }

        public void Clear()
        {
            lock(this)
            {
                _defaultDatabase.Clear();
                _customDatabase.Clear();
                _loadedFileCustomDatabase.Clear(); 
            }
        }

        public void UpdateLoadedFileCustomPhysics(Dictionary<string, TFile> customPhysicsDic)
        {
            lock(this)
            {
                _loadedFileCustomDatabase.LoadPhysicsForModel(customPhysicsDic);
            }
        }
    }
}
