using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PartnerTools.LxfmlReader.Runtime.DataModels;

namespace PartnerTools.LxfmlReader.Runtime.Utils
{
    /// <summary>
    /// Turns the list-valued LXFML attributes (transformation, materials, decoration) into values.
    /// </summary>
    public static class ParseUtils
    {
        private static readonly char[] EntrySeparators = { ',', ';' };

        /// <summary>
        /// "1,0,0,0,1,0,0,0,1,0.4,0.96,0" gives its 12 floats. Null, empty or any value that is
        /// not a number gives null.
        /// </summary>
        public static float[] StringToFloatArray(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            var entries = value.Split(',');
            var result = new float[entries.Length];
            for (var i = 0; i < entries.Length; i++)
            {
                if (!float.TryParse(entries[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result[i]))
                    return null;
            }

            return result;
        }

        /// <summary>
        /// Entries separated by ',' or ';', each "colorId[:shaderId[:materialType]]", e.g. "21:0"
        /// or "21,24". A missing attribute gives an empty list; an entry whose color is not a
        /// number throws a FormatException.
        /// </summary>
        public static List<LxfmlMaterial> StringOfMaterialToMaterialArray(string value)
        {
            var result = new List<LxfmlMaterial>();
            if (string.IsNullOrWhiteSpace(value))
                return result;

            foreach (var entry in value.Split(EntrySeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                var fields = entry.Split(':');
                var material = new LxfmlMaterial
                {
                    ColorId = int.Parse(fields[0].Trim(), CultureInfo.InvariantCulture)
                };
                if (fields.Length > 1 && int.TryParse(fields[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var shaderId))
                    material.ShaderId = shaderId;
                if (fields.Length > 2 && int.TryParse(fields[2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var materialType))
                    material.MaterialType = materialType;
                result.Add(material);
            }

            return result;
        }

        /// <summary>
        /// The inverse of StringOfMaterialToMaterialArray.
        /// </summary>
        public static string MaterialArrayToString(IEnumerable<LxfmlMaterial> materials)
        {
            if (materials == null)
                return null;

            return string.Join(",", materials.Select(m => m.MaterialType.HasValue
                ? $"{m.ColorId}:{m.ShaderId}:{m.MaterialType.Value}"
                : $"{m.ColorId}:{m.ShaderId}"));
        }

        /// <summary>
        /// Entries separated by ',' or ';', each "imageId:surfaceName"; an entry without ':' is an
        /// image id alone. "0" (no decoration on that surface) and empty entries are skipped.
        /// </summary>
        public static List<LxfmlDecoration> StringOfDecorationToDecorationArray(string value)
        {
            var result = new List<LxfmlDecoration>();
            if (string.IsNullOrWhiteSpace(value))
                return result;

            foreach (var entry in value.Split(EntrySeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = entry.IndexOf(':');
                var imageId = (separator >= 0 ? entry.Substring(0, separator) : entry).Trim();
                if (imageId.Length == 0 || imageId == "0")
                    continue;

                result.Add(new LxfmlDecoration
                {
                    imageId = imageId,
                    surfaceName = separator >= 0 ? entry.Substring(separator + 1).Trim() : null
                });
            }

            return result;
        }

        /// <summary>
        /// The inverse of StringOfDecorationToDecorationArray.
        /// </summary>
        public static string DecorationArrayToString(IEnumerable<LxfmlDecoration> decorations)
        {
            if (decorations == null)
                return null;

            return string.Join(",", decorations.Select(d => string.IsNullOrEmpty(d.surfaceName) ? d.imageId : $"{d.imageId}:{d.surfaceName}"));
        }

        /// <summary>
        /// The 12-value transformation of a placement: the three rotation columns, then the
        /// translation (the layout the reader reads back).
        /// </summary>
        public static string TransformationToString(UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
        {
            var matrix = UnityEngine.Matrix4x4.Rotate(rotation);
            var values = new float[12];
            for (var column = 0; column < 3; column++)
            {
                var c = matrix.GetColumn(column);
                values[column * 3] = c.x;
                values[column * 3 + 1] = c.y;
                values[column * 3 + 2] = c.z;
            }
            values[9] = position.x;
            values[10] = position.y;
            values[11] = position.z;
            return string.Join(",", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
        }
    }
}
