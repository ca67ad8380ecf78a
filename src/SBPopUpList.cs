/*
 * Popup list that owns a column of menu items under a FlowLayout, optionally inside a scroll view,
 * and relays their events. Start resolves the layout and scroll view, subscribes to UICamera
 * presses, then init wires each item's hover and click events, fits the list on screen and sizes
 * its border, background and shadow sprites. Hovering an item expands its submenu and collapses
 * its siblings. Clicks go out through onClickItem and onClickItemWithHistory, while a release on
 * an object with a different tag fires onCancel and destroys the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("SB/Popup List")]
public class SBPopUpList : MonoBehaviour
{
    public VoidDelegate onCancel;
    public SBMenuItemDelegate onClickItem;
    public SBMenuItemListDelegate onClickItemWithHistory;
	public int mWidth;
	public bool isPopUpSafetyOn;
	/// <summary>
	/// Index of the item to scroll into view after init; a negative value leaves the scroll
	/// position alone.
	/// </summary>
	public int initialScrollPosItemIndex = -1;

    private UIFlow mFlowLayout;

    private UIScrollView mScrollView;

    public delegate void VoidDelegate();
    public delegate void SBMenuItemDelegate(SBMenuItem menuItem);
    public delegate void SBMenuItemListDelegate(List<SBMenuItem> menuItem);

    private GameObject parent;
    public GameObject Parent
    {
        get { return parent;}
        set
        {parent = value;}
    }

    void OnClickItem(SBMenuItem item)
    {
        // Items with a submenu only open it; they are not forwarded as a selection.
        if (item.HasChild)
            return;

        if (onClickItem != null)
            onClickItem(item);
    }

    void OnClickItemWithHistory (List<SBMenuItem> itemHistory)
    {
        if (onClickItemWithHistory != null)
            onClickItemWithHistory(itemHistory);
    }

    void OnHoverItem ( SBMenuItem item , bool isOver )
    {
        if (isOver == false )
            return ;

        Expand ( item ) ;
    }

    void OnPress ( GameObject obj , bool isPress )
    {
        // Only releases count; items added through addMenuItem carry this popup's tag, so presses
        // on them do not cancel.
        if ( !isPress && obj.tag != this.gameObject.tag )
        {
            if ( onCancel != null )
                onCancel () ;

            Destroy ( this.gameObject ) ;
        }
    }

    public void clear ()
    {
        // Resolves the layout first when Start has not run yet, then removes every item under it.
        if ( mFlowLayout == null )
            getComponents () ;

        NGUITools.DestroyChildren ( mFlowLayout.transform ) ;
    }

    public void addMenuItem ( GameObject obj )
    {
        if ( mFlowLayout == null )
            getComponents () ;

        // Without a FlowLayout the object is left unparented but is still scaled and tagged.
        if( mFlowLayout == null )
            Debug.LogError("Please, check the position of FlowLayout.");

        else
            obj.transform.SetParent ( mFlowLayout.transform ) ;

        obj.transform.localScale = Vector3.one ;
        obj.tag = this.gameObject.tag;
    }

    public List<Transform> GetMenuItems ()
    {
        // No lookup happens here, so mFlowLayout must already be resolved by Start, clear or
        // addMenuItem.
        return mFlowLayout.GetChildList () ;
    }

    void Expand ( SBMenuItem item )
    {
        bool isFound = false ;

        Transform menuItems = mFlowLayout.transform ;

        for ( int i = 0 ; i < menuItems.childCount ; i++ )
        {
            SBMenuItem subItem = menuItems.GetChild ( i ).GetComponent<SBMenuItem>() ;

            // Only an item that is not already expanding opens its submenu; siblings are hidden
            // only when that happened, so hovering an expanding item changes nothing.
            if ( subItem != null && item == subItem && subItem.isExpandingChild == false )
            {
                subItem.ShowChild () ;
                isFound = true ;
                break;
            }
        }

        if ( isFound == true )
        {
            for ( int i = 0 ; i < menuItems.childCount ; i++ )
            {
                SBMenuItem subItem = menuItems.GetChild ( i ).GetComponent<SBMenuItem>() ;

                if ( subItem != null && item != subItem )
                {
                    subItem.HideChild () ;
                }
            }
        }
    }

	int getAdjustedHeightOfPopUp(int height, out int yPos)
	{
		// Returns 0 without a Camera_UI object. yTop is measured from the screen center; e.g. on
		// an 800-high screen, height 400 and yTop -100 give -500, below -400, so the height
		// shrinks to 400 - (200 + 100) = 100.
		yPos = 0;
		int adjustedHeight = height;
		Vector3 pos = this.transform.position;

		if ( GameObject.Find ( "Camera_UI" ) == null )
		{
			return 0;
		}


		float yTop = GameObject.Find ( "Camera_UI" ).transform.GetComponent<Camera>().WorldToScreenPoint ( pos ).y;

		yTop = yTop - Screen.height/2;

		if ( yTop > Screen.height /2 )
		{
			adjustedHeight = adjustedHeight - ((int)yTop - height/2);
			yPos = Screen.height/2;
		}

		if ( yTop - (height) < -Screen.height /2 )
		{
			adjustedHeight = adjustedHeight - (height/2 - ((int)yTop));
		}

		return adjustedHeight;
	}

	public void init()
    {
		if(mScrollView != null)
		{
			isPopUpSafetyOn = true;
		}

		int itemAbsHeight = 0;

        Transform menuItems = mFlowLayout.transform;

        for ( int i = 0 ; i < menuItems.childCount ; i++ )
        {
            // Sum of every child's widget height, so each child needs a UIWidget.
            itemAbsHeight += menuItems.GetChild(i).GetComponent<UIWidget>().height;

            SBMenuItem popUpItem = menuItems.GetChild(i).GetComponent<SBMenuItem>();

            if (popUpItem != null)
            {
                popUpItem.onHoverItem += OnHoverItem;
                popUpItem.onClickItem += OnClickItem;
                popUpItem.onClickItemWithHistory += OnClickItemWithHistory;
            }
        }

		// the position of popup list is pinned to the Mouse position.
		// if the Height of popup list is taller than the screen height, adjust it.
		Vector3 pos = UICamera.mainCamera.WorldToScreenPoint ( transform.position ) ;

		// Clamps the height to the screen with 30 units margin at each end, e.g. 900 of items on
		// an 800 screen becomes 740 with the top at 770; otherwise a list reaching below 10 is
		// pushed up, so height 200 from pos.y 100 moves the top to 210.
		if ( itemAbsHeight  > Screen.height - 60 )
		{
			itemAbsHeight = Screen.height - 60;
			pos.y = Screen.height - 30 ;
		}

		else if ( pos.y - itemAbsHeight < 10 )
		{
			pos.y = itemAbsHeight + 10 ;
		}

		// Keeps the right edge 10 units inside the screen.
		if ( pos.x + mFlowLayout.width > Screen.width - 10 )
		{
			pos.x = Screen.width - mFlowLayout.width- 10;
		}

		pos = UICamera.mainCamera.ScreenToWorldPoint ( pos ) ;
		transform.position = pos ;
		pos = transform.localPosition ;
		// Snaps the local position to whole units after converting back from screen space.
		transform.localPosition = new Vector3 ( Mathf.RoundToInt ( pos.x ) , Mathf.RoundToInt ( pos.y ) , Mathf.RoundToInt ( pos.z ) ) ;

		// if the data is wrong, the child count can be less than 2.(prefab has at least 3 childs)
		if ( transform.childCount > 2 )
		{
			GameObject borderSprite = ( transform.Find ( "border" ) != null ) ? transform.Find ( "border" ).gameObject : null ;
			GameObject backgroundSprite = transform.Find ( "background" ).gameObject ;
			GameObject dropShadowSprite = transform.Find ( "shadow" ).gameObject ;

			//scroll view has panel for scorll bar delete, so border sprite is under 'OverlayPanelForScrollBar' panel
			if(borderSprite == null)
			{
				// In the scroll view layout the border lives under OverlayPanelForScrollBar.
				borderSprite = transform.Find("OverlayPanelForScrollBar").Find("border").gameObject;
			}

			int PopUpWidth = borderSprite.GetComponent<UISprite>().width;

			// A nonzero mWidth overrides the border's own width for all three sprites.
			if( mWidth != 0)
				PopUpWidth = mWidth;

			if ( borderSprite != null )
			{
				// Sprites are made 2 taller than the items; an empty list hides them.
				if ( itemAbsHeight != 0 )
				{
					borderSprite.SetActive ( true ) ;
					borderSprite.GetComponent<UISprite>().height = itemAbsHeight + 2 ;
					borderSprite.GetComponent<UISprite>().width = PopUpWidth;
				}
				else
				{
					borderSprite.SetActive ( false ) ;
				}
			}

			if ( backgroundSprite != null )
			{
				if ( itemAbsHeight != 0 )
				{
					backgroundSprite.SetActive ( true ) ;
					backgroundSprite.GetComponent<UISprite>().height = itemAbsHeight + 2 ;
					backgroundSprite.GetComponent<UISprite>().width = PopUpWidth;
				}
				else
				{
					backgroundSprite.SetActive ( false ) ;
				}
			}

			if ( dropShadowSprite != null )
			{
				if ( itemAbsHeight != 0 )
				{
					dropShadowSprite.SetActive ( true ) ;
					dropShadowSprite.GetComponent<UISprite>().height = itemAbsHeight + 2 ;
					dropShadowSprite.GetComponent<UISprite>().width = PopUpWidth;
				}
				else
				{
					dropShadowSprite.SetActive ( false ) ;
				}
			}

			if ( mFlowLayout != null )
				mFlowLayout.Reposition () ;

			// the position of scroll bar when popup is created.
			// indexOfInitialScrollPos can be set from other twin scripts.
			if (initialScrollPosItemIndex >= 0)
			{
				// Started from init so the scroll bar is set one frame later, after layout and
				// scroll bars have updated.
				StartCoroutine(SetInitialScrollPosition_CO());
			}
		}
    }

	IEnumerator SetInitialScrollPosition_CO() {
		
		yield return null;

		if (mScrollView != null)
			mScrollView.UpdateScrollbars(true);

		var backgroundSprite = transform.Find("background").gameObject;
		var container = mFlowLayout.transform;
		var adjustableHeight = backgroundSprite.GetComponent<UIWidget>().height;

		var popup = transform.Find("Scroll View");
		if (backgroundSprite != null && popup != null)
		{
			var myScrollView = popup.GetComponentInChildren<UIScrollView>();

			if (popup.GetComponent<UIPanel>() != null && myScrollView != null)
			{
				UIScrollBar scrollBar = myScrollView.verticalScrollBar as UIScrollBar;

				// E.g. 20 items give 24*20 - 1 + 4 = 483; nothing is scrolled unless this exceeds
				// the background height.
				int totalHeight = 24 * container.childCount - 1 + 4;
										
				if (totalHeight > adjustableHeight)
				{
					// With a 240 background, 240/24 = 10 rows fit; index 15 gives a step of
					// 24/(483-240) ≈ 0.099 and a position of (15-10+1+5)*0.099 ≈ 1.09, clamped to
					// 1, while an index within the first 10 rows sets 0.
					int initialNumOfAvailableItems = Mathf.FloorToInt(adjustableHeight / 24);
					if (initialScrollPosItemIndex + 1 > initialNumOfAvailableItems)
					{
						float fillPos = 24f / (totalHeight - adjustableHeight);
						float normalizedScrollBarPos = (initialScrollPosItemIndex - initialNumOfAvailableItems + 1 + initialNumOfAvailableItems / 2) * fillPos;

						if (normalizedScrollBarPos > 1f)
							normalizedScrollBarPos = 1f;
						else if (normalizedScrollBarPos < 0f)
							normalizedScrollBarPos = 0f;
						
						scrollBar.Set(normalizedScrollBarPos, true);  // set immediately
					
					}
					else
						scrollBar.Set(0, true);
				}
			}
		}
	}

    void getComponents()
    {
		// With a Scroll View child the FlowLayout is looked for under the scroll view; otherwise
		// directly under this object.
		Transform temp = this.transform.Find ( "Scroll View" );

		if ( temp != null )
		{
			mScrollView = temp.GetComponent<UIScrollView>();
		}

		if ( mScrollView != null )
		{
			temp = mScrollView.transform.Find ( "FlowLayout" ) ;

			if ( temp != null )
			{
				mFlowLayout = temp.GetComponent<UIFlow>() ;
			}
		}

		else
		{
	    	temp = this.transform.Find ( "FlowLayout" ) ;

			if ( temp != null )
			{
				mFlowLayout = temp.GetComponent<UIFlow>() ;
			}
		}
	}

	void initEventHandler()
    {
        UICamera.onPress += OnPress;
    }

    void Start()
    {
        // Order matters: init reads mFlowLayout and mScrollView, which getComponents sets.
        getComponents ();

        initEventHandler ();

        init() ;

        // Adds the PopUpList tag to UICamera's filter list; OnDestroy removes it again along with
        // the press handler.
        UICamera.filterEventNotifyByTag.Add ( "PopUpList" ) ;
    }

    void OnDestroy ()
    {
        UICamera.onPress -= OnPress ;

        UICamera.filterEventNotifyByTag.Remove ( "PopUpList" ) ;
    }
}
