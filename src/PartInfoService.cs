/*
 * Builds in-memory lookup tables of part records and color/element records from data files. It
 * answers queries that translate an item number in one scheme (LDraw, LDD, BL item number or key,
 * studio item number) into those records. The constructor loads the base mapping file first,
 * because the render-angle and logo-rotation loaders attach their values to records already in
 * mappingMap. It then applies each update subfolder without resetting, so later folders replace
 * records with the same studio item number. Lookup lists keyed by LDraw, LDD and BL numbers are
 * re-sorted after every mapping load so their first entry, which the "First" queries return, has
 * the highest StudioItemNoInt. User-chosen preview angles live in a separate map keyed by LDraw
 * number and are written to a cache file whenever they are set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Text;
using System.IO;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Studio.Application.Configuration;

public class PartInfoService : IPartInfoService, IDisposable
{
    private readonly IFileSystemService _fileSystemService;
    private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
    private readonly StudioPath.CachedApplicationDataDirectory _cachedApplicationDataDirectory;
    private readonly StudioPath.AppDataDirectory _appDataDirectory;
    public PartInfoService(INewPartsUpdatePathList newPartsUpdatePathList, IFileSystemService fileSystemService, StudioPath.AppDataDirectory appDataDirectory, StudioPath.CachedApplicationDataDirectory  cachedAppDataDirectory, IFeatureFlags featureFlags)
    {
        _fileSystemService = fileSystemService;
        _newPartsUpdatePathList = newPartsUpdatePathList;
        _appDataDirectory = appDataDirectory;
        _cachedApplicationDataDirectory = cachedAppDataDirectory;
        // Must be assigned before loadMappingData runs, since the default mapping file name is
        // chosen from a flag.
        _featureFlags = featureFlags;
        // Custom angles are kept in the cached application data directory, apart from the shipped
        // files read from the app data directory.
        _customRenderRotationInfoFilePath = Path.Combine(_cachedApplicationDataDirectory.Path, k_CustomRenderRotationInfoFile);
        // Order matters: render and logo rotations look records up in mappingMap, so the mapping
        // load must come first, and update folders come last so their data overrides the base
        // files.
        loadMappingData();
        loadRenderRotationInfo();
        loadLogoRotationInfo();
        loadElementInfo();
        LoadNewPartsUpdates();
        // Set only after every load has returned, so an exception while loading leaves Instance
        // unchanged.
        Instance = this;
    }

    public static PartInfoService Instance { get; private set; }

    public void LoadNewPartsUpdates()
    {
        if (!_newPartsUpdatePathList.HasUpdatesDirectory)
            return;

        // Folders are applied in the order the list service returns them, and each load merges
        // into the existing tables (reset false), so a later folder's record for a studio item
        // number replaces an earlier one.
        foreach (var newPartFolderPath in _newPartsUpdatePathList.GetSortedNewPartsSubFolders())
        {
            // Update folders always use the standard mapping file name, whatever flag chose the
            // base file; logo rotations are not re-read for them.
            var mappingFilePath = Path.Combine(newPartFolderPath, k_mappingFileName);
            if (_fileSystemService.FileExists(mappingFilePath))
                loadMappingData(mappingFilePath, false);

            var renderRotationFilePath = Path.Combine(newPartFolderPath, "renderRotationInfo.txt");
            if (_fileSystemService.FileExists(renderRotationFilePath))
                loadRenderRotationInfo(renderRotationFilePath, false);

            var elementInfoFilePath = Path.Combine(newPartFolderPath, "elementInfoList.json");
            if (_fileSystemService.FileExists(elementInfoFilePath))
                loadElementInfo(elementInfoFilePath, false, true);
        }
    }

    public bool TryGetPartColorInfo(string blItemNo, int blColorId, out PartColorInfo partColorInfo)
    {
        // Example: item "3001" with color 11 gives key "3001_11"; nothing is lowercased, so the
        // case must match what loadElementInfo stored.
        string key = $"{blItemNo}_{blColorId}";
        return blItemToElementInfoDic.TryGetValue(key, out partColorInfo);
    }

    //only from LDrawItemNo
    public global::PartInfo GetCustomPreviewAngleFromLDrawItemNo(string ldrawItemNo)
    {
        // Always a new record marked as using a custom angle, not one from mappingMap; the offset
        // is zero when no custom angle is stored.
        var partInfo = new global::PartInfo() { LDrawItemNo = ldrawItemNo };
        if (!customPreviewAngleMapFromLDrawID.TryGetValue(ldrawItemNo, out Vector3 rotation))
        {
            rotation = Vector3.zero;
        }

        partInfo.IsUsingCustomAngle = true;
        partInfo.RenderAngleOffset = rotation;
        return partInfo;
    }

    public void SetCustomPreviewAngle(List<global::PartInfo> infoList)
    {
        // Setting the flag first means SaveCustomPreviewAngle, which skips unmodified state,
        // always writes at the end of this call.
        _isCustomPreviewAngleModified = true;
        foreach (var partInfo in infoList)
        {
            if (partInfo.IsUsingCustomAngle)
            {
                // Only the persisted map is written; this method does not change any record in
                // mappingMap.
                customPreviewAngleMapFromLDrawID[partInfo.LDrawItemNo] = partInfo.RenderAngleOffset;
            }
            else
            {
                customPreviewAngleMapFromLDrawID.Remove(partInfo.LDrawItemNo);
            }
        }
        SaveCustomPreviewAngle();
    }

    public List<global::PartInfo> GetMappingInfoFromLDrawLower(string ldrawItemNo)
    {
        // Exact lookup: the key must already be in the stored form (GetMappingInfoFromLDraw
        // lowercases first). The returned list is the shared one in the table, so changing it
        // changes later lookups.
        if (mappingsMapFromLDraw.TryGetValue(ldrawItemNo, out List<global::PartInfo> infoList))
        {
            return infoList;
        }

        return null;
    }

    public List<global::PartInfo> GetMappingInfoFromLDraw(string ldrawItemNo)
    {
        return GetMappingInfoFromLDrawLower(ldrawItemNo.ToLower());
    }

    public global::PartInfo GetFirstMappingInfoFromLDrawLower(string ldrawItemNo)
    {
        // Returns null both when the number is unknown and when its list has been emptied by a
        // redefinition.
        if (mappingsMapFromLDraw.TryGetValue(ldrawItemNo, out List<global::PartInfo> infoList))
        {
            if (infoList.Count > 0)
                return infoList[0];
        }
        return null;
    }

    //only get first one
    public global::PartInfo GetBaseInfoFromLDraw(string ldrawFilename)
    {
        // Two hops: the first record for the LDraw number, then its BaseStudioItemNo through the
        // studio-number lookup; null if either step finds nothing.
        var partInfo = GetFirstMappingInfoFromLDraw(ldrawFilename);
        if (partInfo != null)
        {
            return GetMappingInfoFromStudioItemNo(partInfo.BaseStudioItemNo);
        }
        return null;
    }

    public List<global::PartInfo> GetCustomPreviewAngleListFromLDrawPartsList(List<LDrawPart> partsList)
    {
        List<global::PartInfo> infoList = new List<global::PartInfo>();
        HashSet<string> ldrawItemNoSet = new HashSet<string>();
        // Keeps the first part seen for each LDrawItemNo and preserves the input order.
        foreach (var ldrawPart in partsList)
        {
            var info = ldrawPart.Model.PartInfo;
            if (info == null)
            {
                // Parts without an attached record get a synthesized custom-angle record, which
                // carries only the number and angle, so the model's description is copied onto it.
                info = GetCustomPreviewAngleFromLDrawItemNo(ldrawPart.PartName);
                info.Description = ldrawPart.Model.Description;

            }
            if (!ldrawItemNoSet.Contains(info.LDrawItemNo))
            {
                ldrawItemNoSet.Add(info.LDrawItemNo);
                infoList.Add(info);
            }
        }
        return infoList;
    }

    public IEnumerable<string> GetKnownBLItemNos()
    {
        // The dictionary's live key collection rather than a copy, so keys added by a later
        // non-reset load show up in it.
        return mappingsMapFromBLItemNo.Keys;
    }

    public global::PartInfo GetFirstMappingInfoFromLDraw(string ldrawItemNo)
    {
        return GetFirstMappingInfoFromLDrawLower(ldrawItemNo.ToLower());
    }

    public List<global::PartInfo> GetMappingInfoFromBLItemKey(string blItemKey)
    {
        // The argument is lowercased and the dictionary compares case-sensitively, so only keys
        // stored in lowercase can match.
        if (mappingsMapFromBLItemKey.TryGetValue(blItemKey.ToLower(), out List<global::PartInfo> infoList))
            return infoList;
        return null;
    }

    public List<global::PartInfo> GetMappingInfoFromBLItemNo(string blItemNo)
    {
        if (mappingsMapFromBLItemNo.TryGetValue(blItemNo.ToLower(), out List<global::PartInfo> infoList))
            return infoList;
        return null;
    }
    public global::PartInfo GetFirstMappingInfoFromBLItemNo(string blItemNo)
    {
        // After the sort in loadMappingData, index 0 is the record with the highest
        // StudioItemNoInt.
        if (mappingsMapFromBLItemNo.TryGetValue(blItemNo.ToLower(), out List<global::PartInfo> infoList))
        {
            if (infoList.Count > 0)
                return infoList[0];
        }
        return null;
    }

    public string GetLDrawItemNoFromBL(string blItemNo)
    {
        // Same first-record rule as GetFirstMappingInfoFromBLItemNo, returning only its LDraw
        // number.
        if (mappingsMapFromBLItemNo.TryGetValue(blItemNo.ToLower(), out List<global::PartInfo> infoList))
            if (infoList.Count > 0)
                return infoList[0].LDrawItemNo;
        return null;
    }

    public global::PartInfo GetMappingInfoFromStudioItemNo(string studioItemNo)
    {
        // mappingMap keys are stored as parsed; only lowercase keys can match the lowercased
        // argument.
        if (mappingMap.TryGetValue(studioItemNo.ToLower(), out global::PartInfo partInfo))
        {
            return partInfo;
        }

        return null;
    }

    public string GetBLItemNoFromLDrawLower(string ldrawItemNo)
    {
        if (mappingsMapFromLDraw.TryGetValue(ldrawItemNo, out List<global::PartInfo> infoList))
        {

            if (infoList.Count > 0)
                return infoList[0].BLItemNo;
        }

        return null;
    }

    public string GetBLItemNoFromLDraw(string ldrawItemNo)
    {
        return GetBLItemNoFromLDrawLower(ldrawItemNo.ToLower());
    }

    public string GetBLDescriptionFromLDrawItemNo(string ldrawItemNo)
    {
        // Returns an empty string rather than null when no record exists.
        if (mappingsMapFromLDraw.TryGetValue(ldrawItemNo.ToLower(), out List<global::PartInfo> infoList))
        {

            if (infoList.Count > 0)
                return infoList[0].Description;
        }
        return "";
    }

    public string GenerateKeyForCategoryItem(int categoryIndex, int categorySubIndex)
    {
        // Example: category 3, subcategory 12 gives "3_12".
        return categoryIndex.ToString() + "_" + categorySubIndex.ToString();
    }

    public void loadMappingData(string mappingFilePath = null, bool reset = true)
    {
        if (mappingFilePath == null)
        {
            var defaultMapping = _featureFlags.GetFlag(OptionalFeature.UseOfficialBrickDefinitions) ? k_OfficialMappingFileName : k_mappingFileName;
            mappingFilePath = Path.Combine(_appDataDirectory.Path, defaultMapping);
        }
        // A missing file returns before the reset, so existing tables (or the null fields on a
        // first call) stay as they were.
        if (!_fileSystemService.FileExists(mappingFilePath))
        {
            Debug.Log("No Mapping File Exist: " + mappingFilePath);
            return;
        }
        // Reset swaps in new dictionaries rather than clearing them, so lists and key views handed
        // out earlier keep the old data; element and custom-angle tables are not touched.
        if (reset)
        {
            mappingMap = new Dictionary<string, global::PartInfo>();
            mappingsMapFromLDraw = new Dictionary<string, List<global::PartInfo>>();
            mappingsMapFromLDD = new Dictionary<string, List<global::PartInfo>>();
            mappingsMapFromBLItemKey = new Dictionary<string, List<global::PartInfo>>();
            mappingsMapFromBLItemNo = new Dictionary<string, List<global::PartInfo>>();

            blCategoryIndexToPartInfo = new Dictionary<string, List<global::PartInfo>>();
            xpCategoryIndexToPartInfo = new Dictionary<string, List<global::PartInfo>>();
            easyCategoryIndexToPartInfo = new Dictionary<int, List<global::PartInfo>>();

            baseIdToPartInfoList = new Dictionary<string, List<global::PartInfo>>();
        }


        string[] textArray = _fileSystemService.ReadAllLines(mappingFilePath);
        int i;
        PartInfo partInfo;


        // Starts at index 1, treating the first line as a header; lines PartInfo.TryParse rejects
        // are skipped silently.
        for (i = 1; i < textArray.Length; i++)
        {
            if (!PartInfo.TryParse(textArray[i], out partInfo))
                continue;

            // A redefined studio item number has its old record taken out of the category and
            // lookup lists first, so queries do not return both versions.
            if (mappingMap.TryGetValue(partInfo.StudioItemNo, out var oldPartInfo))
            {
                // CachedBLCategoryKey is non-null only when the old record was category-indexed,
                // which is also when its XP key was set.
                if (oldPartInfo.CachedBLCategoryKey != null)
                {
                    if (blCategoryIndexToPartInfo.TryGetValue(oldPartInfo.CachedBLCategoryKey, out var infoList))
                    {
                        infoList.Remove(oldPartInfo);
                    }

                    if (xpCategoryIndexToPartInfo.TryGetValue(oldPartInfo.CachedXPCategoryKey, out infoList))
                    {
                        infoList.Remove(oldPartInfo);
                    }

                    // Index 0 is never added as a key, so an unindexed old record simply misses
                    // here.
                    if (easyCategoryIndexToPartInfo.TryGetValue(oldPartInfo.EasyCategoryIndex, out infoList))
                    {
                        infoList.Remove(oldPartInfo);
                    }
                }

                if (mappingsMapFromLDraw.TryGetValue(oldPartInfo.LDrawItemNo, out var oldInfoList))
                {
                    oldInfoList.Remove(oldPartInfo);
                }

                if (mappingsMapFromLDD.TryGetValue(oldPartInfo.LDDItemNo, out oldInfoList))
                {
                    oldInfoList.Remove(oldPartInfo);
                }

                if (mappingsMapFromBLItemKey.TryGetValue(oldPartInfo.BLItemKey, out oldInfoList))
                {
                    oldInfoList.Remove(oldPartInfo);
                }

                if (mappingsMapFromBLItemNo.TryGetValue(oldPartInfo.BLItemNo, out oldInfoList))
                {
                    oldInfoList.Remove(oldPartInfo);
                }
            }

            // Records with BLCategoryIndex 0 stay out of all three category tables; XP indexing
            // follows the BL index, so an XP index of 0 is filed under "0_0".
            if (partInfo.BLCategoryIndex != 0)
            {
                var categoryKey = GenerateKeyForCategoryItem(partInfo.BLCategoryIndex, partInfo.BLCategorySubIndex);
                partInfo.CachedBLCategoryKey = categoryKey;
                if (!blCategoryIndexToPartInfo.TryGetValue(categoryKey, out var infoList))
                {
                    infoList = new List<global::PartInfo>();
                    blCategoryIndexToPartInfo.Add(categoryKey, infoList);
                }
                else if (infoList.Contains(partInfo)) //to support recurring adding
                {
                    // Removing then adding moves the entry to the end and keeps a single copy,
                    // using PartInfo's equality.
                    infoList.Remove(partInfo);
                }

                infoList.Add(partInfo);

                categoryKey = GenerateKeyForCategoryItem(partInfo.XPCategoryIndex, partInfo.XPCategorySubIndex);
                partInfo.CachedXPCategoryKey = categoryKey;
                if (!xpCategoryIndexToPartInfo.TryGetValue(categoryKey, out infoList))
                {
                    infoList = new List<global::PartInfo>();
                    xpCategoryIndexToPartInfo.Add(categoryKey, infoList);
                }
                else if (infoList.Contains(partInfo)) //to support recurring adding
                {
                    infoList.Remove(partInfo);
                }

                infoList.Add(partInfo);

                if (partInfo.EasyCategoryIndex != 0)
                {
                    partInfo.CachedEasyCategoryKey = partInfo.EasyCategoryIndex.ToString();
                    if (!easyCategoryIndexToPartInfo.TryGetValue(partInfo.EasyCategoryIndex, out infoList) )
                    {
                        infoList = new List<global::PartInfo>();
                        easyCategoryIndexToPartInfo.Add(partInfo.EasyCategoryIndex, infoList);
                    }
                    else if (infoList.Contains(partInfo)) //to support recurring adding
                    {
                        infoList.Remove(partInfo);
                    }

                    infoList.Add(partInfo);
                }
            }

            // The last record read for a studio item number wins.
            mappingMap[partInfo.StudioItemNo] = partInfo;

            List<global::PartInfo> innerBLInfoList;
            // "o" records go into every lookup whose key is non-empty; "fromldraw" and "fromldd"
            // go into one lookup each; any other option reaches only mappingMap and the category
            // tables. Comparison is case-sensitive.
            if (partInfo.Option.Equals("o"))
            {

                if(!String.IsNullOrEmpty(partInfo.BLItemKey))
                {
                    if (!mappingsMapFromBLItemKey.TryGetValue(partInfo.BLItemKey, out innerBLInfoList))
                    {
                        innerBLInfoList = new List<global::PartInfo>();
                        mappingsMapFromBLItemKey[partInfo.BLItemKey] = innerBLInfoList;
                    }
                    // In a merge the entry at index 0 is dropped and the new record put at the
                    // front; a full load appends. The sort at the end of the method decides the
                    // final order either way.
                    if (!reset)
                    {
                        if(innerBLInfoList.Count > 0) innerBLInfoList.RemoveAt(0);
                        innerBLInfoList.Insert(0, partInfo);
                    }
                    else
                    {
                        innerBLInfoList.Add(partInfo);
                    }
                }

                if (!String.IsNullOrEmpty(partInfo.BLItemNo))
                {
                    if (!mappingsMapFromBLItemNo.TryGetValue(partInfo.BLItemNo, out innerBLInfoList))
                    {
                        innerBLInfoList = new List<global::PartInfo>();
                        mappingsMapFromBLItemNo[partInfo.BLItemNo] = innerBLInfoList;
                    }
                    if (!reset)
                    {
                        if(innerBLInfoList.Count > 0) innerBLInfoList.RemoveAt(0);
                        innerBLInfoList.Insert(0, partInfo);
                    }
                    else
                    {
                        innerBLInfoList.Add(partInfo);
                    }

                    // Only "o" records with a BL item number are grouped by BaseStudioItemNo here,
                    // in file order; these lists are not sorted.
                    if (!baseIdToPartInfoList.TryGetValue(partInfo.BaseStudioItemNo, out var baseInfoList))
                    {
                        baseInfoList = new List<global::PartInfo>();
                        baseIdToPartInfoList.Add(partInfo.BaseStudioItemNo, baseInfoList);
                    }
                    baseInfoList.Add(partInfo);
                }

                if (!String.IsNullOrEmpty(partInfo.LDrawItemNo))
                {
                    if (!mappingsMapFromLDraw.TryGetValue(partInfo.LDrawItemNo, out innerBLInfoList))
                    {
                        innerBLInfoList = new List<global::PartInfo>();
                        mappingsMapFromLDraw[partInfo.LDrawItemNo] = innerBLInfoList;
                    }
                    if (!reset)
                    {
                        if(innerBLInfoList.Count > 0) innerBLInfoList.RemoveAt(0);
                        innerBLInfoList.Insert(0, partInfo);
                    }
                    else
                    {
                        innerBLInfoList.Add(partInfo);
                    }
                }

                if (!String.IsNullOrEmpty(partInfo.LDDItemNo))
                {
                    if (!mappingsMapFromLDD.TryGetValue(partInfo.LDDItemNo, out innerBLInfoList))
                    {
                        innerBLInfoList = new List<global::PartInfo>();
                        mappingsMapFromLDD[partInfo.LDDItemNo] = innerBLInfoList;
                    }
                    if (!reset)
                    {
                        if(innerBLInfoList.Count > 0) innerBLInfoList.RemoveAt(0);
                        innerBLInfoList.Insert(0, partInfo);
                    }
                    else
                    {
                        innerBLInfoList.Add(partInfo);
                    }
                }
            }
            else if (partInfo.Option.Equals("fromldraw"))
            {
                // No empty-key check and no merge handling: the record is always appended.
                if (!mappingsMapFromLDraw.TryGetValue(partInfo.LDrawItemNo, out innerBLInfoList))
                {
                    innerBLInfoList = new List<global::PartInfo>();
                    mappingsMapFromLDraw[partInfo.LDrawItemNo] = innerBLInfoList;
                }
                innerBLInfoList.Add(partInfo);
            }
            else if (partInfo.Option.Equals("fromldd"))
            {
                if (!mappingsMapFromLDD.TryGetValue(partInfo.LDDItemNo, out innerBLInfoList))
                {
                    innerBLInfoList = new List<global::PartInfo>();
                    mappingsMapFromLDD[partInfo.LDDItemNo] = innerBLInfoList;
                }
                innerBLInfoList.Add(partInfo);
            }
        }


        // y - x sorts descending by StudioItemNoInt, e.g. 3002 before 3001. Every list in these
        // four tables is re-sorted, while category and base-id lists keep insertion order.
        foreach(var infoList in mappingsMapFromBLItemKey.Values)
        {
            infoList.Sort((x, y) => y.StudioItemNoInt - x.StudioItemNoInt);
        }
        foreach (var infoList in mappingsMapFromBLItemNo.Values)
        {
            infoList.Sort((x, y) => y.StudioItemNoInt - x.StudioItemNoInt);
        }
        foreach (var infoList in mappingsMapFromLDraw.Values)
        {
            infoList.Sort((x, y) => y.StudioItemNoInt - x.StudioItemNoInt);
        }
        foreach (var infoList in mappingsMapFromLDD.Values)
        {
            infoList.Sort((x, y) => y.StudioItemNoInt - x.StudioItemNoInt);
        }

    }

    public void loadRenderRotationInfo(string mappingFilePath = null, bool reset = true)
    {
        if (mappingFilePath == null)
        {
            // Update folders pass their own file with reset false instead of this default.
            mappingFilePath = Path.Combine(_appDataDirectory.Path, "renderRotationInfo.txt");        }
        if (!_fileSystemService.FileExists(mappingFilePath))
        {
            Debug.Log("No renderRotationInfo File Exist: " + mappingFilePath);
            return;
        }

        // Reached only when the file exists. Clears the angles of every record and the custom map,
        // which is rebuilt from the cache file below.
        if (reset)
        {
            foreach (var item in mappingMap)
            {
                item.Value.ClearRenderAngleInfo();
            }

            customPreviewAngleMapFromLDrawID.Clear();
            _isCustomPreviewAngleModified = false;
        }

        string[] textArray = _fileSystemService.ReadAllLines(mappingFilePath);
        PartInfo mappingResult;
        for (int i = 0; i < textArray.Length; i++)
        {
            // Tab-separated: column 0 is a studio item number matched exactly against mappingMap,
            // columns 2–4 are x, y, z, and column 1 is not read. Unknown numbers are ignored.
            // Lines with bad numbers or too few columns are logged and skipped. float.Parse uses
            // the current culture.
            string[] data = textArray[i].Split('\t');

            if (mappingMap.TryGetValue(data[0], out mappingResult))
            {
                try
                {
                    mappingResult.RenderAngleOffset = new Vector3(float.Parse(data[2]), float.Parse(data[3]), float.Parse(data[4]));
                }
                catch (Exception e)
                {
                    Debug.Log(textArray[i]);
                    Debug.LogException(e);
                }
            }
            
        }

        // A variant whose offset is exactly zero inherits its base record's offset; e.g. base (0,
        // 90, 0) and variant (0, 0, 0) gives the variant (0, 90, 0). A deliberate zero therefore
        // cannot be kept.
        foreach (var item in mappingMap)
        {
            if (!item.Value.StudioItemNo.Equals(item.Value.BaseStudioItemNo) && mappingMap.TryGetValue(item.Value.BaseStudioItemNo, out mappingResult))
            {
                if(item.Value.RenderAngleOffset == Vector3.zero)
                    item.Value.RenderAngleOffset = mappingResult.RenderAngleOffset;
            }
        }

        // Custom Preview Angles are now stored in a "Cache"
        if (_fileSystemService.FileExists(_customRenderRotationInfoFilePath))
        {
            // Applied after inheritance so a custom angle is not replaced by the base's. It is
            // re-read on every call, including each update folder, so custom angles win over
            // updated shipped ones. Columns are LDraw number, then x, y, z.
            textArray = _fileSystemService.ReadAllLines(_customRenderRotationInfoFilePath);
            for (int i = 0; i < textArray.Length; i++)
            {
                string[] data = textArray[i].Split('\t');
                var ldrawItemNo = data[0];

                // The lookup lowercases the number, and only the first record for it is marked as
                // custom.
                if ((mappingResult = GetFirstMappingInfoFromLDraw(ldrawItemNo)) != null)
                {
                    try
                    {
                        mappingResult.IsUsingCustomAngle = true;
                        mappingResult.RenderAngleOffset = new Vector3(float.Parse(data[1]), float.Parse(data[2]), float.Parse(data[3]));
                        customPreviewAngleMapFromLDrawID[ldrawItemNo] = mappingResult.RenderAngleOffset;
                    }
                    catch (Exception e)
                    {
                        Debug.Log(textArray[i]);
                        Debug.LogException(e);
                    }
                }
                else // in case any invalid ldraw id in that cached files
                {
                    // Unmatched numbers are still kept so the next save does not drop them. This
                    // parse is outside any try, so a malformed line throws out of the loader and
                    // the constructor.
                    customPreviewAngleMapFromLDrawID[ldrawItemNo] = new Vector3(float.Parse(data[1]), float.Parse(data[2]), float.Parse(data[3]));
                }
            }
        }
    }

    private void SaveCustomPreviewAngle()
    {
        // Skips writing unless a change was recorded since the last load or save.
        if (!_isCustomPreviewAngleModified)
            return;

        var stringAppender = new StringBuilder();
        foreach(var kvp in customPreviewAngleMapFromLDrawID)
        {
            // Same tab-separated layout the loader reads back, with floats formatted in the
            // current culture.
            stringAppender.AppendLine($"{kvp.Key}\t{kvp.Value.x}\t{kvp.Value.y}\t{kvp.Value.z}");
        }
        // Rewrites the whole file from the map.
        _fileSystemService.WriteAllText(_customRenderRotationInfoFilePath, stringAppender.ToString());
        _isCustomPreviewAngleModified = false;
    }

    public void loadLogoRotationInfo(string mappingFilePath = null)
    {
        if (mappingFilePath == null)
        {
            mappingFilePath = Path.Combine(_appDataDirectory.Path, "LogoRotationInfo.txt");        }
        if (!_fileSystemService.FileExists(mappingFilePath))
        {
            Debug.Log("No Mapping File Exist");
            return;
        }

        string[] textArray = _fileSystemService.ReadAllLines(mappingFilePath);
        PartInfo mappingResult;
        for (int i = 0; i < textArray.Length; i++)
        {
            if(!textArray[i].StartsWith("#"))
            {
                // Lines starting with "#" are skipped; the rest are space-separated, with the
                // studio item number in column 0 and the rotation in column 2. Parse errors are
                // not caught.
                string[] data = textArray[i].Split(' ');
                if (mappingMap.TryGetValue(data[0], out mappingResult))
                {
                    mappingResult.LogoRotation = float.Parse(data[2]);
                }
            }
        }

        // Unlike render angles, a variant always takes its base record's logo rotation, even when
        // it had its own.
        foreach (var item in mappingMap)
        {
            if (!item.Value.StudioItemNo.Equals(item.Value.BaseStudioItemNo) && mappingMap.TryGetValue(item.Value.BaseStudioItemNo, out mappingResult))
            {
                item.Value.LogoRotation = mappingResult.LogoRotation;
            }
        }
    }

    public PartColorInfo getElementInfo(string blItemNo, int blColorCode)
    {
        // Same "item_color" key as TryGetPartColorInfo; null when absent.
        PartColorInfo result = null;
        if (!blItemToElementInfoDic.TryGetValue(blItemNo + "_" + blColorCode.ToString(), out result))
        {
            result = null;
        }

        return result;
    }

    public void loadElementInfo(string elementInfoFilePath = null, bool reset = true, bool overwirte = false)
    {
        // Reset happens before the file check, unlike the other loaders, so a missing file leaves
        // both tables empty.
        if (reset)
        {
            blItemToElementInfoDic = new Dictionary<string, PartColorInfo>();
            elementIDToElementInfoDic = new Dictionary<string, PartColorInfo>();
        }
        
        if (elementInfoFilePath == null)
        {
            elementInfoFilePath = Path.Combine(_appDataDirectory.Path, "elementInfoList.json");
        }
        if (!_fileSystemService.FileExists(elementInfoFilePath))
        {
            Debug.Log("No ElementInfo File Exist: " + elementInfoFilePath);
            return;
        }

        // Expects a JSON array of objects; each property is converted with ToString.
        var info = Newtonsoft.Json.Linq.JArray.Parse(_fileSystemService.ReadAllText(elementInfoFilePath));

        PartColorInfo eleInfo;
        for(int i=0;i< info.Count;i++)
        {
            eleInfo = new PartColorInfo();
            eleInfo.ElementId = info[i]["elementId"].ToString();
            eleInfo.BLItemNo = info[i]["blItemNo"].ToString();
            eleInfo.BLColorCode = info[i]["blColorCode"].ToString();
            eleInfo.Weight = info[i]["weight"].ToString();

            string idColorPair = eleInfo.BLItemNo + "_" + eleInfo.BLColorCode;

            try
            {
                // Keeps the entry with the larger numeric elementId unless overwrite is set; e.g.
                // a stored "300121" is replaced by "4211389".
                if (!blItemToElementInfoDic.ContainsKey(idColorPair) || int.Parse(blItemToElementInfoDic[idColorPair].ElementId) < int.Parse(eleInfo.ElementId) || overwirte)
                {
                    blItemToElementInfoDic[idColorPair] = eleInfo;
                }
            }
            catch
            {
                // A non-integer elementId makes int.Parse throw, and the new entry is then stored.
                blItemToElementInfoDic[idColorPair] = eleInfo;
            }

            // The element-id table always keeps the last entry read for an id.
            elementIDToElementInfoDic[eleInfo.ElementId] = eleInfo;
        }
    }

    public void Dispose()
    {
        // Clears Instance whichever service it currently refers to.
        Instance = null;
    }

    const string k_mappingFileName = "StudioPartDefinition2.txt";
    const string k_OfficialMappingFileName = "OfficialBrickDefinitions.txt";
    const string k_CustomRenderRotationInfoFile = "customRenderRotationInfo.txt";
    private readonly string _customRenderRotationInfoFilePath;
    /// <summary>
    /// User-chosen angles keyed by LDraw number as given, possibly including numbers that have no
    /// record; this is what SaveCustomPreviewAngle writes.
    /// </summary>
    private Dictionary<string, Vector3> customPreviewAngleMapFromLDrawID = new Dictionary<string, Vector3>();
    private bool _isCustomPreviewAngleModified = false;
    /// <summary>
    /// These tables stay null until a loadMappingData call with reset finds its file.
    /// </summary>
    public Dictionary<string, List<global::PartInfo>> baseIdToPartInfoList;
    public Dictionary<string, List<global::PartInfo>> blCategoryIndexToPartInfo;
    /// <summary>
    /// Keyed "item_color", holding the entry kept by the elementId rule in loadElementInfo.
    /// </summary>
    public Dictionary<string, PartColorInfo> blItemToElementInfoDic;
    public Dictionary<int, List<global::PartInfo>> easyCategoryIndexToPartInfo;
    public Dictionary<string, PartColorInfo> elementIDToElementInfoDic;
    /// <summary>
    /// One record per studio item number as parsed; the rotation loaders attach values to these
    /// records.
    /// </summary>
    public Dictionary<string, global::PartInfo> mappingMap;
    public Dictionary<string, List<global::PartInfo>> mappingsMapFromBLItemKey;
    public Dictionary<string, List<global::PartInfo>> mappingsMapFromBLItemNo;
    public Dictionary<string, List<global::PartInfo>> mappingsMapFromLDD;
    public Dictionary<string, List<global::PartInfo>> mappingsMapFromLDraw;
    public Dictionary<string, List<global::PartInfo>> xpCategoryIndexToPartInfo;
    private IFeatureFlags _featureFlags;
}
