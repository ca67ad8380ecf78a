/*
 * Builds and caches three lists on each LDrawPart: its connectivity, its stud matrix items and its
 * anti-stud matrix items. Each public getter first checks the caches and, if any one is null,
 * rebuilds all three in a single pass. User-level sub-models and flexed flexible bricks gather
 * connectivity recursively from their sub-parts, each copied with that sub-part's TransformMatrix.
 * Other parts copy the list that the connectivity database holds for their model's file name. The
 * stud and anti-stud lists are always derived last, from the finished connectivity list.
 */
using System.Collections.Generic;
using UnityEngine;
using Studio.Application.Services.Physics;
using Studio.Common;
using Studio.Connectivity;
using Studio.DataModel.Info;
using Zenject;

namespace Studio.Application.Services {
    /// <summary>
    /// Service providing brick connectivity lists, updating the cache on demand.
    /// </summary>
    public class BrickConnectivityService : IBrickConnectivityService {
        IConnectivityDatabaseService _connectivityDatabaseService;
        IConnectivityCopier _connectivityCopier;

        [Inject]
        public BrickConnectivityService(IConnectivityDatabaseService connectivityDatabaseService,
            IConnectivityCopier connectivityCopier) {
            _connectivityDatabaseService = connectivityDatabaseService;
            _connectivityCopier = connectivityCopier;
        }

        /// <summary>
        /// Update connectivity cache if necessary.
        /// </summary>
        public void UpdateCachedConnectivityIfNeeded(LDrawPart part) {
            // One null cache is enough to rebuild all three, because UpdateCachedConnectivityList
            // writes all of them together.
            if (part.CachedConnectivityList == null
                || part.CachedStudMatrixItemList == null
                || part.CachedAntiStudMatrixItemList == null) {
                UpdateCachedConnectivityList(part);
            }
        }

        /// <summary>
        /// Get connectivity list, updating cache if needed.
        /// </summary>
        /// <returns>Connectivity list</returns>
        public IReadOnlyList<IConnectivity> GetConnectivityList(LDrawPart part) {
            UpdateCachedConnectivityIfNeeded(part);
            return part.CachedConnectivityList;
        }

        /// <summary>
        /// Get stud matrix list, updating cache if needed.
        /// </summary>
        /// <returns>Stud matrix list</returns>
        public IReadOnlyList<MatrixItem> GetStudMatrixItemList(LDrawPart part) {
            UpdateCachedConnectivityIfNeeded(part);
            return part.CachedStudMatrixItemList;
        }

        /// <summary>
        /// Get anti-stud matrix list, updating cache if needed.
        /// </summary>
        /// <returns>Anti-stud matrix list</returns>
        public IReadOnlyList<MatrixItem> GetAntiStudMatrixItemList(LDrawPart part) {
            UpdateCachedConnectivityIfNeeded(part);
            return part.CachedAntiStudMatrixItemList;
        }

        /// <summary>
        /// Update the cached connectivity, stud matrix, and anti-stud matrix lists.
        /// </summary>
        void UpdateCachedConnectivityList(LDrawPart part) {
            List<IConnectivity> result = null;
            var model = part.Model;

            if (model.IsUserLevelSubModel || model.IsFlexedFlexibleBrick) {
                result = new List<IConnectivity>();

                if (model.IsFlexedFlexibleBrick) {
                    // Connectivity for the flexed brick is generated on its model before the
                    // sub-parts are walked.
                    GenerateConnectivityForFlexibleBrick(part);
                }

                foreach (var step in model.Steps) {
                    foreach (var subPart in step.SubParts) {
                        // Recursion fills each sub-part's own caches first, depth-first through
                        // nested sub-models. Its list is then copied against this part with the
                        // copy flag false and the sub-part's TransformMatrix, and null copies are
                        // skipped.
                        UpdateCachedConnectivityIfNeeded(subPart);
                        var subPartConnList = _connectivityCopier.CopyConnectivityList(
                            subPart.CachedConnectivityList,
                            part,
                            false,
                            subPart.TransformMatrix);
                        if (subPartConnList != null) {
                            result.AddRange(subPartConnList);
                        }
                    }
                }

                if (model.IsFlexedFlexibleBrick) {
                    var partType = model.PartInfo.FlexiblePartType;
                    if (partType == FlexiblePartType.Hose || partType == FlexiblePartType.LongHose ||
                        partType == FlexiblePartType.Radius) {
                        if (model.ControlPointPositionForFlexiblePart != null) {
                            model.ControlPointConnForFlexiblePart = result;
                        }
                    }
                }
            } else if (_connectivityDatabaseService.IsPhysicsForModelLoaded(model.FileName)) {
                // The database list is fetched only while model.ConnectivityList is null, so later
                // parts sharing this model reuse it. It is copied with the flag true and an
                // identity matrix, and a null copy becomes an empty list.
                model.ConnectivityList ??= _connectivityDatabaseService.GetPhysicsListForModel(model.FileName);

                if (model.ConnectivityList != null) {
                    result = _connectivityCopier.CopyConnectivityList(
                                 model.ConnectivityList,
                                 part,
                                 true,
                                 Matrix4x4.identity) ?? new List<IConnectivity>();
                } else {
                    result = new List<IConnectivity>();
                }
            }

            part.CachedConnectivityList = result ?? new List<IConnectivity>();

            // Update stud and anti-stud matrix lists
            UpdateCachedStudAndAntiStudMatrixItemList(part);
        }

