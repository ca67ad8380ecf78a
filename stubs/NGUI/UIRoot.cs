// Stand-in for the NGUI asset's UIRoot, written from the program's calls: the top of an NGUI hierarchy, kept in a
// list of live roots.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public static readonly List<UIRoot> list = new List<UIRoot>();

    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    /// <summary>Virtual pixels per screen pixel: 1 while the screen is as high as the UI was made for.</summary>
    public float pixelSizeAdjustment
    {
        get
        {
            var h = Screen.height;
            if (h <= 0) return 1f;
            if (h < minimumHeight) return (float)minimumHeight / h;
            if (h > maximumHeight) return (float)maximumHeight / h;
            return 1f;
        }
    }

    public float GetPixelSizeAdjustment(int height) => height > 0 && height < minimumHeight ? (float)minimumHeight / height : 1f;

    protected virtual void OnEnable()
    {
        if (!list.Contains(this)) list.Add(this);
    }

    protected virtual void OnDisable() => list.Remove(this);
}
