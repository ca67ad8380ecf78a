/*
 * Cycles the palette thumbnail width through 64, 96 and 128 on each click, and keeps the button's
 * icon matched to the current width through the config's change event.
 */
using UnityEngine;

public class BuildingPalette_TextureSize : MonoBehaviour
{
    public SBButton m_UIButton;
    void OnClick()
    {
        BelleMexConfig config = Preferences.Instance.BelleMexConfig;
        // Adds 32 to the stored width: 64 becomes 96, 96 becomes 128, and 128 becomes 160, which
        // wraps back to 64.
        var width = config.BuildingPaletteTextureWidth += 32;
        if (width > 128)
        {
            width = 64;
        }
        Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth = width;
    }

    void Start()
    {
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteTextureWidth += HandleChangeTextureWidth;
        HandleChangeTextureWidth();
    }
    void OnDestroy()
    {
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteTextureWidth -= HandleChangeTextureWidth;
    }
    /// <summary>
    /// A width up to 64 shows the large-thumbnail icon, one up to 96 shows the medium icon, and
    /// anything wider shows the small one.
    /// </summary>
    private void HandleChangeTextureWidth()
    {
        if(Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth <= 64)
        {
            m_UIButton.hoverSprite = m_UIButton.pressedSprite = m_UIButton.normalSprite = "thumbnail-large";
        }
        else if (Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth <= 96)
        {
            m_UIButton.hoverSprite = m_UIButton.pressedSprite = m_UIButton.normalSprite = "thumbnail-med";
        }
        else
        {
            m_UIButton.hoverSprite = m_UIButton.pressedSprite = m_UIButton.normalSprite = "thumbnail-small";
        }
    }
}
