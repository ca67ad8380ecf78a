/*
 * Draws a debug overlay of the connectivity system on every GUI pass. It draws the screen-space
 * grid cells that hold connectivity samples, the samples produced by connectivities and matrix
 * items being dragged, and every connectivity that has connections. Each sample becomes a
 * translucent square one grid cell in size, coloured by connectivity type, with a thin red line to
 * the screen position of the connectivity it refers to. All data comes from the
 * GlobalConnectivityManager instance that Start stores, so OnGUI relies on that field being set.
 * The manager's Updated event only raises a flag, and Update then destroys and forgets the objects
 * in connectivityGOList.
 */
using System;
using System.Collections.Generic;
using Beltarel.Core;
using Studio.Application.Mapping;
using Studio.Connectivity;
using Unity.Mathematics;
using UnityEngine;
using Studio.DataModel.Info;
using Studio.DataModel.Preferences.DataTypes;
using Studio.DataModel.Physics;

public class ConnectivityWorld : MonoBehaviour
{
    private GlobalConnectivityManager globalConnectivityManager;
    private Dictionary<ConnectivityType, GUIStyle> connTypeToGUIStyleMap = new Dictionary<ConnectivityType, GUIStyle>();
    private Dictionary<ColliderType, GUIStyle> colliderTypeToGUIStyleMap = new Dictionary<ColliderType, GUIStyle>();
    /// <summary>
    /// Enables a black square, one grid cell in size, at each connectivity whose ConnectionMap
    /// entry is not empty.
    /// </summary>
    public bool drawConnection = true;
    /// <summary>
    /// Enables drawing of the screen-space samples generated for the connectivities and matrix
    /// items currently being dragged.
    /// </summary>
    public bool drawConnInDragging = true;
    /// <summary>
    /// Enables drawing of the samples stored in the manager's screen-space connectivity grid.
    /// </summary>
    public bool drawConnInWorld = true;

    /// <summary>
    /// Every object in this list is destroyed, and the list emptied, after each manager update.
    /// </summary>
    private List<GameObject> connectivityGOList = new List<GameObject>();

    /// <summary>
    /// Set by the manager's Updated event and consumed by the next Update.
    /// </summary>
    private bool mNeedUpdateConnectivityWorld = false;


