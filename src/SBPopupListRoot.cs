using System.Collections.Generic;
using UnityEngine;
using Zenject;

[ExecuteInEditMode]
[AddComponentMenu("SB/UIPopup List Root")]
public class SBPopupListRoot : UIWidgetContainer
{
	public delegate void VoidDelegate();
	public delegate void SBMenuItemDelegate(SBMenuItem item);
	public delegate void SBMenuItemListDelegate(List<SBMenuItem> itemHistory);

	public enum OpenOn
	{
		ClickOrTap,
		RightClick,
		DoubleClick,
		Manual
	};

	public enum Position
	{
		Mouse,
		RightTop,
		RightBottom,
		LeftBottom,
		FitToRightBottom,
		LeftTop
	}

	public static SBPopupListRoot current ;

	public bool CreateNewPanel;
	public bool CreateNewParentPanel;
	public int DepthOfChildPanel = -1;
	public GameObject ParentPanelGo;
	public OpenOn openOn;

	public Position position;
	public int m_width = -1;
	public bool HideOnSelctingItem = true;

	/// <summary>
	/// A Vector3 is assigned to a Vector2; the z value is dropped.
	/// </summary>
	public Vector2 padding = new Vector3(4f, 4f);

	public string popUpListPrefabName = "";
	public string menuItemPrefabName = "";
	private string defaultPopUpListPrefabName = "UI Elements/PopUpList/PopUpList";
	private string PopUpListWithPanelPrefabName = "UI Elements/PopUpList/PopUpListWithPanel";
	
	public List<string> subItems = new List<string>();
	public List<object> subDatas = new List<object>();

	public UILabel valueLabel;

	public VoidDelegate onCancel;
	public VoidDelegate onPopup;

	public bool useParentWidthToChild;

	public SBMenuItemDelegate onSelectMenuItem;

	public SBMenuItemListDelegate onSelectMenuItemWithHistory;

	private GameObject createdParentPanelGo;

	[SerializeField]
	[Tooltip("Prefab for PopupList")]
	private GameObject _popupListPrefab;

	protected SBPopUpList_Factory PopupListPrefabFactory;
	
	public GameObject Child { get; private set; }
	public bool isOpen { get { return Child != null; } }
	public GameObject PopUpGO { get { return Child;} }

	public bool isColliderEnabled
	{
		get
		{
			Collider c = GetComponent<Collider>();
			if (c != null)
				return c.enabled;

			Collider2D c2 = GetComponent<Collider2D>();
			return c2 != null && c2.enabled;
		}
	}

	void OnClickItem(SBMenuItem item)
	{
		if (HideOnSelctingItem)
			Hide();

		if (onSelectMenuItem != null)
			onSelectMenuItem(item);
	}

	void OnClickItemWithHistory(List<SBMenuItem> itemHistory)
	{
		if (HideOnSelctingItem)
			Hide();

		if (onSelectMenuItemWithHistory != null)
			onSelectMenuItemWithHistory(itemHistory);
	}

	void OnCacnel()
	{
		Hide();

		if (onCancel != null)
			onCancel();
	}
	
