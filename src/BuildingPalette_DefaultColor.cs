/*
 * Shows the active building palette's colour name as a tooltip when OnTooltip(true) is called;
 * hiding does nothing here.
 */
using UnityEngine;


public class BuildingPalette_DefaultColor : MonoBehaviour
{
    void Start()
    {

    }

    /// <summary>
    /// ツールチップ表示用
    /// </summary>
    private void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            Services.TooltipService.Instance.ShowTooltip("Palette color: " + BelleMex.Instance.BuildingPaletteColor.Value.ColorName);
        }
    }
}
