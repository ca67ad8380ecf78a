// Stand-in for the NGUI asset's UIScrollBar, written from the program's calls: a progress bar whose thumb covers
// barSize of the track.
using UnityEngine;

public class UIScrollBar : UISlider
{
    [SerializeField] protected float mSize = 1f;

    public float barSize
    {
        get => mSize;
        set
        {
            value = Mathf.Clamp01(value);
            if (mSize == value) return;
            mSize = value;
            ForceUpdate();
        }
    }
}
