/*
 * Converts connectivity data into the Studio.Connectivity enums and the native structs used by
 * physics jobs, and builds screen projection data from a Unity camera. IConnectivity objects and
 * matrix items both become NativeConnectivityInfo through the same type mapper. That mapper
 * collapses the short enum names and their Connectivity_-prefixed twins onto one Studio value. The
 * projection helper folds the parent transform of an edited submodel or assembly into the matrix.
 */
using System;
using Studio.Application.Services;
using Studio.Connectivity;
using Studio.DataModel.Info;
using Studio.DataModel.Physics;
using Studio.DataModel.Preferences.DataTypes;
using Unity.Mathematics;
using StudioConnectivityType = Studio.Connectivity.ConnectivityType;
using StudioGridType = Studio.Connectivity.GridType;

namespace Studio.Application.Mapping
{
    public static class ConnectivityExtension
    {
        public static StudioConnectivityType MapToDataModel(this ConnectivityType type)
        {
            // Each short name and its prefixed twin give the same result. For example, AxleHole
            // and Connectivity_Hole_Cir both map to Connectivity_Hole_Cir, and Bar maps to
            // Connectivity_Bar_Anyway. Any other value throws ArgumentOutOfRangeException.
            return type switch
            {
                ConnectivityType.Axle => StudioConnectivityType.Connectivity_Axle,
                ConnectivityType.AxleHole => StudioConnectivityType.Connectivity_Hole_Cir,
                ConnectivityType.Bar => StudioConnectivityType.Connectivity_Bar_Anyway,
                ConnectivityType.ClutchPin => StudioConnectivityType.Connectivity_ClutchPin,
                ConnectivityType.Technic_Beam => StudioConnectivityType.Connectivity_Technic_Beam,
                ConnectivityType.BarHoleCircle => StudioConnectivityType.Connectivity_BarHole_Cir,
                ConnectivityType.BarHoleRect => StudioConnectivityType.Connectivity_BarHole_Rect,
                ConnectivityType.Snot => StudioConnectivityType.Connectivity_Snot,

                ConnectivityType.Connectivity_Axle => StudioConnectivityType.Connectivity_Axle,
                ConnectivityType.Connectivity_Hole_Cir => StudioConnectivityType.Connectivity_Hole_Cir,
                ConnectivityType.Connectivity_Bar_Anyway => StudioConnectivityType.Connectivity_Bar_Anyway,
                ConnectivityType.Connectivity_ClutchPin => StudioConnectivityType.Connectivity_ClutchPin,
                ConnectivityType.Connectivity_Technic_Beam => StudioConnectivityType.Connectivity_Technic_Beam,
                ConnectivityType.Connectivity_BarHole_Cir => StudioConnectivityType.Connectivity_BarHole_Cir,
                ConnectivityType.Connectivity_BarHole_Rect => StudioConnectivityType.Connectivity_BarHole_Rect,
                ConnectivityType.Connectivity_Snot => StudioConnectivityType.Connectivity_Snot,

                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
            };
        }

        public static NativeConnectivityInfo MapToNative(this IConnectivity connectivity, int index)
        {
            // The position gets w = 1 so that 4x4 matrices treat it as a point. The direction and
            // its length share one float4, with the length stored in w.
            return new NativeConnectivityInfo(index)
            {
                WorldPos = new float4(connectivity.Position, 1.0f),
                DirVectorAndLength = new float4(connectivity.DirectionVector, connectivity.Length),
                ConnectivityType = MapToDataModel(connectivity.ConnectivityType),
            };
        }

        public static NativeConnectivityInfo MapMatrixItemToNative(this MatrixItem matrixItem, int index)
        {
            // Uses the same packing as MapToNative and also stores the matrix item's Altitude as
            // SubType.
            return new NativeConnectivityInfo(index)
            {
                WorldPos = new float4(matrixItem.Position, 1.0f),
                DirVectorAndLength = new float4(matrixItem.DirectionVector, matrixItem.Length),
                ConnectivityType = MapToDataModel(matrixItem.ConnectivityType),
                SubType = matrixItem.Altitude,
            };
        }

        public static ProjectionInfo MapToProjectionInfo(
            this UnityEngine.Camera camera,
            ISubmodelEditingService subModelEditingService = null)
        {
            // Unity matrices apply right to left, so a world point is first taken into camera
            // space and then projected.
            var projectionMatrix = camera.projectionMatrix * camera.worldToCameraMatrix;
            if (subModelEditingService != null && subModelEditingService.IsEditingSubmodelOrAssembly)
            {
                // Multiplying the parent matrix on the right makes it apply first, carrying
                // submodel-local positions into world space before the view and projection steps.
                projectionMatrix *= subModelEditingService.ParentCombinedTransformMatrix;
            }

            // pixelRect is the camera's viewport in screen pixels. Its lower corner and size are
            // returned alongside the matrix.
            var viewport = camera.pixelRect;

            return new ProjectionInfo
            {
                WorldToProjectionMatrix = projectionMatrix,
                ViewportMin = viewport.min,
                ViewportSize = viewport.size
            };
        }

        public static StudioGridType MapToDataModel(this GridType gridType)
        {
            // Names map one to one. Any value not listed throws ArgumentOutOfRangeException.
            return gridType switch
            {
                GridType.None => StudioGridType.None,
                GridType.InverseInstability => StudioGridType.InverseInstability,
                GridType.Axle => StudioGridType.Axle,
                GridType.Bar => StudioGridType.Bar,
                GridType.Technic_Beam => StudioGridType.Technic_Beam,
                GridType.TJunctionBetween => StudioGridType.TJunctionBetween,
                GridType.HalfPitchTJunctionBetween => StudioGridType.HalfPitchTJunctionBetween,
                GridType.Snot => StudioGridType.Snot,
                GridType.Obsidian => StudioGridType.Obsidian,
                _ => throw new ArgumentOutOfRangeException(nameof(gridType), gridType, null),
            };
        }
    }
}
