// Stand-in for the NGUI asset's NGUIMath, written from the program's calls.
using UnityEngine;

public static class NGUIMath
{
    /// <summary>Where the pivot lies in the rectangle: (0,0) bottom-left to (1,1) top-right.</summary>
    public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        var v = Vector2.zero;
        if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
        else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
        if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
        else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
        return v;
    }

    /// <summary>Bounds of the active widgets at and under <paramref name="content"/>, in the space of <paramref name="relativeTo"/>.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        var any = false;
        var b = new Bounds(Vector3.zero, Vector3.zero);
        if (content == null) return b;
        foreach (var w in content.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled) continue;
            foreach (var corner in w.worldCorners)
            {
                var p = relativeTo != null ? relativeTo.InverseTransformPoint(corner) : corner;
                if (!any)
                {
                    b = new Bounds(p, Vector3.zero);
                    any = true;
                }
                else
                {
                    b.Encapsulate(p);
                }
            }
        }
        return b;
    }

    /// <summary>Places <paramref name="trans"/> over the world point <paramref name="worldPos"/> seen by <paramref name="worldCam"/>,
    /// through the UI camera when it is another camera.</summary>
    public static void OverlayPosition(Transform trans, Vector3 worldPos, Camera worldCam)
    {
        if (trans == null) return;
        var uiCam = UICamera.mainCamera;
        if (worldCam != null && uiCam != null && uiCam != worldCam)
        {
            worldPos = uiCam.ViewportToWorldPoint(worldCam.WorldToViewportPoint(worldPos));
        }
        var parent = trans.parent;
        var local = parent != null ? parent.InverseTransformPoint(worldPos) : worldPos;
        local.z = trans.localPosition.z;
        trans.localPosition = local;
    }
}
