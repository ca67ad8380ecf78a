/*
 * Maps the slider's 0 to 1 range onto the palette thumbnail width as 64 + value × 80, so 0 gives
 * 64, 0.5 gives 104 and 1 gives 144; Start sets the slider from the stored width before it starts
 * listening.
 */
using UnityEngine;

public class BuildingPalette_GalleryViewControl : MonoBehaviour {
    UIScrollBar scrollBar;

    void OnChangedSlider()
    {
        Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth = (int) ( 64 + scrollBar.value * 80);
    }

    void Start()
    {
        scrollBar = this.transform.Find("Slider").GetComponent<UIScrollBar>();

        scrollBar.value = (Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth - 64) / 80f;
        
        EventDelegate.Add(scrollBar.onChange, OnChangedSlider);
    }
}
