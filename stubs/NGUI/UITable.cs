// Stand-in for the NGUI asset's UITable, written from the program's calls: places its children in a table of
// `columns` columns (0: one row), each cell as large as the widest/highest child of its column/row plus padding.
using System.Collections.Generic;
using UnityEngine;

public class UITable : UIWidgetContainer
{
    public enum Direction
    {
        Down,
        Up,
    }

    public delegate void OnReposition();

    public int columns;
    public Direction direction = Direction.Down;
    public Vector2 padding = Vector2.zero;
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

    protected virtual void Start()
    {
        Reposition();
    }

    protected virtual void LateUpdate()
    {
        // This stub stays enabled after repositioning and checks the flag every frame. NGUI's
        // UITable turns itself off after its LateUpdate, which is why repositionNow sets enabled
        // to true there.
        if (mReposition) Reposition();
    }

    public virtual void Reposition()
    {
        mReposition = false;
        var children = GetChildList();
        if (children.Count == 0) return;
        var cols = columns > 0 ? columns : children.Count;
        var rows = (children.Count + cols - 1) / cols;
        var bounds = new Bounds[children.Count];
        var colWidth = new float[cols];
        var rowHeight = new float[rows];
        for (var i = 0; i < children.Count; i++)
        {
            var b = NGUIMath.CalculateRelativeWidgetBounds(children[i], children[i]);
            var s = children[i].localScale;
            b.min = Vector3.Scale(b.min, s);
            b.max = Vector3.Scale(b.max, s);
            bounds[i] = b;
            colWidth[i % cols] = Mathf.Max(colWidth[i % cols], b.size.x);
            rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], b.size.y);
        }
        var y = 0f;
        for (var r = 0; r < rows; r++)
        {
            var x = 0f;
            for (var c = 0; c < cols; c++)
            {
                var i = r * cols + c;
                if (i >= children.Count) break;
                var b = bounds[i];
                var t = children[i];
                var px = x + padding.x - b.min.x;
                var py = direction == Direction.Down ? -y - padding.y - b.max.y : y + padding.y - b.min.y;
                t.localPosition = new Vector3(px, py, t.localPosition.z);
                x += colWidth[c] + padding.x * 2f;
            }
            y += rowHeight[r] + padding.y * 2f;
        }
        onReposition?.Invoke();
    }
}
