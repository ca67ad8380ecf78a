/*
 * Maps each GridType to a unit size per axis, with x and z sharing one value and y having its own.
 * Floats and vectors are snapped to whole multiples of those units by rounding, flooring or
 * ceiling. Enum values outside the listed cases fall back to a unit of 1. Vector3 rounding handles
 * grids whose xz unit is at least Coarse's 20 differently from finer grids: coarse ones snap
 * around a half-unit offset, and finer ones round with a small upward bias.
 */
using UnityEngine;

namespace Studio.Connectivity
{
    public static class GridExtensions
    {
        /// <summary>
        /// Unit sizes per grid; x and z are equal in every entry, and the coarse multiples scale
        /// the Coarse (20, 24, 20) entry by 2, 3, 10 and 15.
        /// </summary>
        private static readonly Vector3 s_VectorCoarseX15 = new Vector3(300f, 360f, 300f);
        private static readonly Vector3 s_VectorCoarseX10 = new Vector3(200f, 240f, 200f);
        private static readonly Vector3 s_VectorCoarseX3 = new Vector3(60f, 72f, 60f);
        private static readonly Vector3 s_VectorCoarseX2 = new Vector3(40f, 48f, 40f);
        private static readonly Vector3 s_VectorCoarse = new Vector3(20f, 24f, 20f);
        private static readonly Vector3 s_VectorMedium = new Vector3(10f, 12f, 10f);
        private static readonly Vector3 s_VectorMediumPlate = new Vector3(10f, 8f, 10f);
        private static readonly Vector3 s_VectorMediumFine = new Vector3(7, 5, 7);
        private static readonly Vector3 s_VectorFine = new Vector3(1f, 1f, 1f);

        public static Vector3 UnitValue(this GridType grid)
        {
            switch (grid)
            {
                case GridType.CoarseX15:
                    return s_VectorCoarseX15;
                case GridType.CoarseX10:
                    return s_VectorCoarseX10;
                case GridType.CoarseX3:
                    return s_VectorCoarseX3;
                case GridType.CoarseX2:
                    return s_VectorCoarseX2;
                case GridType.Coarse:
                    return s_VectorCoarse;
                case GridType.Medium:
                    return s_VectorMedium;
                case GridType.MediumPlate:
                    return s_VectorMediumPlate;
                case GridType.MediumFine:
                    return s_VectorMediumFine;
                case GridType.Fine:
                    return s_VectorFine;
                default:
                    // Any unlisted enum value returns one unit on every axis.
                    return Vector3.one;
            }
        }

