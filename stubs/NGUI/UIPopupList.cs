// Stand-in for the NGUI asset's UIPopupList, written from the program's calls: a list of items with one chosen
// value; choosing another runs onChange with UIPopupList.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : UIWidgetContainer
{
    public static UIPopupList current;

    public List<string> items = new List<string>();
    public List<object> itemData = new List<object>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] private string mSelectedItem;

    public string value
    {
        get => mSelectedItem;
        set => Set(value, true);
    }

    public void Set(string value, bool notify = true)
    {
        if (mSelectedItem == value) return;
        mSelectedItem = value;
        if (!notify || mSelectedItem == null) return;
        var previous = current;
        current = this;
        try
        {
            EventDelegate.Execute(onChange);
        }
        finally
        {
            current = previous;
        }
    }

    public void Clear()
    {
        items.Clear();
        itemData.Clear();
    }

    public void AddItem(string text)
    {
        items.Add(text);
        itemData.Add(text);
    }
}
