using System.Collections.Generic;
using UnityEngine;
using Zenject;

/// <summary>
/// Lists each font family from the injected font manager, with each name drawn in that family's own
/// font.
/// </summary>
public class Ins_FontFamily_PopUp : MonoBehaviour {

	private SBPopUpList popUpList = null;
	private UIFlow flowLayout = null;
	private Transform trsBackGnd = null;
	private Transform trsBorder = null;
	private UIPanel uiPanel = null;

	//current setting value
	private string m_currentValue = "";
	public GameObject m_menuItemPrefab;

    Ins_FontManager _fontManager;
    /// <summary>
    /// Zenject must inject before Start, since createMenuItems reads _fontManager.
    /// </summary>
    [Inject]
    public void Init(Ins_FontManager fontManager)
    {
        _fontManager = fontManager;
    }

    void Start()
	{
		init();
		GameObject panelForOverlayDepth1 = GameObject.Find ("PanelForOverlayDepth1");
		if (panelForOverlayDepth1 != null) 
		{
			transform.SetParent(panelForOverlayDepth1.transform);
		}
	}

	private void getComponents()
	{
		popUpList = this.transform.GetComponent<SBPopUpList>();

		Transform transform = this.transform.Find("Scroll View");
		flowLayout = transform.Find ("FlowLayout").GetComponent<UIFlow>(); 
		trsBackGnd = this.transform.Find("background");
		trsBorder = this.transform.Find("border");

		SBPopupListRoot listRoot = this.transform.parent.GetComponent<SBPopupListRoot>();
		if (listRoot.valueLabel != null)
		{
			m_currentValue = listRoot.valueLabel.text;
		}		
	}
	public void init()
	{
		getComponents();

        // There is a width value from the editor, and it is different
        //  from the width of active menu item(e.x : checkmark icon), so
        //  we need to apply same width value from the editor.
		trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;
		createMenuItems(popUpList.mWidth);
	}
	void createMenuItems(int width)
	{
        GameObject item = null;

        // Get each font family to build its menu items.
        List<string> fontFamilyList = _fontManager.FontFamilyList;
        // The sample text that we'll use for each family needs to be in pixels (not points)
        // because the pre-existing UITextAutofitConfigurator only handles pixels.
        int fontSize = Ins_FontManager.ConvertFontSizePointsToPixels(10f);
        for (int i = 0; (i < fontFamilyList.Count); ++i)
        {
            string fontFamily = fontFamilyList[i];

            // Get the best font style for this family. We use this for displaying the sample text.
            FontStyle fontStyle = _fontManager.GetFirstFontStyle(fontFamily) ;

            item = Instantiate(m_menuItemPrefab);
            var menuItem = item.GetComponent<Ins_FontFamily_MenuItem_Style>();

            // Get the sample label. It will be editted to reflect the fontFamily/fontStyle.
            UILabel nameLabel = item.transform.Find("name").GetComponent<UILabel>();
            // The font is swapped before the text and style are set so the label renders in the
            // chosen family.
            _fontManager.ChangeFontForLabel(nameLabel, fontFamily, fontStyle, fontSize);
            nameLabel.text = fontFamily;
            nameLabel.fontStyle = fontStyle;
            // Get the text for the current menu item (i.e. each distinct font style family).
            string text = fontFamily;

			//set all value
			menuItem.OriginalText = text;
			menuItem.mValue = text;
			item.name = text;

			// Discern if the current menu item is actually the same
			// as the value of the text in the pop-up right now (i.e. was item selected at one point).
			if (text.Equals(m_currentValue))
			{
				menuItem.showIcon(true);
			}
			else
			{
				menuItem.showIcon(false);
			}

			item.GetComponent<UIWidget>().width = width;
			item.GetComponent<UIWidget>().depth = 250;

			popUpList.addMenuItem(item);
			flowLayout.Reposition();
		}

		popUpList.init();
	}

	void OnDestroy()
	{
	}
}
