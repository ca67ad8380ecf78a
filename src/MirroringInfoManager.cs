/*
 * Mirrors LDraw parts across a plane perpendicular to the X axis, using a table that maps a part
 * to its mirror-image counterpart with a position offset and an extra rotation. The constructor
 * loads the table from the application data folder and then from each new-parts update folder, and
 * later files overwrite earlier entries. GetMirroredPart rebuilds user submodels and modified
 * assemblies recursively, reflects a flexed flexible brick's contents about its own center, or
 * swaps or copies an ordinary part. In each case the result is placed at the reflected position
 * and expressed relative to the mirrored parent's transform.
 */
using Script;
using Zenject;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using System.Globalization;

/// <summary>
/// One row of the mirror table: the counterpart for a part, the offset and extra rotation applied
/// when swapping, and a flag read from an optional ninth column.
/// </summary>
public class MirroringInfo {
    public string fromPartName;
    public string toPartName;
    public Vector3 posDelta;
    public Quaternion quaternion;
    public bool isNonSymetric;
}

public class MirroringInfoManager {
    private static MirroringInfoManager _instance;
    /// <summary>
    /// Keyed by lower-cased part name. The default comparer is case-sensitive, so lookups must use
    /// lower-case names to match.
    /// </summary>
    public Dictionary<string, MirroringInfo> partNameToMirroringInfo;
    /// <summary>
    /// Looked up before building a mirrored model for a submodel. On a hit the stored model is
    /// reused and no steps are built.
    /// </summary>
    private Dictionary<LDrawModel, LDrawModel> ldrawModelToMirroredModelDic = new Dictionary<LDrawModel, LDrawModel>();

    private readonly Studio.Application.Services.FileSystemService _fileSystemService;
    private readonly Studio.Application.Configuration.Path.INewPartsUpdatePathList _newPartsUpdatePathList;
    private readonly Services.LDraw.ILDrawCopier _ldrawCopier;
    private readonly Studio.Application.Configuration.IFeatureFlags _featureFlags;
    private readonly Studio.Application.Services.IBrickConnectivityService _brickConnectivityService;
    public const string MirroredPartDefinitionFileName = "StudioMirroredPartDefinition.txt";
    public const string OfficialMirroredPartDefinitionFileName = "OfficialBrickMirrorDefinitions.txt";

    public MirroringInfoManager(Studio.Application.Configuration.Path.INewPartsUpdatePathList newPartsUpdatePathList, Services.LDraw.ILDrawCopier ldrawCopier, Studio.Application.Configuration.IFeatureFlags featureFlags, Studio.Application.Services.IBrickConnectivityService brickConnectivityService)
    {
        partNameToMirroringInfo = new Dictionary<string, MirroringInfo>();
        _fileSystemService = Studio.Application.Services.FileSystemService.Instance;
        _newPartsUpdatePathList = newPartsUpdatePathList;
        _ldrawCopier = ldrawCopier;
        _featureFlags = featureFlags;
        _brickConnectivityService = brickConnectivityService;

        var useOfficialMirroredPartDefinitionFile = _featureFlags.GetFlag(Studio.Application.Configuration.OptionalFeature.OfficialMirroringDefinitions);

        loadMirroredPartInfoFromLocal(System.IO.Path.Combine(Studio.Application.Configuration.Path.StudioPathInfoManager.Instance.ApplicationDataDirectory, MirroredPartDefinitionFileName));

        // Update folders are read after the base file, in the order GetSortedNewPartsSubFolders
        // gives. Assignments replace same-named entries, so a later file wins.
        if (this._newPartsUpdatePathList.HasUpdatesDirectory)
        {
            foreach (var dir in _newPartsUpdatePathList.GetSortedNewPartsSubFolders())
            {
                var newUpdatePath = System.IO.Path.Combine(dir, MirroredPartDefinitionFileName);
                if (this._fileSystemService.FileExists(newUpdatePath))
                {
                    loadMirroredPartInfoFromLocal(newUpdatePath);
                }
            }
        }
    }

