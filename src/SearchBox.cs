/*
 * Search field for the building palette. Each edit writes the text into the palette's
 * SearchKeyword and swaps the icon between "search" when empty and "close" otherwise. Clicking the
 * icon clears the field and keeps it focused. The palette is found lazily through
 * BuildingPalettePanel_Mono, and the static Current holds the last instance that was enabled or
 * started. While the field is selected and the palette is minimized, Update expands the palette.
 */
using PriviNex;
using UnityEngine;
using Zenject;

[AddComponentMenu("SB/Search Box")]
public class SearchBox : MonoBehaviour
{
    #region Public Properties and Fields

    public MonoBehaviour BuildingPalettePanel_Mono;

    IBuildingPalettePanel _buildingPalettePanel;

    public static SearchBox Current = null;

    #endregion

    IBuildingPalettePanel TargetBuildingPalettePanel
    {
        get
        {
            // The component is looked up on first use and cached; a null result is looked up again
            // on the next access.
            if (_buildingPalettePanel == null)
            {
                _buildingPalettePanel = BuildingPalettePanel_Mono.GetComponent<IBuildingPalettePanel>();
            }

            return _buildingPalettePanel;
        }
    }

    void OnChangeText()
	{        
        TargetBuildingPalettePanel.SearchKeyword = uiInput.value;
        // The icon follows the keyword as read back from the palette, not the raw input text.
        if (TargetBuildingPalettePanel.SearchKeyword.Length == 0) {
            deleteSprite.spriteName = "search";
			
		} else {
            deleteSprite.spriteName = "close";
        }

    }

	private void OnclickDelete(GameObject obj)
    {
		// Set("") fires onChange, which runs OnChangeText, so the palette keyword and the icon are
		// reset as well.
		uiInput.Set("");
        uiInput.isSelected = true;
	}


    public delegate void VoidDelegate();
    public VoidDelegate onSelected;
    void OnSelected()
    {
        if(onSelected != null) {
            onSelected();
        }
    }
    public void Search(string keyword)
    {
        if (uiInput != null) {
            uiInput.value = keyword;
        }
    }

    public void SearchAlternatives()
    {
        // Only the first selected part is used. Its description is turned into a keyword, and
        // assigning the value fires onChange, which runs the search.
        LDrawPart detailInfo = SelectionManager.Instance.SelectingList[0];
        uiInput.value = BrickPalette.GetAlternativeSearchKeyword(detailInfo.Model.Description);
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


    void OnEnable()
    {
        Current = this;
        // On the first enable, uiInput is still null because Start has not run yet, so the palette
        // keyword is restored only on later re-enables. The false argument restores the text
        // without firing onChange.
        if (uiInput != null) {
            uiInput.Set(TargetBuildingPalettePanel.SearchKeyword, false);
        }

    }

    void Start()
    {
        Current = this;
        textLabel = transform.Find("text").GetComponent<UILabel>();
        uiInput = textLabel.GetComponent<UIInput>();
        deleteSprite = transform.Find("Delete").GetComponent<UISprite>();
        EventDelegate.Add(uiInput.onChange, OnChangeText);
        EventDelegate.Add(uiInput.onSelected, OnSelected);

        deleteSprite.GetComponent<UIEventListener>().onClick += OnclickDelete;
        // Paired with the removal in OnDestroy.
        TargetBuildingPalettePanel.onCurrentBrickPaletteChanged += HandleActiveBuildingPaletteChanged;
    }

    void OnDestroy()
    {
        TargetBuildingPalettePanel.onCurrentBrickPaletteChanged -= HandleActiveBuildingPaletteChanged;
    }

    void HandleActiveBuildingPaletteChanged()
    {
        // Resets the placeholder whenever the active palette changes.
        uiInput.defaultText = "Search Parts...";
    }

    private void Update()
    {
        // Runs every frame, so focusing the field while the palette is minimized expands it.
        if (uiInput.isSelected && Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized)
        {
            BuildingPalettePanel.Current.expand();
        }

    }

    #region Port to Stud.io

    private UIInput uiInput;
    private UILabel textLabel;
    private UISprite deleteSprite;

    #endregion
}
