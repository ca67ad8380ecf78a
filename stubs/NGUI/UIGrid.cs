// Stand-in for the NGUI asset's UIGrid, written from the program's calls: places its children in cells of
// cellWidth x cellHeight, maxPerLine to a row (or column), in child order.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out the grid's children in cells: Reposition runs at Start, and again on the next Update
/// after repositionNow is set to true. Each child is placed in a cell of cellWidth by cellHeight,
/// in child order, with a maxPerLine of 0 meaning one unbroken line. The children are then shifted
/// for any pivot other than top-left.
/// </summary>
public class UIGrid : UIWidgetContainer
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
        CellSnap,
    }

    public delegate void OnReposition();

    public Arrangement arrangement = Arrangement.Horizontal;
    public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive = true;
    public OnReposition onReposition;

    [System.NonSerialized] protected bool mReposition;

    public bool repositionNow
    {
        set
        {
            if (value)
            {
                mReposition = true;
                enabled = true;
            }
        }
    }

    /// <summary>The children that take a cell (the active ones unless hideInactive is off).</summary>
    public List<Transform> GetChildList()
    {
        var result = new List<Transform>();
        for (var i = 0; i < transform.childCount; i++)
        {
            var t = transform.GetChild(i);
            if (!hideInactive || t.gameObject.activeSelf) result.Add(t);
        }
        return result;
    }

    public Transform GetChild(int index)
    {
        var children = GetChildList();
        return index < children.Count ? children[index] : null;
    }

    protected virtual void Start()
    {
        Reposition();
    }

    protected virtual void Update()
    {
        if (mReposition) Reposition();
    }

    /// <summary>Puts each child in its cell: x grows to the right, y down from the grid's origin, then shifted by the pivot.</summary>
    public virtual void Reposition()
    {
        mReposition = false;
        var list = GetChildList();
        var x = 0;
        var y = 0;
        var maxX = 0;
        var maxY = 0;
        foreach (var t in list)
        {
            var z = t.localPosition.z;
            var pos = arrangement == Arrangement.CellSnap
                ? new Vector3(cellWidth > 0f ? Mathf.Round(t.localPosition.x / cellWidth) * cellWidth : t.localPosition.x,
                    cellHeight > 0f ? Mathf.Round(t.localPosition.y / cellHeight) * cellHeight : t.localPosition.y, z)
                : arrangement == Arrangement.Horizontal
                    ? new Vector3(cellWidth * x, -cellHeight * y, z)
                    : new Vector3(cellWidth * y, -cellHeight * x, z);
            t.localPosition = pos;
            maxX = Mathf.Max(maxX, x);
            maxY = Mathf.Max(maxY, y);
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }
        if (pivot != UIWidget.Pivot.TopLeft && arrangement != Arrangement.CellSnap)
        {
            var po = NGUIMath.GetPivotOffset(pivot);
            float fx, fy;
            if (arrangement == Arrangement.Horizontal)
            {
                fx = Mathf.Lerp(0f, maxX * cellWidth, po.x);
                fy = Mathf.Lerp(-maxY * cellHeight, 0f, po.y);
            }
            else
            {
                fx = Mathf.Lerp(0f, maxY * cellWidth, po.x);
                fy = Mathf.Lerp(-maxX * cellHeight, 0f, po.y);
            }
            foreach (var t in list)
            {
                var p = t.localPosition;
                t.localPosition = new Vector3(p.x - fx, p.y - fy, p.z);
            }
        }
        onReposition?.Invoke();
    }
}
