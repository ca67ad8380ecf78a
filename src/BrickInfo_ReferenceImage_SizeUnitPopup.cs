/*
 * Builds the size-unit popup on Start, making one menu item for each ReferenceImageSizeUnit value
 * and checkmarking the unit currently stored in preferences. The background, border and items are
 * all sized to the popup width. Each item's GameObject name is its enum member name, which matches
 * the name parsing in BrickInfo_ReferenceImage_SizeUnit. The enclosing panel's depth is raised
 * while the popup exists, and OnDestroy sets it back.
 */
using System.Collections.Generic;
using UnityEngine;
using Studio.Application.Preferences;
using Studio.DataModel.Preferences.DataTypes;
using Zenject;

public class BrickInfo_ReferenceImage_SizeUnitPopup : MonoBehaviour
{
    [SerializeField] SBPopUpList _popUpList;
    [SerializeField] UIFlow _flowLayout;
    [SerializeField] Transform _trsBackGnd;
    [SerializeField] Transform _trsBorder;
    [SerializeField] SBMenuItem_Style1 _menuItemPrefab;

    private List<ReferenceImageSizeUnit> _optionList = new List<ReferenceImageSizeUnit>();
    private UIPanel _uiPanel;
    private IReferenceImagePreferences _referenceImagePreferences;

    private void Start()
    {
        // The injected preferences must already be set here, because CreateMenuItems reads them.
        _uiPanel = GetComponentInParent<UIPanel>();
        Init();
    }

    void Init()
    {
        ReferenceImageSizeUnit[] units = (ReferenceImageSizeUnit[])System.Enum.GetValues(typeof(ReferenceImageSizeUnit));
        _optionList = new List<ReferenceImageSizeUnit>(units);
        _trsBackGnd.GetComponent<UISprite>().width = _popUpList.mWidth;
        _trsBorder.GetComponent<UISprite>().width = _popUpList.mWidth;
        CreateMenuItems(_optionList, _popUpList.mWidth);
        // Depth 13 is held while the popup lives, and OnDestroy restores 11, so the two values
        // belong together.
        _uiPanel.depth = 13;
    }

    void CreateMenuItems(List<ReferenceImageSizeUnit> optionList, int width)
    {
        foreach (var unit in optionList)
        {
            // The current unit decides which single item receives the checkmark.
            var currentSnappingType = _referenceImagePreferences.SizeUnit.Value;

            SBMenuItem_Style1 menuItemComponent = Instantiate(_menuItemPrefab);
            menuItemComponent.OriginalText = unit.UnitString();

            if (unit.Equals(currentSnappingType))
            {
                menuItemComponent.showIcon(true, "checkmark_white");
            }
            else
            {
                menuItemComponent.showIcon(false, null);
            }
            menuItemComponent.showIndicator(false);
                
            // The item is named with the enum member name, not the display string, so a selection
            // can be parsed back into the enum.
            menuItemComponent.name = unit.ToString();
            menuItemComponent.transform.Find("name").GetComponent<UILabel>().text = menuItemComponent.OriginalText;
            menuItemComponent.GetComponent<UIWidget>().width = width;
            menuItemComponent.GetComponent<UIWidget>().depth = 250;
            _popUpList.addMenuItem(menuItemComponent.gameObject);
            _flowLayout.Reposition();
        }
        // Initialized once, after all items have been added.
        _popUpList.init();
    }

    void OnDestroy()
    {
        _uiPanel.depth = 11; //set default depth.
    }

    [Inject]
    public void Init(IReferenceImagePreferences referenceImagePreferences)
    {
        _referenceImagePreferences = referenceImagePreferences;
    }
}
