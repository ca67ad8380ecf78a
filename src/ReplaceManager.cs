/*
 * Builds a palette of replacement suggestions for the selected parts, and swaps each selected part
 * for a chosen one. Selection changes only mark the suggestions dirty. The palette is rebuilt on
 * demand from three sources: part-info mappings, a table of offset transforms read from .dat
 * files, and a fallback description search. DoReplace positions each new part with
 * GetTransformMatrixForReplace. That method tries to line up a connected stud, then an anti-stud,
 * then any zero-length connectivity, and otherwise aligns the tops of the bounding boxes. All the
 * swaps go into one undo action, and LateDispose removes the selection subscription that the
 * constructor adds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Script.Bucket;
using PriviNex.PartUtils;
using Studio;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Connectivity;
using Studio.DataModel.Info;
using UnityEngine;
using UndoRedo;
using Zenject;
using Debug = UnityEngine.Debug;
using Path = System.IO.Path;
using Script.PriviNex.Analytics;

public class ReplaceManager : ILateDisposable
{
    /// <summary>
    /// Set by the constructor, so it refers to the most recently constructed manager.
    /// </summary>
    public static ReplaceManager Instance { get; private set; }
    
    private readonly BelleMexWrapper _belleMexWrapper;
    private readonly BrickPalette_Factory _brickPaletteFactory;
    private readonly Bucket_Factory _bucketFactory;
    private readonly IStudioAnalyticsService _studioAnalyticsService;
    private readonly IActionTrackingService _actionTrackingService;
    private readonly IBrickConnectivityService _brickConnectivityService;

    /// <summary>
    /// Starts true so the first call to PrepareSuggestedForSelectedParts builds the palette. Every
    /// selection change sets it, and each rebuild and each DoReplace clears it.
    /// </summary>
    private bool _isDirty = true;
    
    private StudioPathInfoManager _studioPathInfoManager;

    /// <summary>
    /// Prepares the palette only while it does not exist yet. Once created it is returned as is,
    /// even when dirty, so callers must call PrepareSuggestedForSelectedParts to refresh it.
    /// </summary>
    public BrickPalette Suggested
    {
        get
        {
            if (_suggestedPalette == null)
            {
                PrepareSuggestedForSelectedParts();
            }

            return _suggestedPalette;
        }
    }
    
    private void OnSelectionChanged()
    {
        _isDirty = true;
    }

    private BrickPalette _suggestedPalette;
    /// <summary>
    /// The outer key is a lower-cased .dat file name (extension included) or a lower-cased part
    /// name from column 0. The inner dictionary maps the other name to the offset transform between
    /// the two.
    /// </summary>
    private Dictionary<string, Dictionary<string, Matrix4x4>> suggestedPartsMap;

    public ReplaceManager(Bucket_Factory bucketFactory, BelleMexWrapper belleMexWrapper, IStudioAnalyticsService studioAnalyticsService,
        BrickPalette_Factory brickPaletteFactory,
        StudioPathInfoManager studioPathInfoManager, IActionTrackingService actionTrackingService,
        IBrickConnectivityService brickConnectivityService)
    {
        _bucketFactory = bucketFactory;
        _belleMexWrapper = belleMexWrapper;
        _brickPaletteFactory = brickPaletteFactory;
        _studioAnalyticsService = studioAnalyticsService;
        _studioPathInfoManager = studioPathInfoManager;
        _actionTrackingService = actionTrackingService;
        _brickConnectivityService = brickConnectivityService;
        
        // Needs SelectionManager.Instance to exist before construction; the matching removal is in
        // LateDispose.
        EventDelegate.Add(SelectionManager.Instance.onChanged, OnSelectionChanged);
        Instance = this;
    }

    /// <summary>
    /// Clears the table and then rebuilds it. A missing data directory leaves it empty. The path is
    /// the directory string with "data" appended directly, and only names ending in ".dat"
    /// (case-sensitive) are read.
    /// </summary>
    private void LoadSuggestedPartInfo(Dictionary<string, Dictionary<string, Matrix4x4>> table)
    {
        table.Clear();
        var path = _studioPathInfoManager.StudioReplaceInfoDirectory + "data";
        if (!Directory.Exists(path))
        {
            return;
        }

        foreach (var file in Directory.GetFiles(path))
        {
            if (!file.EndsWith(".dat"))
            {
                continue;
            }

            // For example, a file named "3001.DAT" would be skipped by the suffix check, while
            // "3001.dat" becomes the key "3001.dat".
            var nowFileName = Path.GetFileName(file).ToLower();
            if (!table.TryGetValue(nowFileName, out var now))
            {
                now = new Dictionary<string, Matrix4x4>();
                table[nowFileName] = now;
            }
            var lines = File.ReadAllLines(file);
            for (int i = 1; i < lines.Length; i++)
            {
                // Row 0 is a header and is skipped. Each remaining row needs at least seven
                // tab-separated columns, or the indexing throws; float.Parse uses the invariant
                // culture.
                var fieldData = lines[i].Split('\t');
                // col 0 = file name
                var fileName = fieldData[0].Trim().ToLower();
                // col 1 = offset_rotation_x(°)
                // col 2 = offset_rotation_y(°)
                // col 3 = offset_rotation_z(°)
                // col 4 = offset_position_x(mm)
                // col 5 = offset_position_y(mm)
                // col 6 = offset_position_z(mm)
                var matrix = Matrix4x4.TRS(new Vector3(float.Parse(fieldData[4], CultureInfo.InvariantCulture), float.Parse(fieldData[5], CultureInfo.InvariantCulture), float.Parse(fieldData[6], CultureInfo.InvariantCulture)),
                    Quaternion.Euler(float.Parse(fieldData[1], CultureInfo.InvariantCulture), float.Parse(fieldData[2], CultureInfo.InvariantCulture), float.Parse(fieldData[3], CultureInfo.InvariantCulture)),
                    Vector3.one);
                // A later row naming the same part overwrites the direct entry.
                now[fileName] = matrix;
                if (!table.TryGetValue(fileName, out var other))
                {
                    other = new Dictionary<string, Matrix4x4>();
                    table[fileName] = other;
                }

                // The inverse is added only when no entry exists yet, so a direct entry from the
                // other part's own file always wins, whichever file loads first.
                if (!other.ContainsKey(nowFileName))
                {
                    other[nowFileName] = matrix.inverse;
                }
            }
        }
    }
    
    /// <summary>
    /// Returns false only when the palette is already up to date, and true after any rebuild,
    /// including one that leaves it empty. The palette and its bucket are created once and reused.
    /// </summary>
    public bool PrepareSuggestedForSelectedParts()
    {
        if (_suggestedPalette == null)
        {
            _suggestedPalette =
                _brickPaletteFactory.Create(_bucketFactory.Create(),
                    new BrickPaletteInitializationData()
                    {
                        ForceToSetLoaded = true,
                        ForceToIgnoreDecorationFilter = true
                    });
        }

        if (!_isDirty)
        {
            return false;
        }
        _isDirty = false;

        // Cleared before the early returns, so an empty selection, a user-level sub-model or a
        // part without info yields an empty palette.
        _suggestedPalette.Clear(true);
        
        if (SelectionManager.Instance.SelectingCount == 0)
        {
            return true;
        }

        // Loaded once normally, but reloaded on every rebuild in the macOS editor, so there .dat
        // edits show up without a restart.
        if (suggestedPartsMap == null || Application.platform == RuntimePlatform.OSXEditor)
        {
            suggestedPartsMap = new Dictionary<string, Dictionary<string, Matrix4x4>>();
            LoadSuggestedPartInfo(suggestedPartsMap);
        }

        // Stays true only when every selected part has the first part's PartName. The loop does
        // not stop on a mismatch, so every part is still checked for the sub-model and
        // missing-info conditions, each of which aborts with an empty palette.
        var partTypesOfSelectedParts = true;
        var selectingPartList = SelectionManager.Instance.SelectingList;
        foreach (var part in selectingPartList)
        {
            if (part.Model.IsUserLevelSubModel || part.Model.PartInfo == null)
            {
                return true;
            }

            if (selectingPartList.First().PartName != part.PartName)
            {
                partTypesOfSelectedParts = false;
                continue;
            }
        }

        if (partTypesOfSelectedParts)
        {
            var part = selectingPartList.First();
            PrepareSuggestedForASingleBrick(part);
        }
        else
        {
            PrepareSuggestedForMultipleBrickTypes(selectingPartList);
        }
        
        // Refreshes the palette's cache after all items are added.
        _suggestedPalette.UpdateCache();
        return true;
    }

    /// <summary>
    /// Null infos are ignored. Items are added with quantity 0 and the given color.
    /// </summary>
    private void AddItemToSuggested(PartInfo info, int colorCode)
    {
        if (info == null)
        {
            return;
        }
        
        BucketItem item = new BucketItem();
        item.qty = 0;
        item.ColorCode = colorCode;
        item.ModelName = info.BLItemNo;
        item.ModelFileName = info.LDrawItemNo;
        item.Description = info.Description;
        _suggestedPalette.AddItem(item, false, true);
    }

    /// <summary>
    /// Collects candidates from four sources in order. Results are not deduplicated, so one
    /// PartInfo can appear more than once. The .dat table source does not exclude the part itself;
    /// the other sources do.
    /// </summary>
    private List<PartInfo> GetSuggestedForASingleBrick(PartInfo partInfo)
    {
        var res = new List<PartInfo>();
        // Part to Part
        // Studio Part Mapping -> LDraw Part
        {
            // First source: the Studio mapping of the part's base item, kept only if its LDraw
            // number differs.
            var suggestPartInfo = PartInfoService.Instance.GetMappingInfoFromStudioItemNo(partInfo.BaseStudioItemNo);
            if (suggestPartInfo != null)
            {
                if (suggestPartInfo.LDrawItemNo != partInfo.LDrawItemNo)
                {
                    res.Add(suggestPartInfo);
                }
            }
        }

        // LDraw Part Mapping -> Suggested LDraw Part
        if (suggestedPartsMap.TryGetValue(partInfo.LDrawItemNo.ToLower(), out var partMatrixTable))
        {
            foreach (var matrixData in partMatrixTable)
            {
                var suggestPartInfo = PartInfoService.Instance.GetFirstMappingInfoFromLDraw(matrixData.Key);
                if (suggestPartInfo == null)
                {
                    Debug.LogWarning("Cannot find part info for " + matrixData.Key);
                    continue;
                }
                res.Add(suggestPartInfo);
            }
        }

        // Studio Part Mapping -> Suggested LDraw Part
        if (PartInfoService.Instance.baseIdToPartInfoList.TryGetValue(partInfo.BaseStudioItemNo, out var list))
        {
            foreach (var now in list)
            {
                var suggestPartInfo = PartInfoService.Instance.GetFirstMappingInfoFromBLItemNo(now.BLItemNo);
                if (suggestPartInfo == null || suggestPartInfo.LDrawItemNo == partInfo.LDrawItemNo)
                {
                    continue;
                }
                res.Add(suggestPartInfo);
            }
        }
        

        // Description -> Suggested LDraw Part
        if (res.Count == 0)
        {
            var lastSearchKeyword = PaletteDataBase.Instance.MainPalette.LastSearchKeyword;
            PaletteDataBase.Instance.MainPalette.updateCachedSearchResult(BrickPalette.GetAlternativeSearchKeyword(partInfo.Description), false);
            foreach (var category in PaletteDataBase.Instance.MainPalette.CategoriesForXPMode)
            {
                foreach (var item in category.CachedBucketItemList)
                {
                    var suggestPartInfo = PartInfoService.Instance.GetFirstMappingInfoFromLDraw(item.ModelFileName);
                    if (suggestPartInfo == null || suggestPartInfo.LDrawItemNo == partInfo.LDrawItemNo)
                    {
                        continue;
                    }
                    res.Add(suggestPartInfo);
                }
            }
            PaletteDataBase.Instance.MainPalette.updateCachedSearchResult(lastSearchKeyword, false);
        }
        
        return res;
    }

    /// <summary>
    /// Any failure while adding items is rethrown with the part name and palette as context,
    /// keeping the original exception as the inner one.
    /// </summary>
    private void PrepareSuggestedForASingleBrick(LDrawPart part)
    {
        var suggest = GetSuggestedForASingleBrick(part.Model.PartInfo);

        try
        {
            foreach (var item in suggest)
            {
                AddItemToSuggested(item, part.ColorCode);
            }
        }
        catch (Exception e)
        {
            throw new Exception($"Part ={part.PartName}, _suggestedPalette={_suggestedPalette}", e);
        }
    }

    /// <summary>
    /// Handles a selection of several part types. The HashSet holds each distinct PartInfo once. A
    /// Studio mapping shared by every type is offered first; any type without a mapping, or with a
    /// different one, cancels it.
    /// </summary>
    private void PrepareSuggestedForMultipleBrickTypes(List<LDrawPart> parts)
    {
        var partTypes = new HashSet<PartInfo>();
        foreach (var part in parts)
        {
            partTypes.Add(part.Model.PartInfo);
        }
        
        PartInfo commonGroup = null;
        foreach (var part in partTypes)
        {
            var group = PartInfoService.Instance.GetMappingInfoFromStudioItemNo(part.BaseStudioItemNo);
            if (group == null)
            {
                commonGroup = null;
                break;
            }

            if (commonGroup == null)
            {
                commonGroup = group;
            }
            else if (commonGroup != group)
            {
                commonGroup = null;
                break;
            }
        }

        // The color of the first selected part is used for every suggestion here.
        if (commonGroup != null)
        {
            AddItemToSuggested(commonGroup, parts.First().ColorCode);
        }

        // Intersects the suggestion lists of all types. For example, if type A suggests {C, D} and
        // type B suggests {D, E}, only D survives, and A and B are then added at the end.
        var commonSuggestedParts = new HashSet<PartInfo>();
        var fisrtPart = partTypes.First();
        var suggestedList = GetSuggestedForASingleBrick(fisrtPart);
        foreach (var info in suggestedList)
        {
            commonSuggestedParts.Add(info);
        }
        foreach (var part in partTypes)
        {
            if (part == fisrtPart)
            {
                continue;
            }

            // Once the intersection is empty, no later type can add to it, so the loop stops.
            if (commonSuggestedParts.Count == 0)
            {
                break;
            }

            var removeList = new List<PartInfo>();
            suggestedList = GetSuggestedForASingleBrick(part);
            foreach (var info in commonSuggestedParts)
            {
                // Membership uses PartInfo equality on the list, one linear scan per candidate.
                if (!suggestedList.Contains(info))
                {
                    removeList.Add(info);
                }
            }
            foreach (var info in removeList)
            {
                commonSuggestedParts.Remove(info);
            }
        }

        // Adds the selected types themselves, so the selection can be unified to one of them.
        foreach (var partInfo in partTypes)
        {
            commonSuggestedParts.Add(partInfo);
        }

        var firstSelectLDrwaPart = parts.First();
        foreach (var info in commonSuggestedParts)
        {
            AddItemToSuggested(info, firstSelectLDrwaPart.ColorCode);
        }
    }
    
    /// <summary>
    /// Returns the world transform for toPart so that it replaces fromPart. The optional .dat
    /// offset (identity if absent) is applied last. It tries stud, anti-stud and zero-length
    /// connectivity matching in turn, and in each pass takes the first fromPart connectivity that
    /// has a direct connection.
    /// </summary>
    Matrix4x4 GetTransformMatrixForReplace(LDrawPart fromPart , LDrawPart toPart)
    {
        var extraTransform = Matrix4x4.identity;

        if (suggestedPartsMap != null && suggestedPartsMap.TryGetValue(fromPart.PartName.ToLower(), out var table))
        {
            if (table.TryGetValue(toPart.PartName.ToLower(), out var matrix))
            {
                extraTransform = matrix;
            }
        }
        
        _brickConnectivityService.UpdateCachedConnectivityIfNeeded(fromPart);
        _brickConnectivityService.UpdateCachedConnectivityIfNeeded(toPart);
        MatrixItem fromConn = null;
        MatrixItem toConn = null;
        foreach (var now in fromPart.CachedStudMatrixItemList)
        {
            var connectedList = GlobalConnectivityManager.Instance.getDirectlyConnectedConnectivities(now);
            if (connectedList == null || connectedList.Count == 0)
            {
                continue;
            }

            fromConn = now;
            // Only the first directly connected item is used as the target toPart must also be
            // able to connect to.
            toConn = connectedList.First() as MatrixItem;
            break;
        }

        var minDist = float.MaxValue;
        MatrixItem minDistItem = null;
        // Among toPart's studs that can connect to the same item, picks the one whose position
        // after the offset lies closest to fromConn's position in part-local space.
        if (fromConn != null)
        {
            foreach (var now in toPart.CachedStudMatrixItemList)
            {
                if (now.IsConnectable(toConn))
                {
                    var matrix = extraTransform * now.ParentConnectivity.TransformMatrix;
                    var toPos = matrix.MultiplyPoint3x4(now.LocalPosition);
                    matrix = fromConn.ParentConnectivity.TransformMatrix;
                    var diff = toPos - matrix.MultiplyPoint3x4(fromConn.LocalPosition);
                    var mag = diff.magnitude;
                    if (mag < minDist)
                    {
                        minDistItem = now;
                        minDist = mag;
                    }
                }
            }
        }

        // Translates so that the chosen stud lands on fromConn. For example, fromConn at (0,24,0)
        // and the chosen stud at (10,24,0) give a shift of (-10,0,0) in fromPart's frame.
        if (minDistItem != null)
        {
            var toFromTransform = fromConn.ParentConnectivity.TransformMatrix;
            var fromPos = toFromTransform.MultiplyPoint3x4(fromConn.LocalPosition);
            var matrix = extraTransform * minDistItem.ParentConnectivity.TransformMatrix;
            var toPos = fromPos - matrix.MultiplyPoint3x4(minDistItem.LocalPosition);
            return fromPart.TransformMatrix * Matrix4x4.TRS(toPos, Quaternion.identity, Vector3.one) *
                   extraTransform;
        }

        // The anti-stud pass is reached only when the stud pass found no match, and repeats the
        // same search over anti-studs.
        foreach (var now in fromPart.CachedAntiStudMatrixItemList)
        {
            var connectedList = GlobalConnectivityManager.Instance.getDirectlyConnectedConnectivities(now);
            if (connectedList == null || connectedList.Count == 0)
            {
                continue;
            }

            fromConn = now;
            toConn = connectedList.First() as MatrixItem;
            break;
        }
        
        minDist = float.MaxValue;
        minDistItem = null;
        if (fromConn != null)
        {
            foreach (var now in toPart.CachedAntiStudMatrixItemList)
            {
                if (now.IsConnectable(toConn))
                {
                    var matrix = extraTransform * now.ParentConnectivity.TransformMatrix;
                    var toPos = matrix.MultiplyPoint3x4(now.LocalPosition);
                    matrix = fromConn.ParentConnectivity.TransformMatrix;
                    var diff = toPos - matrix.MultiplyPoint3x4(fromConn.LocalPosition);
                    var mag = diff.magnitude;
                    if (mag < minDist)
                    {
                        minDistItem = now;
                        minDist = mag;
                    }
                }
            }
        }

        if (minDistItem != null)
        {
            var toFromTransform = fromConn.ParentConnectivity.TransformMatrix;
            var fromPos = toFromTransform.MultiplyPoint3x4(fromConn.LocalPosition);
            var matrix = extraTransform * minDistItem.ParentConnectivity.TransformMatrix;
            var toPos = fromPos - matrix.MultiplyPoint3x4(minDistItem.LocalPosition);
            return fromPart.TransformMatrix * Matrix4x4.TRS(toPos, Quaternion.identity, Vector3.one) *
                   extraTransform;
        }

        _brickConnectivityService.UpdateCachedConnectivityIfNeeded(fromPart);
        _brickConnectivityService.UpdateCachedConnectivityIfNeeded(toPart);
        
        IConnectivity fromConfConnectivity = null;
        IConnectivity toConfConnectivity = null;
        foreach (var now in fromPart.CachedConnectivityList)
        {
            var connectedList = GlobalConnectivityManager.Instance.getDirectlyConnectedConnectivities(now);
            if (connectedList == null || connectedList.Count == 0)
            {
                continue;
            }

            fromConfConnectivity = now;
            toConfConnectivity = connectedList.First();
            break;
        }
        
        minDist = float.MaxValue;
        IConnectivity minDistTFConfItem = null;
        if (fromConfConnectivity != null)
        {
            foreach (var now in toPart.CachedConnectivityList)
            {
           
                // Only zero-length connectivities are considered, and their distance uses
                // LocalPosition directly, without the parent connectivity transform.
                if (now.Length == 0 && now.IsConnectable(toConfConnectivity))
                {
                    var diff = extraTransform.MultiplyPoint3x4(now.LocalPosition) - fromConfConnectivity.LocalPosition;
                    var mag = diff.magnitude;
                    if (mag < minDist)
                    {
                        minDistTFConfItem = now;
                        minDist = mag;
                    }
                }
            }
        }
        if (minDistTFConfItem != null)
        {
            // Shifts the offset candidate onto fromConfConnectivity's local position, then applies
            // the part transform.
            return fromPart.TransformMatrix *
                   Matrix4x4.TRS(
                       fromConfConnectivity.LocalPosition - extraTransform.MultiplyPoint3x4(minDistTFConfItem.LocalPosition), Quaternion.identity,
                       Vector3.one) * extraTransform;
        }

        // Fallback with no connection match: raises or lowers the new part so the tops of the two
        // bounding boxes align. For example, a top at 24 for fromPart and 32 for the offset toPart
        // gives a shift of -8 in y.
        return fromPart.TransformMatrix * extraTransform * Matrix4x4.TRS(new Vector3(0,
            fromPart.Model.Bounds.max.y - toPart.Model.getBounds(extraTransform).max.y, 0), Quaternion.identity, Vector3.one);
    }
    
    /// <summary>
    /// Replaces every selected part with a new part named partname, keeping its color and its index
    /// in the step.
    /// </summary>
    public void DoReplace(string partname)
    {
        // Copied because inserting, removing and selecting parts below act on the selection while
        // the loop runs.
        var selectedParts = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        var undo = new OneToOnePartSwapUndo();
        foreach (var fromPart in selectedParts)
        {
            // Makes fromPart.Index valid before it is used as the insert position.
            if (!fromPart.ParentStep.IsValidPrimitiveIndex)
            {
                fromPart.ParentStep.UpdateStepIndex();
            }

            var newLDrawPart = new LDrawPart(partname);
            newLDrawPart.TransformMatrix = GetTransformMatrixForReplace(fromPart, newLDrawPart);
            newLDrawPart.ColorCode = fromPart.ColorCode;
            undo.AddSwapedPart(fromPart, newLDrawPart);
            
            // belleMexWrapper only supports insert and remove, to replace, call insert then remove
            _belleMexWrapper.insertBrick(fromPart.ParentStep, newLDrawPart, fromPart.Index, false, true);
            _belleMexWrapper.removeBrick(fromPart, false);
            // Selects the new part in place of the replaced one.
            SelectionManager.Instance.addToSelection(newLDrawPart, false);
            // Clears the dirty flag that the selection change set, so the next
            // PrepareSuggestedForSelectedParts returns false and keeps the current suggestions.
            _isDirty = false;
        }
        
        // One undo action covers every swap; it is recorded even when nothing was selected.
        _actionTrackingService.AddAction(undo);
    }

    /// <summary>
    /// Removes the selection subscription added in the constructor.
    /// </summary>
    public void LateDispose()
    {
        EventDelegate.Remove(SelectionManager.Instance.onChanged, OnSelectionChanged);
    }
}
