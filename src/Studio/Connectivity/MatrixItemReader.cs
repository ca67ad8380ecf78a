/*
 * Parses the grid of MatrixItems that Hole and Stud records carry. Both formats store height and
 * width as one less than the real size, followed by the items row by row. The array methods size
 * the grid, call ReadString or ReadBinary for each item, and record each item's place in the grid,
 * with the owning connectivity as every item's parent.
 */
using System;
using System.IO;
using Studio.Common;
using UnityEngine;

namespace Studio.Connectivity
{
    public static class MatrixItemReader
    {
        private static readonly char[] s_ElementSeparators = {','};
        private static readonly char[] s_DataSeparators = {':'};

        public static bool TryParseMatrixItemArrayFromString(StringReaderData readerData, IConnectivity parent, out MatrixItem[,] matrixItems)
        {
            matrixItems = null;
            var tokens = readerData.Tokens;
            if (tokens == null)
                return false;
            // Each read advances CurrentIndex before parsing, so the tokens stay consumed even if
            // a later step fails. A non-numeric token throws FormatException.
            var height = int.Parse(tokens[readerData.CurrentIndex++]);
            var width = int.Parse(tokens[readerData.CurrentIndex++]);
            // Both stored sizes 0 are a 1 x 1 grid; only when the line ends after them is nothing
            // else read.
            if(height == 0 && width == 0 && readerData.CurrentIndex >= tokens.Length) return false;
            height++;
            width++;
            // For example, stored sizes 1 and 2 give a 2 x 3 grid, so the next token must hold
            // exactly 6 comma-separated items, or false is returned with matrixItems still null.
            var itemCount = height * width;
            var items = tokens[readerData.CurrentIndex++];
            if (string.IsNullOrEmpty(items))
                return false;
            
            var split = items.Split(s_ElementSeparators);
            if (split.Length != itemCount)
                return false;
            
            matrixItems = new MatrixItem[height, width];
            var splitIndex = 0;
            for (var h = 0; h < height; h++)
                for (var w = 0; w < width; w++)
                {
                    // Items fill the grid in row-major order, with the second index running
                    // fastest.
                    var matrixElem = ReadString(split[splitIndex++], parent);
                    matrixItems[h, w] = matrixElem;
                    matrixElem.ColumnIndex = h;
                    matrixElem.RowIndex = w;
                }
            return true;
        }

        public static bool TryParseMatrixItemsFromBinary(BinaryReaderData readerData, IConnectivity parent, out MatrixItem[,] matrixItems)
        {
            matrixItems = null;
            if (readerData.BinaryReader == null)
                return false;
            var br = readerData.BinaryReader;
            var height = br.ReadInt16();
            var width = br.ReadInt16();
            // A stored 0 is one row or column. Both 0 is rejected and the item data after it is not
            // read, because the writer stores a null or empty grid as 0 0 with no items.
            if (width < 0 || height < 0 || (width == 0 && height == 0))
            {
                matrixItems = null;
                return false;
            }
            // For example, stored sizes 0 and 2 give a 1 x 3 grid of 3 items.
            height++;
            width++;
            // A short or corrupt stream throws inside the loop. The catch logs the error and
            // returns false, while matrixItems still holds the partly filled array, so callers use
            // it only on true.
            try
            {
                matrixItems = new MatrixItem[height, width];
                for (var h = 0; h < height; h++)
                {
                    for (var w = 0; w < width; w++)
                    {
                        var matrixElem = ReadBinary(readerData, parent);
                        matrixElem.ColumnIndex = h;
                        matrixElem.RowIndex = w;
                        matrixItems[h, w] = matrixElem;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log($"Parsing error: binary:{e}");
                return false;
            }
            return true;
        }

        public static MatrixItem ReadString(string line, IConnectivity parent)
        {
            if (string.IsNullOrEmpty(line))
                return null;

            var data = line.Split(s_DataSeparators);
            if (data.Length == 0)
                return null;

            // The first field is the altitude. When there are two or three fields, the second is
            // the occupied area; otherwise the area is 0. So "5:3" gives altitude 5 and area 3,
            // "5" gives area 0, and "5:3:1" ignores the 1.
            var area = data.Length == 2 || data.Length == 3 ? int.Parse(data[1]) : 0;
            // OccupiedArea and OriginalOccupiedArea start out equal.
            var matrixItem = new MatrixItem(parent)
            {
                Altitude = int.Parse(data[0]),
                OccupiedArea = area,
                OriginalOccupiedArea = area
            };
            return matrixItem;
        }

        public static MatrixItem ReadBinary(BinaryReaderData readerData, IConnectivity parent)
        {
            if (readerData.BinaryReader == null)
                return null;
            var br = readerData.BinaryReader;
            // Version 1 and later store both values as Int32 and version 0 as Int16, so each item
            // takes 8 or 4 bytes. Reading the wrong width shifts every later field in the stream.
            var altitude = readerData.SerializationVersion >= 1 ? br.ReadInt32() : br.ReadInt16();
            var occupiedArea = readerData.SerializationVersion >= 1 ? br.ReadInt32() : br.ReadInt16();
            var matrixItem = new MatrixItem(parent)
            {
                Altitude = altitude,
                OccupiedArea = occupiedArea,
                OriginalOccupiedArea = occupiedArea
            };
            return matrixItem;
        }
    }
}
