/*
 * Holds the data of an open model file. models is an ordered list whose first entry is the main
 * model and whose later entries are submodels, kept in step with a lower-case-keyed
 * SubmodelDictionary. Alongside these sit dictionaries of custom part models with their
 * connectivity, collider and path-type entries, the reference images, and a key/value store of
 * extra data. Setting IsModified raises OnModified every time. Changing ActiveModel raises
 * OnPrepareActiveModelChanged before the switch and OnActiveModelChanged after it. The copy
 * constructor and AddPartModelAsSubModel walk parts recursively to pull in referenced submodels,
 * renaming clashes through NewSubModelName.
 */
using System.Collections.Generic;
using System;
using Studio.DataModel.Info;
using Studio.DataModel.LDraw;
using UnityEngine;
using System.Linq;
using System.IO;
using Studio.Application.Services;
using Studio.Connectivity;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Studio.DataModel.Model;

public class LDrawFile {

        public Action OnModified
        {
            get; set;
        }

        public delegate void VoidDelegate();

        public Studio.DataModel.Info.StudioFileInfo StudioFileInfo { get; set; }
        public byte[] ThumbnailBytes { get; set; }
        public Action OnActiveModelChanged
        {
            get; set;
        }
        
        public Action OnPrepareActiveModelChanged
        {
            get; set;
        }

        /// <summary>
        /// Values are stored as object and recovered by a type test in TryGetAdditionalData.
        /// </summary>
        private readonly Dictionary<string, object> _additionalDataMap = new Dictionary<string, object>();

        /// <summary>
        /// Index 0 is the main model. AddSubModel registers only later entries in
        /// SubmodelDictionary, so the main model's name is never a key there.
        /// </summary>
        private List<LDrawModel> models;
        private LDrawModel activeModel;

        public LDrawModel ActiveModel {
                get{
                        return activeModel;
                }
                set{
                    // Assigning the model that is already active raises no events.
                    if (activeModel != value)
                    {
                        OnPrepareActiveModelChanged?.Invoke();

                        activeModel = value;
                        OnActiveModelChanged?.Invoke();
                    }
                }
        }
        private bool isModified;
        public bool IsModified {
                get{
                        return isModified;
                }
                set
                {
                        // OnModified fires on every assignment, including an unchanged value or
                        // false.
                        isModified = value;

					OnModified?.Invoke();
                }
        }

        private string filePath;
        public string FilePath {
                get{
                        return filePath;
                }
                set{
                        filePath = value;
                        // With no models only the path is stored. Otherwise the main model takes
                        // the file name as FileName, and the text between the last separator and
                        // the last '.' as ModelName. For example, "dir/house.io" gives "house.io"
                        // and "house" on a platform whose separator is '/'.
                        if(SubModels.Count == 0)    return;
                        int start = 0;
			int end = filePath.Length;
			start = filePath.LastIndexOf(Path.DirectorySeparatorChar) + 1;
			end = filePath.LastIndexOf('.');
			if(end == -1)
				end = filePath.Length;
			end = end - start;
			try
			{
				SubModels[0].ModelName = filePath.Substring(start, end);
				SubModels[0].FileName = Path.GetFileName(filePath);
			}catch(Exception e)
			{                                
                                Debug.LogException(e);
			}
                }
        }

        public List<LDrawModel> SubModels{
                get{
                        return models;
                }
        }

        /// <summary>
        /// Keyed by the lower-cased model file name; filled by AddCustomModel.
        /// </summary>
        public Dictionary<string, LDrawModel> CustomModelDic { get; }

        private List<ReferenceImage> _referenceImages;

        /// <summary>
        /// 참조 이미지
        /// </summary>
        public List<ReferenceImage> ReferenceImages => _referenceImages;

        public Dictionary<string, ConnectivityFile> CustomConnectivityDic { get; }

        public Dictionary<string, ColliderFile> CustomColliderDic { get; }

        public Dictionary<string, LDrawModel> SubmodelDictionary { get; }

        private Dictionary<string, LDrawPathType> nameToPathTypeMap;
        public Dictionary<string, LDrawPathType> CustomNameToPathTypeMap => nameToPathTypeMap;

