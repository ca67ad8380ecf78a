/*
 * Describes one brick by part name, footprint, position and rotation, plus search flags such as
 * isUsed and isInTheSky. It also derives a per-row bitmask signature of its footprint.
 */
using UnityEngine;

using System.Collections.Generic;

public class BrickInfo
{
    private int[] signature;

    public List<Vector3Int> PosesPosList = new List<Vector3Int>();
    public string partName { get; set; }
    public float posX { get; set; }
    public float posY { get; set; }
    public float posZ { get; set; }
    public int NumOfWall {
        get {
            // A 2x4 brick gives 6.
            return SizeX + SizeY;
        }
    }

    public int SizeX { get; set; }
    public bool IsCorner { get; set; }
    public int SizeY { get; set; }
    public int[] Signature {
        get {
            if (signature == null) {
                signature = new int[SizeY];
                for (int y = 0; y < SizeY; y++) {
                    for (int x = 0; x < SizeX; x++) {
                        // Each row gets SizeX low bits set, which is (1 << SizeX) - 1; for SizeX 3
                        // and SizeY 2 the result is [7, 7]. The array is built on first read and
                        // cached, so later size changes do not alter it.
                        signature[y] += 1 << x;
                    }
                }
            }
            return signature;
        }
    }

    public bool isConnectedToChunk {
        get {
            return false;
        }
    }

    public bool isUsed { get; set; }

    /// <summary>
    /// -1 marks that no count has been set yet.
    /// </summary>
    public int numOfConnectedBricks = -1;

    public bool isInTheSky { get; set; }

    public int Rotation;
    public bool IsRotated {
        get {
            return Rotation != 0;
        }
    }

    public BrickInfo() {
    }

    public BrickInfo(string name, int sizeX, int sizeY, bool isCorner = false) {
        partName = name;
        SizeX = sizeX;
        SizeY = sizeY;
        IsCorner = isCorner;
    }

    public BrickInfo Clone() {
        // Only the listed fields are copied; the clone starts with an empty PosesPosList, default
        // flags and numOfConnectedBricks -1.
        return new BrickInfo() {
            partName = this.partName,
            SizeX = this.SizeX,
            SizeY = this.SizeY,
            posX = this.posX,
            posY = this.posY,
            posZ = this.posZ,
            Rotation = this.Rotation,
            IsCorner = this.IsCorner
        };
    }
}