	/// <summary>
	/// Source order: the injected factory prefab, then a named Resources prefab, then a list built
	/// from subItems; with none of these it returns null and Show does nothing.
	/// </summary>
	protected virtual GameObject CreatePopupList()
	{
		if (_popupListPrefab != null)
		{
			return PopupListPrefabFactory.Create(_popupListPrefab).gameObject;
		}
		// If you want to use your own custom popuplist prefab.
		else if (popUpListPrefabName != "") 
		{
			return GameObject.Instantiate (Resources.Load(popUpListPrefabName)) as GameObject;
		}
		// If you want to make popuplist easily by using subItems and subDatas.
		// How to make : Just call PopupList's 'addSubItem' and 'addSubData' functions. or add infos to subItems and subData.
		else if (subItems.Count != 0)
		{
			int popUpListWidth = GetComponent<UIWidget>().width;

			if (m_width > 0)
				popUpListWidth = m_width;

			// if the flag is set, creates a PopUpList with panel which can handle it's depth independently 
			var prefabPath = this.CreateNewPanel ? PopUpListWithPanelPrefabName : defaultPopUpListPrefabName;
			GameObject PopUpList = GameObject.Instantiate(Resources.Load<GameObject>(prefabPath)) ;

			Transform popUpBorder = PopUpList.transform.Find("border");
			UIWidget borderWidget = popUpBorder.GetComponent<UIWidget>();
			borderWidget.width = popUpListWidth;
			
			PopUpList.transform.Find("background").GetComponent<UIWidget>().width = popUpListWidth;
			
			SBPopUpList popUp = PopUpList.GetComponent <SBPopUpList> () ;		
		
			
			for ( int i = 0 ; i < subItems.Count ; i++ )
			{
				string subItem = subItems[i];
				GameObject goMenuItem = null;

				// The literal "SEPARATOR" in subItems becomes a separator instead of a menu item.
				if ( subItem == "SEPARATOR" )
				{
					goMenuItem = GameObject.Instantiate ( Resources.Load ( "UI Elements/PopUpList/Separator") ) as GameObject ;
				}

				else
				{
					goMenuItem = GameObject.Instantiate ( Resources.Load( menuItemPrefabName ) ) as GameObject ;
					
					if(goMenuItem.transform.Find("name") != null)
					{
						goMenuItem.transform.Find("name").GetComponent<UILabel>().text = subItem ;	
					}

					//for menu item (without drop down list)
					else if(goMenuItem.transform.Find("Text") != null)
					{
						goMenuItem.transform.Find("Text").GetComponent<UILabel>().text = subItem ;	
					}

					goMenuItem.name = subItem ;

					SBMenuItem_Style8 checkBox = goMenuItem.GetComponent<SBMenuItem_Style8>();

					if ( checkBox != null )
					{
						// valueLabel must be assigned whenever the item prefab has
						// SBMenuItem_Style8.
						checkBox.showIcon(valueLabel.text);
					}

					// subDatas is matched to subItems by index; a shorter subDatas list simply
					// leaves the later items without data.
					if(i < subDatas.Count)
						goMenuItem.GetComponent<SBMenuItem>().mData = subDatas[i];
				}

				goMenuItem.GetComponent<UIWidget>().width = popUpListWidth;
				popUp.addMenuItem ( goMenuItem ) ;
				
				
			}

			// [IMPORTHANT] if there are multiple panels in one prefab, set multiple depths
			if ( DepthOfChildPanel > 0 && PopUpList.GetComponentInChildren<UIPanel>() )
			{
				UIPanel[] AllPanelComps = PopUpList.GetComponentsInChildren<UIPanel>();

				foreach ( UIPanel panel in AllPanelComps )
				{
					// Keeps each panel's last digit as its relative order and puts it on top of
					// DepthOfChildPanel; for example, a base of 50 and panel depth 12 give 52.
					panel.depth = DepthOfChildPanel + panel.depth % 10 ;
				}
			}

			// [IMPORTANT] since related object hasn't been added to camera list yet, 
			// doesn't calculate flow layout object's width and doesn't arrange objects by using awake/OnEnable/Star
			// In this case, it needs to direct calling. (in this case story board's subtitle list or footnote list) // various cases..
			if (PopUpList.GetComponentInChildren<UIFlow>())
				PopUpList.GetComponentInChildren<UIFlow>().Reposition();

			if (PopUpList.transform.GetChild(0).GetComponentInChildren<UIFlow>())
				PopUpList.transform.GetChild(0).GetComponentInChildren<UIFlow>().Reposition();
			
			return PopUpList;
		}

		return null;
	}

	public void Show ( )
	{
		if (Child)
			return ;

        Child = CreatePopupList ( ) ;

		if ( !Child )
			return ;

		if ( onPopup != null )
			onPopup();

        var goWidget =   GetComponent<UIWidget>() ;

		// Parenting first makes localCorners and mWidth apply relative to this widget before the
		// list is moved to an overlay panel.
		Child.transform.SetParent ( this.transform ) ;

		SBPopUpList popUpList = Child.GetComponent<SBPopUpList>();
		if (useParentWidthToChild)
		{
			if (popUpList != null)
				popUpList.mWidth = goWidget.width;
		}
		else
		{
			if ( m_width > 0 && popUpList != null )
				popUpList.mWidth = m_width;
		}

		// Force the popup list to updat to it's internal setting or something that related with combination of popup list and anchor.
		if (popUpList != null)
			popUpList.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);

