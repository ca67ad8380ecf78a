/*
 * Turns popup menu selections into ReferenceImageSizeUnit values by parsing each chosen item's
 * GameObject name, and sets the dropdown label on request.
 */
using System;
using UnityEngine;
using Studio.DataModel.Preferences.DataTypes;

public class BrickInfo_ReferenceImage_SizeUnit : MonoBehaviour
{

    [SerializeField] private SBPopupListRoot _popup;
    [SerializeField] private DropDownList _dropDown;

    public event Action<ReferenceImageSizeUnit> SelectionChanged;

    private void OnSelectMenuItem(SBMenuItem menuItem)
    {
        // Enum.Parse throws unless the item name exactly matches an enum member name.
        SelectionChanged?.Invoke(Enum.Parse<ReferenceImageSizeUnit>(menuItem.name));
    }

    private void Awake()
    {
        _popup.onSelectMenuItem += OnSelectMenuItem;
    }

    public void SetInitialText(string text)
    {
        _dropDown.SetText(text);
    }
}