    private void OnGUI()
    {
        // The XZ unit value of the connectivity grid size is used as both the width and the
        // height, in GUI units, of every square drawn below.
        int gridSizeUnitValue = globalConnectivityManager.ConnectivityGridSize.UnitValueXZ();
        float2 gridSize = new float2(gridSizeUnitValue, gridSizeUnitValue);

        // All world-to-screen projections in this method use the first entry of Camera.allCameras.
        Camera camera = Camera.allCameras[0];

        if (drawConnInWorld)
        {
            foreach (ScreenSpaceGridCell cell in globalConnectivityManager.ScreenSpaceConnectivityGrid)
            {
                int connCount = cell.Count;

                if (connCount == 0)
                {
                    continue;
                }

                for (int i = 0; i < connCount; i++)
                {

                    NativeConnectivitySampleInfo info = cell[i];
                    float2 pos = info.ScreenPositionRounded;
                    IConnectivity conn = globalConnectivityManager.GetConnectivityAtIndex(info.Connectivity.Index);

                    var color = GetColorForConnectivityType(conn.ConnectivityType);
                    color.a = 0.3f;
                    GUI.color = color; 	//alpha is still calculated through the material

                    float2 realPos = pos;
                    // Screen positions have their origin at the bottom left, while GUI coordinates
                    // start at the top left, so y is flipped: on a screen 1080 high, y = 100
                    // becomes 980.
                    realPos.y = Screen.height - realPos.y;


                    // The rect is shifted by half a cell so the square is centred on the sample:
                    // with a grid size of 8, a sample at (200, 980) fills (196, 976) to (204,
                    // 984).
                    GUI.DrawTexture(new Rect(realPos - gridSize * 0.5f, gridSize), Texture2D.whiteTexture);

                    float2 connPos = camera.WorldToScreenPoint(conn.Position).ToXY();
                    connPos.y = Screen.height - connPos.y;

                    Vector2 raytoVector = connPos - realPos;
                    // LookRotation with Z as forward and the offset as up turns the local y axis
                    // along the offset, so the 2-wide texture drawn from local y 0 to the distance
                    // becomes a line from the sample to its connectivity.
                    Quaternion raytoRotation = Quaternion.LookRotation(Vector3.forward, raytoVector);
                    Matrix4x4 oldMatrix = GUI.matrix;
                    GUI.matrix = Matrix4x4.TRS((Vector2)realPos, raytoRotation, Vector3.one);
                    float raymagnitude = raytoVector.magnitude;
                    GUI.color = Color.red;
                    GUI.DrawTexture(new Rect(-1f, 0f, 2f, raymagnitude), Texture2D.whiteTexture);
                    // Restoring the matrix keeps later squares from being drawn rotated.
                    GUI.matrix = oldMatrix;
                }
            }
        }

        if (drawConnInDragging)
        {
            var dragingConnInfoList = globalConnectivityManager.DraggingConnInfoList;
            var dragingMatrixItemInfoList = globalConnectivityManager.DraggingMatrixItemInfoList;

            ProjectionInfo projectionInfo = camera.MapToProjectionInfo(SubModelEditingManager.Instance);
            // Both drag lists are walked as one sequence: with lengths 3 and 2, indexes 0 to 2
            // read the connectivity list, and index 4 reads the matrix item list at 1.
            int totalLength = dragingConnInfoList.Length + dragingMatrixItemInfoList.Length;
            for (int index = 0; index < totalLength; index++)
            {
                var info = index < dragingConnInfoList.Length
                    ? dragingConnInfoList[index]
                    : dragingMatrixItemInfoList[index - dragingConnInfoList.Length];

                IConnectivity conn = globalConnectivityManager.GetConnectivityAtIndex(info.Index);

                // The using block disposes the position-set enumerator once all of this item's
                // samples are drawn.
                using (var screenPositionInfoEnumerator = new ConnectivityScreenSpacePositionSet(ref info, ref projectionInfo, globalConnectivityManager.ConnectivityGridSize).GetEnumerator())
                {
                    while (screenPositionInfoEnumerator.MoveNext())
                    {
                        var current = screenPositionInfoEnumerator.Current;
                        int2 pos = current.ScreenPositionRounded;

                        // The square takes the dragged item's colour, while the red line goes to
                        // the connectivity the sample itself refers to, which is looked up
                        // separately below.
                        var color = GetColorForConnectivityType(conn.ConnectivityType);
                        // Dragged samples are drawn fainter (0.1) than grid samples (0.3).
                        color.a = 0.1f;
                        GUI.color = color; 	//alpha is still calculated through the material

                        float2 realPos = pos;
                        realPos.y = Screen.height - realPos.y;
                        GUI.DrawTexture(new Rect(realPos - gridSize * 0.5f, gridSize), Texture2D.whiteTexture);

                        IConnectivity temConn = globalConnectivityManager.GetConnectivityAtIndex(current.Connectivity.Index);

                        float2 connPos = camera.WorldToScreenPoint(temConn.Position).ToXY();
                        connPos.y = Screen.height - connPos.y;

                        Vector2 raytoVector = connPos - realPos;
                        Quaternion raytoRotation = Quaternion.LookRotation(Vector3.forward, raytoVector);
                        Matrix4x4 oldMatrix = GUI.matrix;
                        GUI.matrix = Matrix4x4.TRS((Vector2)realPos, raytoRotation, Vector3.one);
                        float raymagnitude = raytoVector.magnitude;
                        GUI.color = Color.red;
                        GUI.DrawTexture(new Rect(-1f, 0f, 2f, raymagnitude), Texture2D.whiteTexture);
                        GUI.matrix = oldMatrix;
                    }
                }
            }
        }

        if (drawConnection)
        {
            foreach (IConnectivity connectivity in globalConnectivityManager.ConnectionMap.Keys)
            {
                // Only connectivities with at least one connection get a black square.
                if (globalConnectivityManager.ConnectionMap[connectivity].Count == 0)
                {
                    continue;
                }

                float2 pos = camera.WorldToScreenPoint(connectivity.Position).ToXY();

                GUI.color = Color.black;		//alpha is still calculated through the material

                float2 realPos = pos;
                realPos.y = Screen.height - realPos.y;
                GUI.DrawTexture(new Rect(realPos - gridSize * 0.5f, gridSize), Texture2D.whiteTexture);
            }
        }
    }

    private void OnConnectivityWorldUpdated()
    {
        // Destroy is deferred to the end of the frame; clearing the list drops the references
        // right away.
        foreach (GameObject item in connectivityGOList)
        {
            Destroy(item);
        }
        connectivityGOList.Clear();
    }

    /// <summary>
    /// Any type not listed, including future ones, falls back to black, the same colour as the
    /// connection squares.
    /// </summary>
    static Color GetColorForConnectivityType(ConnectivityType connectivityType)
    {
        switch (connectivityType)
        {
            case ConnectivityType.Brick:
                return Color.blue;

            case ConnectivityType.Slope:
                return Color.cyan;

            case ConnectivityType.Plate:
                return Color.red;

            case ConnectivityType.Baseplate:
                return Color.magenta;

            case ConnectivityType.UnjoinableBrick:
                return Color.yellow;
            default:
                return Color.black;
        }
    }

    private void Start()
    {
        globalConnectivityManager = GlobalConnectivityManager.Instance;
        // The handler only raises a flag, so the destroying is left to Update.
        globalConnectivityManager.Updated += () =>
        {

            mNeedUpdateConnectivityWorld = true;
        };
    }

    private void Update()
    {
        if (mNeedUpdateConnectivityWorld)
        {
            // The flag is cleared before the work runs, so several Updated events between two
            // frames lead to a single clear.
            mNeedUpdateConnectivityWorld = false;
            OnConnectivityWorldUpdated();
        }
    }
}