        public LDrawFile()
        {
            models = new List<LDrawModel>();
            CustomModelDic = new Dictionary<string, LDrawModel>();
            _referenceImages = new List<ReferenceImage>();
            CustomConnectivityDic = new Dictionary<string, ConnectivityFile>();
            CustomColliderDic = new Dictionary<string, ColliderFile>();
            SubmodelDictionary = new Dictionary<string, LDrawModel>();
            nameToPathTypeMap = new Dictionary<string, LDrawPathType>();

            // Version and PartsDBVersion come from the local repository when it exists; otherwise
            // they are null and 0.
            this.StudioFileInfo = new Studio.DataModel.Info.StudioFileInfo
            {
                Version = LocalRepository.Instance?.getVersionInfo(),
                PartsDBVersion = LocalRepository.Instance?.PartsDBVersion ?? 0
            };
        }


        /// <summary>
        /// Adds the original's main model object itself, then only those submodels that are
        /// reachable from its parts and marked as saved submodels. AddSubModel also sets IsModified
        /// on the new file.
        /// </summary>
        public LDrawFile(LDrawFile original) : this()
        {
            // copy models
            this.AddSubModel(original.models[0]);
            // add missing models, referenced by sub-models
            foreach (var subPart in models[0].SubLDrawPartsList)
            {
                if (subPart.Model != null && subPart.Model.IsSavedAsSubModel)
                {
                    AddPartModelAsSubModel(subPart);
                }
            }
        }

        /// <summary>
        /// Duplicate file names are ignored. For "Brick.DAT", the keys are "brick.dat" in the model
        /// and path-type maps, "brick.conn" for connectivity and "brick.col" for colliders.
        /// </summary>
        public void AddCustomModel(LDrawModel model) {
		if (!CustomModelDic.ContainsKey(model.FileName.ToLower()))
		{
			this.CustomModelDic.Add(model.FileName.ToLower(), model);
			this.CustomConnectivityDic.Add(model.FileName.ToLower().Replace(".dat",".conn"), new ConnectivityFile { ConnectivityList = model.ConnectivityList });
			this.CustomColliderDic.Add(model.FileName.ToLower().Replace(".dat",".col"), new ColliderFile { ColliderList = model.ColliderList });
			this.nameToPathTypeMap.Add(model.FileName.ToLower(), model.ModelType);
		}
	}

        /// <summary>
        /// 파일에 추가로 저장을 원하는 데이터가 있으면 이 함수를 통해 추가 할 수 있습니다.
        /// </summary>
        /// <param name="key">저장 하고 싶은 데이터의 키</param>
        /// <param name="data">데이터</param>
        /// <typeparam name="T">기본 형 type의 데이터</typeparam>
        public void SetAdditionalData<T>(string key, T data)
        {
            // Overwrites any value already under the key and marks the file modified.
            _additionalDataMap[key] = data;
            this.IsModified = true;
        }

        /// <summary>
        /// 저장된 추가 데이터를 받아 옵니다.
        /// </summary>
        /// <param name="key">데이터를 얻고 싶은 데이터의 키</param>
        /// <param name="data">데이터</param>
        /// <typeparam name="T">기본 형 type의 데이터</typeparam>
        public bool TryGetAdditionalData<T>(string key, out T data)
        {
            // The stored object must match T exactly through the type test, so an int stored under
            // a key read back as long returns false and default.
            if (_additionalDataMap.TryGetValue(key, out var dataObject) && dataObject is T t)
            {
                data = t;
                return true;
            }

            data = default;
            return false;
        }
        
        /// <summary>
        /// key 에 해당하는 값이 있으면 가져오고 없으면 defaultValue를 반환합니다.
        /// </summary>        
        public T GetAdditionalDataOrDefault<T>(string key, T defaultValue = default)
        {
            return this.TryGetAdditionalData<T>(key, out var result) ? result : defaultValue;
        }

        /// <summary>
        /// A model not yet in the list is renamed if its name is taken, then added, and then its
        /// own saved-submodel parts are processed recursively. The recursion stops at repeats
        /// because each model is added before its children are visited, so a second visit takes the
        /// else branch.
        /// </summary>
        public void AddPartModelAsSubModel(LDrawPart part)
        {
            if (!models.Contains(part.Model))
            {
                // name should be unique!!
                if (!IsNewSubModelFileName(part.Model.FileNameLower))
                {
                    var newName = NewSubModelName(part.Model.FileName);
					part.PartName = newName;
                    part.Model.Description = newName;
                    part.Model.FileName = newName;
                    part.Model.ModelName = newName;
                }

                AddSubModel(part.Model);
                if (part.Model.SubLDrawPartsList != null)
                {
                    foreach (var p in part.Model.SubLDrawPartsList)
                    {
                        var partModel = p.Model;
                        if (partModel != null && partModel.IsSavedAsSubModel)
                        {
                            AddPartModelAsSubModel(p);
                        }
                    }
                }
            }
            else
            {
                // For a model already present, only the part's name is synced to the model's file
                // name, ignoring case.
                if (!string.Equals(part.PartName, part.Model.FileName, StringComparison.OrdinalIgnoreCase))
                {
                    part.PartName = part.Model.FileName;
                }
            }
        }