        /// <summary>
        /// Returns the x component as an int; it also serves for z, because the table keeps x and z
        /// equal.
        /// </summary>
        public static int UnitValueXZ(this GridType grid)
        {
            switch (grid)
            {
                case GridType.CoarseX15:
                    return (int) s_VectorCoarseX15.x;
                case GridType.CoarseX10:
                    return (int) s_VectorCoarseX10.x;
                case GridType.CoarseX3:
                    return (int) s_VectorCoarseX3.x;
                case GridType.CoarseX2:
                    return (int) s_VectorCoarseX2.x;
                case GridType.Coarse:
                    return (int) s_VectorCoarse.x;
                case GridType.MediumPlate:
                    return (int) s_VectorMediumPlate.x;
                case GridType.Medium:
                    return (int) s_VectorMedium.x;
                case GridType.MediumFine:
                    return (int) s_VectorMediumFine.x;
                case GridType.Fine:
                    return (int) s_VectorFine.x;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Y differs from xz for every grid except Fine; for example, Medium is 10 across but 12
        /// high.
        /// </summary>
        public static int UnitValueY(this GridType grid)
        {
            switch (grid)
            {
                case GridType.CoarseX15:
                    return (int) s_VectorCoarseX15.y;
                case GridType.CoarseX10:
                    return (int) s_VectorCoarseX10.y;
                case GridType.CoarseX3:
                    return (int) s_VectorCoarseX3.y;
                case GridType.CoarseX2:
                    return (int) s_VectorCoarseX2.y;
                case GridType.Coarse:
                    return (int) s_VectorCoarse.y;
                case GridType.MediumPlate:
                    return (int) s_VectorMediumPlate.y;
                case GridType.Medium:
                    return (int) s_VectorMedium.y;
                case GridType.MediumFine:
                    return (int) s_VectorMediumFine.y;
                case GridType.Fine:
                    return (int) s_VectorFine.y;
                default:
                    return 1;
            }
        }

        public static Vector3 RoundToGridUnit(this GridType grid, Vector3 pos)
        {
            var roundPos = new Vector3();

            var xzUnitVal = grid.UnitValueXZ();
            var yUnitVal = grid.UnitValueY();

            // Coarse, CoarseX2, CoarseX3, CoarseX10 and CoarseX15 take this branch; Medium,
            // MediumPlate, MediumFine, Fine and unknown values use the else branch.
            if (xzUnitVal >= GridType.Coarse.UnitValueXZ())
            {
                // The offset is Medium's (10, 0, 10), half a Coarse step in x and z with y left
                // alone, so x and z land on 10 plus multiples of the unit.
                var offset = GridType.Medium.UnitValue();
                offset.y = 0;
                var posMinusOffset = pos - offset;

                // Coarse example: x 33 becomes 23, and 23/20 = 1.15 rounds to 1, giving 20 and
                // then 30 after the offset. For y, 50/24 ≈ 2.08 rounds to 2, giving 48.
                roundPos.x = Mathf.RoundToInt(posMinusOffset.x / xzUnitVal) * xzUnitVal;
                roundPos.y = Mathf.RoundToInt(posMinusOffset.y / yUnitVal) * yUnitVal;
                roundPos.z = Mathf.RoundToInt(posMinusOffset.z / xzUnitVal) * xzUnitVal;

                roundPos += offset;
            }
            else
            {
                // The bias xzUnitVal*0.005 is added to the quotient and lowers the round-up
                // threshold below half a unit. For Medium the bias is 0.05, so x 14.6 gives 1.51
                // and rounds to 20, where plain rounding would give 10.
                roundPos.x = Mathf.RoundToInt(pos.x / xzUnitVal + xzUnitVal * 0.005f) * xzUnitVal;
                roundPos.y = Mathf.RoundToInt(pos.y / yUnitVal + yUnitVal * 0.005f) * yUnitVal;
                roundPos.z = Mathf.RoundToInt(pos.z / xzUnitVal + xzUnitVal * 0.005f) * xzUnitVal;
            }

            return roundPos;
        }

        /// <summary>
        /// Both components use the xz unit with no offset or bias. Mathf.RoundToInt sends exact
        /// halves to the even integer, so on Medium both 15 and 25 give 20.
        /// </summary>
        public static Vector2 RoundToGridUnit(this GridType grid, Vector2 pos)
        {
            var xzUnitVal = grid.UnitValueXZ();

            return new Vector2(Mathf.RoundToInt(pos.x / xzUnitVal) * xzUnitVal,
                Mathf.RoundToInt(pos.y / xzUnitVal) * xzUnitVal);
        }

        /// <summary>
        /// Uses the xz unit and returns an int; for example, 27 on Coarse gives 1.35, which rounds
        /// to 1, so 20.
        /// </summary>
        public static int RoundToGridUnit(this GridType grid, float value)
        {
            var unitValue = grid.UnitValueXZ();
            return Mathf.RoundToInt(value / unitValue) * unitValue;
        }
        
        public static int RoundToGridUnitY(this GridType grid, float value)
        {
            var unitValue = grid.UnitValueY();
            return Mathf.RoundToInt(value / unitValue) * unitValue;
        }

        /// <summary>
        /// Rounds up to the next y multiple: 13 on Medium gives 13/12 ≈ 1.08, which ceils to 2, so
        /// 24.
        /// </summary>
        public static int CeilToGridUnitY(this GridType grid, float value)
        {
            var unitValue = grid.UnitValueY();
            return Mathf.CeilToInt(value / unitValue) * unitValue;
        }

        /// <summary>
        /// Floors each axis without the coarse offset, so x 33 on Coarse gives 20 while
        /// RoundToGridUnit gives 30. Negatives move further down: −5 on Medium gives −10.
        /// </summary>
        public static Vector3 FloorToGridUnit(this GridType grid, Vector3 pos)
        {
            var xzUnitValue = grid.UnitValueXZ();
            var yUnitValue = grid.UnitValueY();

            return new Vector3(Mathf.FloorToInt(pos.x / xzUnitValue) * xzUnitValue,
                Mathf.FloorToInt(pos.y / yUnitValue) * yUnitValue,
                Mathf.FloorToInt(pos.z / xzUnitValue) * xzUnitValue);
        }

        public static Vector3 CeilToGridUnit(this GridType grid, Vector3 pos)
        {
            var xzUnitValue = grid.UnitValueXZ();
            var yUnitValue = grid.UnitValueY();

            return new Vector3(Mathf.CeilToInt(pos.x / xzUnitValue) * xzUnitValue,
                Mathf.CeilToInt(pos.y / yUnitValue) * yUnitValue,
                Mathf.CeilToInt(pos.z / xzUnitValue) * xzUnitValue);
        }
    }
}