    /// <summary>
    /// Created on first access, with dependencies resolved from the project container. The
    /// constructor reads the definition files at that moment.
    /// </summary>
    public static MirroringInfoManager Instacne => _instance ?? (_instance =
        new MirroringInfoManager(
            Studio.Application.Configuration.Path.NewPartsUpdatePathList.Instance,
            new Services.LDraw.LDrawCopier(),
            ProjectContext.Instance.Container.Resolve<Studio.Application.Configuration.IFeatureFlags>(),
            ProjectContext.Instance.Container.Resolve<Studio.Application.Services.IBrickConnectivityService>()));

    /// <summary>
    /// Returns null when the name has no entry; see the key casing rule on partNameToMirroringInfo.
    /// </summary>
    public MirroringInfo GetMirroringInfo(string ldrawFileName)
    {
        if(partNameToMirroringInfo.TryGetValue(ldrawFileName, out var mirroringInfo))
        {
            return mirroringInfo;
        }
        return null;
    }

    /// <summary>
    /// A null path falls back to the application data file. A missing file, or one with at most one
    /// row, only logs and returns.
    /// </summary>
    public void loadMirroredPartInfoFromLocal(string mappingFilePath = null)
    {
        if (mappingFilePath == null) mappingFilePath = System.IO.Path.Combine(Studio.Application.Configuration.Path.StudioPathInfoManager.Instance.ApplicationDataDirectory, MirroredPartDefinitionFileName);
        if (!this._fileSystemService.FileExists(mappingFilePath))
        {
            Debug.Log("No Mapping File Exist");
            return;
        }
        Debug.Log("Load Mirrored Part Info");
        var mappings = this._fileSystemService.ReadAllLines(mappingFilePath);
        if (mappings.Length <= 1)
        {
            Debug.Log("There are no Mirrored parts in the Mapping File");
            return;
        }
        // The first row is skipped as a header.
        for (int i = 1; i < mappings.Length; ++i)
        {
            var info = mappings[i].Split('\t');
            // Needs columns for from, to, three position values and three Euler angles. Shorter
            // rows are ignored without a log entry. Parsing uses the invariant culture, and a row
            // that fails is logged and skipped.
            if (info.Length >= 8)
            {
                try
                {
                    MirroringInfo MirroringInfo = new MirroringInfo();
                    // Names are trimmed and lower-cased before use as keys.
                    MirroringInfo.fromPartName = info[0].Trim().ToLower();
                    MirroringInfo.toPartName = info[1].Trim().ToLower();
                    MirroringInfo.posDelta = new Vector3(float.Parse(info[2], CultureInfo.InvariantCulture), float.Parse(info[3], CultureInfo.InvariantCulture), float.Parse(info[4], CultureInfo.InvariantCulture));
                    MirroringInfo.quaternion = Quaternion.Euler(float.Parse(info[5], CultureInfo.InvariantCulture), float.Parse(info[6], CultureInfo.InvariantCulture), float.Parse(info[7], CultureInfo.InvariantCulture));
                    MirroringInfo.isNonSymetric = info.Length > 8 && info[8].Equals("None Symetric");
                    this.partNameToMirroringInfo[MirroringInfo.fromPartName] = MirroringInfo;
                    // A part that mirrors to itself gets no reverse entry. Otherwise the
                    // counterpart gets an entry pointing back, with the offset and each Euler
                    // angle negated, and it replaces any earlier entry for that name.
                    if (MirroringInfo.fromPartName.ToLower().Equals(MirroringInfo.toPartName.ToLower()))
                        continue;
                    MirroringInfo newMirroringInfo = new MirroringInfo();
                    newMirroringInfo.fromPartName = MirroringInfo.toPartName;
                    newMirroringInfo.toPartName = MirroringInfo.fromPartName;
                    newMirroringInfo.posDelta = -1.0f * MirroringInfo.posDelta;
                    // Assigning through the field changes the stored quaternion in place because
                    // MirroringInfo is a class.
                    newMirroringInfo.quaternion.eulerAngles = -1.0f * MirroringInfo.quaternion.eulerAngles;
                    this.partNameToMirroringInfo[newMirroringInfo.fromPartName] = newMirroringInfo;
                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }

    public LDrawPart GetMirroredPart(LDrawPart part, float planeXValue, Matrix4x4 parentTransformMatrix, Matrix4x4 mirroredParentTransformMatrix)
    {
        LDrawPart mirroredPart = null;
        // Both points are taken into the parent's space, where the plane is defined.
        Vector3 originalPosition = parentTransformMatrix.MultiplyPoint3x4(part.Position);
        Vector3 originalCenter = parentTransformMatrix.MultiplyPoint3x4(part.getCenter());
        Quaternion quat = Studio.Common.Matrix4x4Utility.GetQuaternionFromTransformMatrix(parentTransformMatrix * part.TransformMatrix);
        // Negating the y and z components of a rotation mirrors it across a plane perpendicular to
        // X, matching the reflection applied to positions.
        Quaternion mirroredQuat = new Quaternion(quat.x, quat.y * -1f, quat.z * -1f, quat.w);
        if (part.Model.IsUserLevelSubModel || part.Model.IsModifiedAssemblyBrick)
        {
            mirroredPart = new LDrawPart();
            mirroredPart.ColorCode = part.ColorCode;
            mirroredPart.TransformMatrix = Matrix4x4.TRS(originalPosition, mirroredQuat, Vector3.one);
            var modelCenter = mirroredPart.getCenter();
            // Falls back to the source part's center while the new part has no model.
            if (mirroredPart.Model == null)
                modelCenter = part.getCenter();
            // Reflected x is planeXValue + (planeXValue − center x), so a plane at 10 and a center
            // at 4 give 16. Adding originalPosition − modelCenter turns the reflected center back
            // into a part position.
            mirroredPart.Position = new Vector3(planeXValue + (planeXValue - originalCenter.x), originalCenter.y, originalCenter.z) + originalPosition - modelCenter;
            LDrawModel mirroredModel;
            if (!ldrawModelToMirroredModelDic.TryGetValue(part.Model, out mirroredModel))
            {
                mirroredModel = new LDrawModel();
                mirroredModel.IsSubModel = true;
                mirroredModel.isNullModel = false;
                mirroredModel.IsParsed = true;
                mirroredModel.IsBLItem = part.Model.IsBLItem;
                mirroredModel.OriginalFilename = part.Model.OriginalFilename;
                mirroredModel.PartInfo = part.Model.PartInfo;
                // Modified assemblies keep their names and description, and only the file name
                // gets the suffix. Other submodels get the suffix on every name and on the
                // description.
                if (part.Model.IsModifiedAssemblyBrick)
                {
                    mirroredModel.Description = part.Model.Description;
                    mirroredModel.ModelNameWOExt = part.Model.ModelNameWOExt;
                    mirroredModel.ModelName = part.Model.ModelName;
                    mirroredModel.ldrawModelName = mirroredModel.FileName = part.Model.FileName + "_Mirrored";
                }
                else {
                    mirroredModel.Description = part.Model.Description + "_Mirrored";
                    mirroredModel.ModelNameWOExt = mirroredModel.ldrawModelName = mirroredModel.FileName = mirroredModel.ModelName = part.Model.FileName + "_Mirrored";
                }
                LDrawStep mirroredStep;

                // Children are mirrored with this part's accumulated matrix as their parent and
                // the new part's transform as their mirrored parent, so the final conversion in
                // each recursive call makes them local to the mirrored submodel. Only LDrawPart
                // entries are carried into the new steps.
                var localParentMatrix = parentTransformMatrix * part.TransformMatrix;
                var localMirroredParentMatrix = mirroredPart.TransformMatrix;
                foreach (var step in part.Model.Steps)
                {
                    mirroredStep = new LDrawStep();
                    mirroredModel.addStep(mirroredStep);
                    foreach (var lum in step.SubPrimitives)
                    {
                        if (lum is LDrawPart)
                        {
                            mirroredStep.addSubPrimitive(GetMirroredPart(lum as LDrawPart, planeXValue, localParentMatrix, localMirroredParentMatrix), true);
                        }
                    }
                }
            }
            // Name and model are assigned after the children are built.
            mirroredPart.PartName = mirroredModel.FileName;
            mirroredPart.Model = mirroredModel;
        }
        else if (part.Model.IsFlexedFlexibleBrick)
        {
            LDrawModel mirroredModel = null;
            // The copy is regenerated as a new flexible part and taken out of the global
            // connectivity manager before its contents change.
            mirroredPart = this._ldrawCopier.CopyLDrawPart(part, Script.Services.LoadedFileService.Instance.LoadedFile, false);
            mirroredPart = FlexibleBrickManager.Instance.GenerateNewFlexibleLDrawPart(mirroredPart);
            GlobalConnectivityManager.Instance.removePart(null, mirroredPart);
            mirroredModel = mirroredPart.Model;
            mirroredPart.TransformMatrix = Matrix4x4.TRS(originalPosition, mirroredQuat, Vector3.one);
            var modelCenter = mirroredPart.getCenter();
            mirroredPart.Position = new Vector3(planeXValue + (planeXValue - originalCenter.x), originalCenter.y, originalCenter.z) + originalPosition - modelCenter;

            // Contents are reflected about the model's bounds center x: a point at x becomes x +
            // 2(center − x) = 2 × center − x, so a center of 5 sends 2 to 8.
            var modelBound = mirroredModel.Bounds;
            var modelCenterX = modelBound.center.x;
            foreach (var step in mirroredModel.Steps)
            {
                foreach(var lum in step.SubPrimitives){
                    if (lum is LDrawPart)
                    {
                        var subPart = lum as LDrawPart;
                        // Cached connectivity and stud lists describe the unmirrored geometry, so
                        // they are cleared rather than reused.
                        subPart.CachedConnectivityList = null;
                        subPart.CachedStudMatrixItemList = null;
                        subPart.CachedAntiStudMatrixItemList = null;
                        if (subPart.Model.IsModelForGeneratedMesh && subPart.Model.CustomMeshForFace)
                        {
                            // Instantiate copies the generated face mesh before its vertices are
                            // reflected, so the source mesh is left unchanged.
                            Mesh mirroredMesh = GameObject.Instantiate(subPart.Model.CustomMeshForFace);
                            var mirroredMeshVertices = mirroredMesh.vertices;
                            for (int i = 0; i < mirroredMeshVertices.Length; ++i)
                            {
                                mirroredMeshVertices[i] = new Vector3(mirroredMeshVertices[i].x + (modelCenterX - mirroredMeshVertices[i].x) * 2f, mirroredMeshVertices[i].y, mirroredMeshVertices[i].z);
                            }
                            mirroredMesh.vertices = mirroredMeshVertices;
                            subPart.Model.SetCustomMeshes(mirroredMesh, null, null);
                        }
                        else
                        {
                            // Other sub-parts get the mirrored rotation, plus the table's extra
                            // rotation when their name has an entry. The model's original file
                            // name is used as that name when it is set.
                            var quaternion = Studio.Common.Matrix4x4Utility.GetQuaternionFromTransformMatrix(subPart.TransformMatrix);
                            quaternion = new Quaternion(quaternion.x, -quaternion.y, -quaternion.z, quaternion.w);
                            var pName = subPart.PartName;
                            if (subPart.Model != null && !string.IsNullOrEmpty(subPart.Model.OriginalFilename)) pName = subPart.Model.OriginalFilename;
                            if (this.partNameToMirroringInfo.TryGetValue(pName, out var subInfo))
                            {
                                quaternion = quaternion * subInfo.quaternion;
                            }
                            var originalPos = subPart.Position;
                            var originalCenterOfPart = subPart.getCenter();
                            subPart.TransformMatrix = Matrix4x4.TRS(originalPos, quaternion, subPart.Scale);
                            var calculatedCenterPos = subPart.getCenter();
                            // The rotation change moves the part's center. Adding
                            // originalCenterOfPart − calculatedCenterPos cancels that shift, and
                            // the x term reflects the old center about the model center.
                            subPart.Position = new Vector3(originalPos.x + (modelCenterX - originalCenterOfPart.x) * 2f, originalPos.y, originalPos.z) + (originalCenterOfPart - calculatedCenterPos);
                        }
                    }
                }
            }
            mirroredModel.ControlPointUnitLength = part.Model.ControlPointUnitLength;
            if (mirroredPart.Model.ControlPointPositionForFlexiblePart != null)
            {
                // Flex control points are reflected about the same center x.
                for (int i = 0; i < mirroredPart.Model.ControlPointPositionForFlexiblePart.Count; ++i)
                {
                    var originPos = mirroredPart.Model.ControlPointPositionForFlexiblePart[i];
                    mirroredPart.Model.ControlPointPositionForFlexiblePart[i] = new Vector3(originPos.x + (modelCenterX - originPos.x) * 2f, originPos.y, originPos.z);
                }
            }
            mirroredPart.CachedConnectivityList = null;
            mirroredPart.CachedStudMatrixItemList = null;
            mirroredPart.CachedAntiStudMatrixItemList = null;
        }
        else
        {

            // Without a table entry the part counts as its own mirror and is copied with the
            // mirrored rotation. With an entry it is replaced by the counterpart in the same
            // color, with the extra rotation and offset added.
            Vector3 posDelta = Vector3.zero;
            MirroringInfo mirroringInfo;
            if (!partNameToMirroringInfo.TryGetValue(part.PartName, out mirroringInfo))
            {
                mirroredPart = this._ldrawCopier.CopyLDrawPart(part, Script.Services.LoadedFileService.Instance.LoadedFile, false);
            }
            else
            {
                mirroredPart = new LDrawPart(mirroringInfo.toPartName);
                mirroredPart.ColorCode = part.ColorCode;
                posDelta = mirroringInfo.posDelta;
                mirroredQuat = mirroredQuat * mirroringInfo.quaternion;
            }
            mirroredPart.TransformMatrix = Matrix4x4.TRS(originalPosition, mirroredQuat, Vector3.one);
            Vector3 modelCenter;
            // Without a loaded model, the center comes from the source part under the mirrored
            // transform, with its x offset negated.
            if (mirroredPart.Model == null)
            {
                modelCenter = originalPosition - part.getCenter(mirroredPart.TransformMatrix);
                modelCenter.x = modelCenter.x * -1f;
            }
            else
            {
                modelCenter = originalPosition - mirroredPart.getCenter();
            }
            // The table offset is rotated by the inverse of the source part's rotation before it
            // is added.
            mirroredPart.Position = new Vector3(planeXValue + (planeXValue - originalCenter.x), originalCenter.y, originalCenter.z) + modelCenter + (Quaternion.Inverse(quat) * posDelta);
        }
        // Everything above is in the source parent's space. Multiplying by the inverse of
        // mirroredParentTransformMatrix makes the result local to the mirrored parent, which the
        // recursive submodel case relies on.
        var backToLocal = mirroredParentTransformMatrix.inverse;

        mirroredPart.TransformMatrix = backToLocal * mirroredPart.TransformMatrix;

        // Runs last, once the final transform is set.
        this._brickConnectivityService.UpdateCachedConnectivityIfNeeded(mirroredPart);
        return mirroredPart;
    }
}
