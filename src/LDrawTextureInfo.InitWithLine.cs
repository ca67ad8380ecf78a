using System;
using Script.LDrawFiles;
using UnityEngine;

public partial class LDrawTextureInfo
{
    /// <summary>
    /// Reads a "0 PE_TEX_INFO" line. Its last token is the image, base64-encoded. A line with
    /// only the image is for a UV-mapped mesh; otherwise the 12 numbers before the image place the
    /// decal box as a part line does (x y z a b c d e f g h i). The projection rectangle is the
    /// box's x/z face: a box scaled 20 by 8 projects local x -10..10 and z -4..4 onto the image.
    /// </summary>
    void InitWithLine(string line)
    {
        var span = line.AsSpan().Trim();
        if (span.StartsWith(PE_TEX_INFO))
            span = span.Slice(PE_TEX_INFO.Length).Trim();

        var imageStart = span.LastIndexOf(' ') + 1;
        _textureImgData = Convert.FromBase64String(span.Slice(imageStart).ToString());

        var numbers = span.Slice(0, imageStart).Trim();
        if (numbers.IsEmpty)
        {
            IsForUVMapped = true;
            _matrix = Matrix4x4.identity;
            return;
        }

        LDrawLineParsingTool.ParseMatrix4x4ForLDrawPart(numbers, 0, out _, out _matrix);
        Studio.Common.Matrix4x4Utility.GetTRS(_matrix, out _, out _, out var scale);
        var halfSize = 0.5f * new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
        _pointMin = new Vector2(-halfSize.x, -halfSize.z);
        _pointMax = new Vector2(halfSize.x, halfSize.z);
        _pointDiff = _pointMax - _pointMin;
    }
}
