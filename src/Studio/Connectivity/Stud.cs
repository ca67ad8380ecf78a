/*
 * Holds a Stud's grid of MatrixItems and reports its size in the same one-less form that the
 * serialized data uses. CopyInto gives the copy its own items, each re-parented to the
 * destination.
 */
using UnityEngine;

namespace Studio.Connectivity
{
    public class Stud : Connectivity<Stud>, IMatrixConnectivity
    {
        private int _height;
        private int _width;

        private MatrixItem[,] _matrixItemArray;

        /// <summary>
        /// Height and Width are one less than the array dimensions, so a 3 x 4 grid reports 2 and
        /// 3. Null, empty and 1 x 1 grids all report 0.
        /// </summary>
        public int Height => _height;
        public int Width => _width;

        public MatrixItem[,] MatrixItems 
        { 
            get => _matrixItemArray; 
            set
            {
                // Once ReadOnly is set, the new grid is ignored and Height and Width keep their
                // old values.
                if (ReadOnly) return;
                _matrixItemArray = value;
                _height = _matrixItemArray?.GetLength(0) ?? 0;
                _width = _matrixItemArray?.GetLength(1) ?? 0;
                if (_height > 0) _height--;
                if(_width > 0) _width--;
            }
        }

        public override ConnectivityType ConnectivityType => ConnectivityType.Stud;

        public Stud()
        {
            // The constructor starts with an empty grid, so MatrixItems is not null until a reader
            // replaces it.
            MatrixItems = new MatrixItem[0, 0];
        }

        public override bool CopyInto(Stud destination)
        {
            if (!base.CopyInto(destination))
                return false;
            var height = _matrixItemArray?.GetLength(0) ?? 0;
            var width = _matrixItemArray?.GetLength(1) ?? 0;
            // Assigning through the setter updates Height and Width. A null source grid becomes an
            // empty grid in the copy.
            destination.MatrixItems = new MatrixItem[height, width];
            for (var h = 0; h < height; h++)
                for (var w = 0; w < width; w++)
                    destination._matrixItemArray[h, w] = new MatrixItem(_matrixItemArray[h,w], destination);
            return true;
        }
    }
}
