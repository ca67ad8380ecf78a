/*
 * WorkInfo packs a search step's brick map, start cell, wall count and depth, storing positions as
 * single integers. The file also declares a Zenject placeholder factory for Import3DModelDialog.
 */
using UnityEngine.UI;
using UnityEngine;

using System.Collections.Generic;
using Zenject;

internal class WorkInfo
{
    public int Depth { get; set; }
    public Dictionary<int, BrickInfo> BrickWorld { get; set; }
    public int StartPos { get; set; }
    public int TotalWall { get; set; }
    public List<BrickInfo> childBrickInfoList;

    public WorkInfo(Dictionary<int, BrickInfo> brickWorld, int startPosX,
        int startPosY, int totalNumOfWall, int depth) {

        BrickWorld = brickWorld;
        StartPos = EncodePos(startPosX, startPosY);
        TotalWall = totalNumOfWall;
        Depth = depth;
    }

    public WorkInfo(Dictionary<int, BrickInfo> brickWorld, int startPos, int totalNumOfWall, int depth) {
        BrickWorld = brickWorld;
        StartPos = startPos;
        TotalWall = totalNumOfWall;
        Depth = depth;
    }

    public void GetStartPos(out int x, out int z) {
        DecodePos(StartPos, out x, out z);
    }

    public static int EncodePos(int x, int y) {
        // x goes into the bits above the low 10 and y fills the low 10, so (3, 5) encodes to 3077;
        // y must stay within 0..1023 to decode back unchanged.
        return (x << 10) + y;
    }

    public static void DecodePos(int value, out int x, out int y) {
        x = value >> 10;
        // 3077 gives x = 3077 >> 10 = 3 and y = 3077 & 1023 = 5.
        y = value & ((1 << 10) - 1);
    }
}

public class Import3DModelDialog_Factory : PlaceholderFactory<Import3DModelDialog> { }