        /// <summary>
        /// The new model is appended first, and then any earlier model registered under the same
        /// lower-case name is removed from the list. The replacement therefore ends up last rather
        /// than in the old position.
        /// </summary>
        public void ReplaceSubModel(LDrawModel model)
        {
            if (models.Contains(model) || model == null)
                return;
            models.Add(model);
            if (models.Count > 1)
            {
                if (SubmodelDictionary.ContainsKey(model.FileName.ToLower()))
                {
                    var origin = SubmodelDictionary[model.FileName.ToLower()];
                    models.Remove(origin);
                }

                SubmodelDictionary[model.FileName.ToLower()] = model;
            }

            IsModified = true;
        }

        public void AddSubModel(LDrawModel model)
        {
            if (models.Contains(model) || model == null)
                return;
            models.Add(model);

            var fileNameLower = model.FileNameLower;
            // On a name clash the model still stays in the list, but the dictionary keeps the
            // earlier one and the clash is only logged.
            if (models.Count > 1 && !SubmodelDictionary.TryAdd(fileNameLower, model))
            {
                Debug.LogError("Trying to add a submodel with a duplicate name: " + model.FileName);
            }

            IsModified = true;

        }

        /// <summary>
        /// Removes by reference from the list and by lower-case name from the dictionary;
        /// IsModified is not set.
        /// </summary>
        public void RemoveSubModel(LDrawModel model)
        {
            models.Remove(model);
            SubmodelDictionary.Remove(model.FileNameLower);
        }

        /// <summary>
        /// Keys are lower-case, so callers must pass a lower-cased name.
        /// </summary>
        public bool IsNewSubModelFileName(string modelFileName)
        {
            return !SubmodelDictionary.ContainsKey(modelFileName);
        }

        /// <summary>
        /// Returns the first unused "SubModel Group N", counting from 1.
        /// </summary>
        public string NewSubModelName()
        {
            var postfix = 1;
            var name = "SubModel Group " + postfix;
            while (SubmodelDictionary.ContainsKey(name.ToLower()))
            {
                postfix++;
                name = "SubModel Group " + postfix;
            }

            return name;
        }

        /// <summary>
        /// "Wheel" becomes "Wheel Copy", then "Wheel Copy 2" and so on if taken. "Wheel Copy" keeps
        /// its base and tries "Wheel Copy 2" next. "Wheel Copy 2" takes base "Wheel Copy" and
        /// postfix 2, tries the bare base first, then "Wheel Copy 3".
        /// </summary>
        public string NewSubModelName(string originalName)
        {
            var postfix = 1;
            var baseName = originalName;
            var lowBaseName = originalName.ToLower();
            if (Regex.IsMatch(lowBaseName, @"copy\s*\d*$"))
            {
                if (!lowBaseName.EndsWith("copy"))
                {
                    var words = lowBaseName.Split(' ');
                    if (int.TryParse(words.Last(), out postfix))
                    {
                        baseName = originalName.Substring(0, originalName.Length - words.Last().Length-1);
                    }
                    else postfix = 1;
                }
            }
            else baseName = originalName + " Copy";
            
            var name = baseName;

            while (SubmodelDictionary.ContainsKey(name.ToLower()))
            {
                postfix++;
                name = $"{baseName} {postfix}";
            }

            return name;
        }

		/// <summary>
		/// Lookup uses the exact key, so the name must already be lower-cased.
		/// </summary>
		public LDrawModel GetSubModelForModelFileName(string modelFileName) {
		if(SubmodelDictionary.ContainsKey(modelFileName))
			return SubmodelDictionary[modelFileName];
		return null;
	}

        /// <summary>
        /// Covers every model in the list, including the main model.
        /// </summary>
        public void DisposeCachedMesh(){
                foreach(LDrawModel model in models)
                        model.DisposeGeneratedMesh();
        }
}
