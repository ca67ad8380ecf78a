/*
 * Search field for the step list. Its keyword lives in the static SearchKeyword, so it outlives
 * any one instance and is restored when the field starts or is re-enabled. Each edit updates the
 * keyword, swaps the icon between "search" and "close", and raises the static OnChanged.
 * notifyChange is public, so other code can raise that same event. OnSelected, by contrast,
 * belongs to each instance.
 */
using PriviNex;
using System;
using UnityEngine;

public class StepList_SearchBox : MonoBehaviour
{
    #region Public Properties and Fields

    public static StepList_SearchBox Current = null;

    public static string SearchKeyword = "";

    #endregion

    public System.Action OnSelected;
    public static Action OnChanged;

    void OnChangeText()
    {
        SearchKeyword = uiInput.value;
        if (SearchKeyword.Length == 0)
        {
            deleteSprite.spriteName = "search";
        }
        else
        {
            deleteSprite.spriteName = "close";
        }

        notifyChange();
    }

    /// <summary>
    /// Raises OnChanged if any handler is attached; with none it does nothing.
    /// </summary>
    public static void notifyChange()
    {
        if (OnChanged != null)
        {
            OnChanged();
        }
    }

    private void OnclickDelete(GameObject obj)
    {
        // Focuses the field first, then clears it. Assigning value fires onChange, so the keyword
        // is emptied and OnChanged is raised.
        uiInput.isSelected = true;
        uiInput.value = "";
    }

    void HandleOnSelected()
    {
        if (OnSelected != null)
        {
            OnSelected();
        }
    }

    public void Search(string keyword)
    {
        if (uiInput != null)
        {
            // Set with notification fires onChange, so the keyword, the icon and OnChanged all
            // follow the new text.
            uiInput.Set(keyword);
        }
    }

    public void setFocus(bool isSetFocus = true)
    {
        if (isSetFocus)
        {
            uiInput.selectAllTextOnFocus = true;
            uiInput.isSelected = true;
        }
        else
        {
            uiInput.selectAllTextOnFocus = false;
            uiInput.isSelected = false;
        }
    }


    /// <summary>
    /// On first activation uiInput is still null, so Start restores the stored keyword; here it is
    /// restored on re-enable.
    /// </summary>
    void OnEnable()
    {
        Current = this;
        if (uiInput != null)
        {
            uiInput.Set(SearchKeyword, false);
        }

    }

    void Start()
    {
        Current = this;
        textLabel = transform.Find("text").GetComponent<UILabel>();
        uiInput = textLabel.GetComponent<UIInput>();
        deleteSprite = transform.Find("Delete").GetComponent<UISprite>();
        EventDelegate.Add(uiInput.onChange, OnChangeText);
        EventDelegate.Add(uiInput.onSelected, HandleOnSelected);
        // The false argument restores the stored keyword without firing onChange, so starting the
        // field does not raise OnChanged.
        uiInput.Set(SearchKeyword, false);

        deleteSprite.GetComponent<UIEventListener>().onClick += OnclickDelete;
    }

    #region Port to Stud.io

    private UIInput uiInput;
    private UILabel textLabel;
    private UISprite deleteSprite;

    #endregion
}
