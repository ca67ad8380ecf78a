/*
 * Plain settable values from a model file's header: names, author and description, the flexible
 * part's control point positions, its set of locked points and its unit length, a total brick
 * count and an item number. The collections stay null unless assigned.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Studio.DataModel.LDraw
{
    /// <summary>
    /// The header lines of a model file, read without its parts.
    /// </summary>
    public class LDrawModelHeader
    {
        public string FileName { get; set; }
        public string ModelName { get; set; }
        public string Author { get; set; }
        public string Description { get; set; }
        public string OriginalFileName { get; set; }
        public bool IsModelForGeneratedMesh { get; set; }
        public List<Vector3> FlexiblePartControlPointPositions { get; set; }
        public HashSet<int> FlexiblePartLockedPoints { get; set; }
        public float FlexiblePartUnitLength { get; set; }
        public int TotalBrickCount { get; set; }
        public string CustomBLItemNo { get; set; }
    }
}
