using UnityEngine;

/// <summary>
/// A table cell showing a texture (a part image).
/// </summary>
public class SBTable_Cell_Image : SBTable_Cell
{
    protected override void Show(SBTable_CellData cellData)
    {
        var texture = GetComponentInChildren<UITexture>();
        if (texture != null)
        {
            texture.mainTexture = cellData.Texture;
        }
    }
}