		// Change the position of popuplist by considering its width;
     	if ( position == Position.RightBottom )
    	{
            Child.transform.localPosition = goWidget.localCorners [3];
    	}
		else if ( position == Position.RightTop )
		{
            Child.transform.localPosition = goWidget.localCorners [2];
		}		
		else if ( position == Position.LeftBottom )
		{
            Child.transform.localPosition = goWidget.localCorners [0];
		}
		//use mouse position
		else if ( position == Position.Mouse )
		{
            // Places the list at the last touch point, then rounds to whole pixels.
            Child.transform.position = UICamera.lastWorldPosition;
            Child.transform.localPosition = new Vector3(Mathf.RoundToInt(Child.transform.localPosition.x),
                Mathf.RoundToInt(Child.transform.localPosition.y),
                Mathf.RoundToInt(Child.transform.localPosition.z));

        }
		else if ( position == Position.FitToRightBottom )
		{
            // Right-aligns the list with this widget's right edge; the +1 overlaps the one-pixel
            // border.
            Child.transform.localPosition = new Vector3(goWidget.localCorners[3].x - Child.GetComponent<SBPopUpList>().mWidth + 1,
			                                                goWidget.localCorners [3].y , 
			                                                goWidget.localCorners [3].z ) ;
		}
		else if ( position == Position.LeftTop)
		{
			UIFlow flowLayout = Child.GetComponentInChildren<UIFlow>();

			if(m_width > 0)
			{
				Child.transform.localPosition = new Vector3 ( goWidget.localCorners [1].x - m_width ,goWidget.localCorners [1].y , goWidget.localCorners [1].z );
			}
			else if(flowLayout != null)
			{
				Child.transform.localPosition = new Vector3 ( goWidget.localCorners [1].x - flowLayout.width ,goWidget.localCorners [1].y , goWidget.localCorners [1].z );
			}
			else
			Child.transform.localPosition = goWidget.localCorners [2];
		}

		// when createNewParentPanel is called, control depths by creating panel.
		// else let them have depth value based on parent widget with panel (depth % 10)
		// if havent set depth, it will have same depth with parent widget.
		if ( this.ParentPanelGo == null )
		{
			//this set the parent of popup list whose has lastly initialized
			ParentPanelGo = GameObject.Find ( "PanelForOverlay" ) ;
		}
		
		if ( ParentPanelGo != null )
		{
			//for popuplist with scroll view
			UIPanel goPanel = Child.GetComponent<UIPanel>();
			
			if(goPanel != null)
			{
					Child.transform.SetParent(ParentPanelGo.transform);

					// A list with its own panel is raised at least one depth above this widget's
					// panel so it draws on top.
					if ( goPanel.depth < goWidget.panel.depth + 1 )
					{
						goPanel.depth = goWidget.panel.depth  + 1 ;
					}
			}
			else
			{
				// if ParentPanel' depth is greater than this widget, it may need to create a panel to control depth.
				// if it doesn't create one, to popup list is on the top of the widget because popup list use 
				// parent's panel which has greater depth than this widget.
				if ( ParentPanelGo.GetComponent<UIPanel>().depth > goWidget.panel.depth )
				{
					Child.transform.SetParent ( ParentPanelGo.transform ) ;
				}
			}
		}
		
		Child.transform.localScale = Vector3.one ;
		
		popUpList = Child.GetComponent<SBPopUpList>() ;
		popUpList.onClickItem += OnClickItem ;
		popUpList.onClickItemWithHistory += OnClickItemWithHistory ;

		popUpList.onCancel += OnCacnel;
		popUpList.Parent = this.gameObject;

		// this for the case that popup list doesn't have it's own panel but, independant depth control is desired.
		// in earlier version, I put new panel at this position.
		// but it can't adapt to scroll view's function -- multiple panel issue
		// I just create new panel when initializing popup list widget.
		// but if it's still required to this way, use 'CreateNewParentPanel'
		if ( CreateNewParentPanel == true )
		{
			// The extra panel sits one below DepthOfChildPanel, or at 0 when that is not set, and
			// Hide destroys it together with the list.
			createdParentPanelGo = EmptyPanel.Instantiate(DepthOfChildPanel > 0 ? DepthOfChildPanel - 1 : 0);

			Child.transform.SetParent ( createdParentPanelGo.transform ) ;
		}
	}

	public void Hide ()
	{
		if ( Child != null )
		{
			Destroy ( Child ) ;
		}

		if ( createdParentPanelGo != null )
		{
			Destroy ( createdParentPanelGo ) ;
		}
	}
		
	void OnClick ()
	{
		// manualy open is only for foot note related controller..
        if ( openOn == OpenOn.DoubleClick || openOn == OpenOn.Manual )
            return ;

		// With RightClick, any touch except id -2 is ignored; NGUI uses -2 for the right mouse
		// button.
		if ( openOn == OpenOn.RightClick && UICamera.currentTouchID != -2 )
			return ;

		//nothing opened
		if ( Child == null )
    	{
            Show ();
    	}
		else
		{
            // The open list is destroyed immediately so that Show, which returns early while Child
            // is set, builds a fresh one.
            DestroyImmediate(Child);
			Show();
		}
	}
	

	
	
	// by zenject, list of factory can be called from here with 'Inject' method
	[Inject]
	public void Init(SBPopUpList_Factory sbPopupListPrefabFactory)
	{
		PopupListPrefabFactory = sbPopupListPrefabFactory;
	}
}
