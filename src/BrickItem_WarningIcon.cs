/*
 * A warning icon on a brick list item: on a tooltip request it shows a fixed message chosen by
 * WarningType, and on start it turns red for missing modeling data.
 */
using Services;
using UnityEngine;

public class BrickItem_WarningIcon : MonoBehaviour
{
    public BrickItem_WarningT WarningType;

    void OnTooltip(bool isShow)
    {
        // Only the show event is handled; the hide event does nothing here.
        if (!isShow)
            return;

        switch (WarningType)
        {
            case BrickItem_WarningT.ColorUnavailable:
                TooltipService.Instance.ShowTooltip("Color Unavailable");
                break;
            case BrickItem_WarningT.ModelingDataUnavailable:
                TooltipService.Instance.ShowTooltip("Modeling Data Unavailable");
                break;
            case BrickItem_WarningT.LDrawAlternative:
                TooltipService.Instance.ShowTooltip("Alternative LDraw part. please replace it with an official Studio part.");
                break;
        }
    }

    void Start()
    {
        // The other warning types keep the sprite already set on the object.
        if (WarningType == BrickItem_WarningT.ModelingDataUnavailable)
        {
            transform.GetComponent<UISprite>().spriteName = "warning_red";
        }
    }

    public enum BrickItem_WarningT
    {
        ColorUnavailable,
        ModelingDataUnavailable,
        LDrawAlternative
    }
}
