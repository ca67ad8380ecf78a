using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A flow layout for NGUI widgets: lays its active children out one after another (left to right
/// or top to bottom), wrapping to a new line when maxLineLength is reached, and keeps the size the
/// laid-out children take in width and height. Children are measured by their UIWidget size.
/// </summary>
[AddComponentMenu("SB/UI Flow")]
public class UIFlow : UIWidgetContainer
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public enum Sorting
    {
        None,
        Alphabetic,
        Horizontal,
        Vertical,
        Custom,
    }

    public Arrangement arrangement = Arrangement.Horizontal;

    public Sorting sorting = Sorting.None;

    /// <summary>
    /// Used when sorting is Custom.
    /// </summary>
    public Comparison<Transform> onCustomSort;

    /// <summary>
    /// Space between children and between lines, in pixels.
    /// </summary>
    public Vector2 padding = Vector2.zero;

    /// <summary>
    /// The length of a line (in the arrangement's direction) after which the next child starts a
    /// new line; 0 means one line.
    /// </summary>
    public int maxLineLength = 0;

    public bool hideInactive = true;

    /// <summary>
    /// Set to lay the children out on the next update.
    /// </summary>
    public bool repositionNow = false;

    /// <summary>
    /// The width of the laid-out children, in pixels, as of the last Reposition.
    /// </summary>
    public int width { get; private set; }

    /// <summary>
    /// The height of the laid-out children, in pixels, as of the last Reposition.
    /// </summary>
    public int height { get; private set; }

    /// <summary>
    /// The children to lay out, sorted as sorting says.
    /// </summary>
    public List<Transform> GetChildList()
    {
        var list = new List<Transform>();
        for (var i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            if (!hideInactive || child.gameObject.activeSelf)
            {
                list.Add(child);
            }
        }

        switch (sorting)
        {
            case Sorting.Alphabetic:
                list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
                break;
            case Sorting.Horizontal:
                list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
                break;
            case Sorting.Vertical:
                list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
                break;
            case Sorting.Custom:
                if (onCustomSort != null)
                {
                    list.Sort(onCustomSort);
                }
                break;
        }
        return list;
    }

    public void AddChild(Transform child)
    {
        if (child == null)
        {
            return;
        }

        child.SetParent(transform);
        repositionNow = true;
    }

    public bool RemoveChild(Transform child)
    {
        if (child == null || child.parent != transform)
        {
            return false;
        }

        child.SetParent(null);
        repositionNow = true;
        return true;
    }

    /// <summary>
    /// Lays the children out from the top-left corner (y grows downwards, as in NGUI) and updates
    /// width and height.
    /// </summary>
    public void Reposition()
    {
        repositionNow = false;

        var children = GetChildList();
        float lineOffset = 0f;
        float lineThickness = 0f;
        float position = 0f;
        float maxWidth = 0f;
        float maxHeight = 0f;

        foreach (var child in children)
        {
            var size = GetSize(child);
            var along = arrangement == Arrangement.Horizontal ? size.x : size.y;
            var across = arrangement == Arrangement.Horizontal ? size.y : size.x;

            if (maxLineLength > 0 && position > 0f && position + along > maxLineLength)
            {
                lineOffset += lineThickness + (arrangement == Arrangement.Horizontal ? padding.y : padding.x);
                position = 0f;
                lineThickness = 0f;
            }

            var z = child.localPosition.z;
            if (arrangement == Arrangement.Horizontal)
            {
                child.localPosition = new Vector3(position, -lineOffset, z);
                maxWidth = Mathf.Max(maxWidth, position + along);
                maxHeight = Mathf.Max(maxHeight, lineOffset + across);
            }
            else
            {
                child.localPosition = new Vector3(lineOffset, -position, z);
                maxHeight = Mathf.Max(maxHeight, position + along);
                maxWidth = Mathf.Max(maxWidth, lineOffset + across);
            }

            position += along + (arrangement == Arrangement.Horizontal ? padding.x : padding.y);
            lineThickness = Mathf.Max(lineThickness, across);
        }

        width = Mathf.RoundToInt(maxWidth);
        height = Mathf.RoundToInt(maxHeight);
    }

    void Start()
    {
        Reposition();
    }

    void Update()
    {
        if (repositionNow)
        {
            Reposition();
        }
    }

    private static Vector2 GetSize(Transform child)
    {
        var widget = child.GetComponent<UIWidget>();
        if (widget != null)
        {
            return new Vector2(widget.width, widget.height);
        }

        var bounds = NGUIMath.CalculateRelativeWidgetBounds(child, child);
        return new Vector2(bounds.size.x, bounds.size.y);
    }
}
