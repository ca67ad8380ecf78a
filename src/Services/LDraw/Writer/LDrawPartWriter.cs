/*
 * Writes one part reference as an LDraw type-1 line, or as a type-11 line carrying the part's UID
 * and hidden flag when IncludeStudioPartData is set. The colour and file name come from the ID
 * mapping in ID mode; otherwise the name goes through the optional rename map. The transform is
 * mirrored in z to match the file's axes.
 */
using System.IO;
using Studio.Application.Services;
using UnityEngine;

namespace Services.LDraw.Writer
{
    public class LDrawPartWriter : ILDrawPartWriter
    {
        private readonly IColorLibrary _colorLibrary;
        private readonly ILDrawEmbeddingService _embeddingService;

        public LDrawPartWriter(IColorLibrary colorLibrary, ILDrawEmbeddingService embeddingService)
        {
            _colorLibrary = colorLibrary;
            _embeddingService = embeddingService;
        }

        public void Write(LDrawPart part, TextWriter writer, LDrawFileWriteOptions options = new())
        {
            string colorCode = part.ColorCode.ToString();
            // The lowercased name is both the default output and the key for the rename map, so
            // map keys must be lowercase to match.
            string partName = part.PartName.ToLower();
            if (options.WriteWithPriviNexIds)
            {
                // If writing for PriviNex XML, convert to PriviNex ID
                colorCode = _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode).ToString();

                // If writing for PriviNex, all file names must be with the PriviNex IDs
                partName = _embeddingService.GetEmbeddingFileName(part.Model);
            }
            else
            {
                // Apply filename conversion if provided
                if (options.FileNameConversionMap != null &&
                    options.FileNameConversionMap.TryGetValue(partName, out var conv))
                {
                    // Names missing from the map are written unchanged in lowercase.
                    partName = conv;
                }
            }

            // This runs after any ID conversion, so a negative code is always written as a 0x2
            // direct colour.
            if (part.ColorCode < 0)
                colorCode = "0x2" + _colorLibrary.GetStudioColorForLDrawCode(part.ColorCode).ToRGBHexString();

            // The BFC INVERTNEXT meta line must come directly before the part line it applies to.
            if (part.IsInvertedByFlag)
                writer.Write("0 BFC INVERTNEXT\r\n");

            var transform = part.TransformMatrix;
            // Mirroring z negates every matrix entry where exactly one index is the z axis (m02,
            // m12, m20, m21, m23); m22 keeps its sign. Only the translation is rounded.
            if (options.IncludeStudioPartData == false)
            {
                writer.Write(
                    "1 {0} {1:f6} {2:f6} {3:f6} {4:f6} {5:f6} {6:f6} {7:f6} {8:f6} {9:f6} {10:f6} {11:f6} {12:f6} {13}\r\n",
                    colorCode,
                    RoundFloat(transform.m03), RoundFloat(transform.m13), RoundFloat(-transform.m23),
                    transform.m00, transform.m01, -transform.m02,
                    transform.m10, transform.m11, -transform.m12,
                    -transform.m20, -transform.m21, transform.m22,
                    partName);
            }
            else
            {
                writer.Write(
                    "11 {0} {1} {2} {3} {4:f6} {5:f6} {6:f6} {7:f6} {8:f6} {9:f6} {10:f6} {11:f6} {12:f6} {13:f6} {14:f6} {15:f6} {16}\r\n",
                    colorCode,
                    part.UID,
                    part.IsHided,
                    0, //원래는 partJoint 인데 LXFML엔 해당 데이터가 사라졌기 때문에 의미 없음.
                    RoundFloat(transform.m03), RoundFloat(transform.m13), RoundFloat(-transform.m23),
                    transform.m00, transform.m01, -transform.m02,
                    transform.m10, transform.m11, -transform.m12,
                    -transform.m20, -transform.m21, transform.m22,
                    partName);
            }
        }

        /// <summary>
        /// Snaps to the nearest multiple of precision; for example, 12.3456789 becomes about
        /// 12.34568, within float accuracy.
        /// </summary>
        private static float RoundFloat(float fValue, float precision = 0.00001f)
        {
            return (Mathf.Round(fValue / precision) * precision);
        }
    }
}