        /// <summary>
        /// Update the cached stud and anti-stud matrix lists for a part based on its connectivity list.
        /// </summary>
        void UpdateCachedStudAndAntiStudMatrixItemList(LDrawPart part) {
            // Only WaferStubStud and WaferStubHole entries contribute. Every other connectivity
            // type is ignored here.
            List<IConnectivity> connList = part.CachedConnectivityList;
            List<MatrixItem> studMatrixItemList = new List<MatrixItem>();
            List<MatrixItem> antiStudMatrixItemList = new List<MatrixItem>();
            foreach (IConnectivity conn in connList) {
                if (conn.ConnectivityType == ConnectivityType.WaferStubStud) {
                    Stud stud = conn as Stud;
                    for (int row = 0; row < stud.MatrixItems.GetLength(0); row++) {
                        for (int col = 0; col < stud.MatrixItems.GetLength(1); col++) {
                            // Cells with Altitude -1 or 0 are skipped. Every other stud cell has
                            // its orientation info refreshed before it is collected.
                            if (stud.MatrixItems[row, col].Altitude == -1
                                || stud.MatrixItems[row, col].Altitude == 0) {
                                continue;
                            }

                            stud.MatrixItems[row, col].UpdateConnectivityOrientationInfo();
                            studMatrixItemList.Add(stud.MatrixItems[row, col]);
                        }
                    }
                }
                else if (conn.ConnectivityType == ConnectivityType.WaferStubHole) {
                    Hole hole = conn as Hole;
                    // Because the out-most matrix items of the hole should be treated as blocked, don't treat them as anti-stud matrix item.
                    for (int row = 1; row < hole.MatrixItems.GetLength(0) - 1; row++) {
                        for (int col = 1; col < hole.MatrixItems.GetLength(1) - 1; col++) {
                            if (hole.MatrixItems[row, col].Altitude == -1
                                || hole.MatrixItems[row, col].Altitude == 0) {
                                continue;
                            }

                            hole.MatrixItems[row, col].UpdateConnectivityOrientationInfo();
                            antiStudMatrixItemList.Add(hole.MatrixItems[row, col]);
                        }
                    }
                }
            }

            part.CachedStudMatrixItemList = studMatrixItemList;
            part.CachedAntiStudMatrixItemList = antiStudMatrixItemList;
        }

        /// <summary>
        /// Does nothing when the model has no PartInfo or no control points. Otherwise it picks the
        /// manipulator by FlexiblePartType, and any other type generates nothing.
        /// </summary>
        void GenerateConnectivityForFlexibleBrick(LDrawPart part) {
            LDrawModel model = part.Model;
            if (model.PartInfo == null) {
                return;
            }

            if (model.ControlPointPositionForFlexiblePart != null) {
                switch (model.PartInfo.FlexiblePartType) {
                    case FlexiblePartType.Hose:
                        Script.FlexiblePartManipulator.Hose3mmManipulator.GenerateConnectivity(model);
                        break;
                    case FlexiblePartType.LongHose:
                        Script.FlexiblePartManipulator.Hose_2630_Manipulator.GenerateConnectivity(model);
                        break;
                    case FlexiblePartType.Radius:
                        Script.FlexiblePartManipulator.Hose_x64_Manipulator.GenerateConnectivity(model);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
