/*
 * Runs a window-style menu bar over its direct children. Pressing and releasing a child that has a
 * popup list opens it if closed and closes everything if open. Once a menu is open, hovering over
 * another child switches to that menu, and a press on nothing or on the object named UI Root
 * closes all menus. Choosing a popup item passes its OriginalText to MenuHandler, or to
 * Ins_MenuHandler if MenuHandler is absent.
 */
using UnityEngine;

public class MenubarForWindow : MonoBehaviour 
{
	public static MenubarForWindow Current;
	/// <summary>
	/// True while the bar is in open mode, in which hovering over a title moves the open menu to
	/// it.
	/// </summary>
	bool isMenuEllapsed = false;

	void OnMenuItemSelected(SBMenuItem item)
	{
		if (MenuHandler.Current != null)
			MenuHandler.Current.handleMenuSelection(item.OriginalText, null, true);
        else if(Ins_MenuHandler.Current != null)
        {
            Ins_MenuHandler.Current.handleMenuSelection(item.OriginalText, null, true);
        }
        // Clears open mode even when neither handler exists; the popups themselves are not hidden
        // here.
        isMenuEllapsed = false;
	}

    void Start()
    {
        // Subscribes to presses anywhere in the UI. OnDestroy removes the handler so the global
        // event stops reaching this object.
        UICamera.onPress += OnMousePressed;

        for (int i = 0; i < this.transform.childCount; ++i)
        {
            UIEventListener eventListener = this.transform.GetChild(i).GetComponent<UIEventListener>();
            if (eventListener != null)
            {
                eventListener.onPress = OnMenuPressed;
                eventListener.onHover = OnMenuHovered;
            }

            SBPopupListRoot lePopupListRoot = this.transform.GetChild(i).GetComponent<SBPopupListRoot>();
            if (lePopupListRoot != null)
            {
                lePopupListRoot.onSelectMenuItem = OnMenuItemSelected;
            }
        }
        Current = this;
    }

    void OnDestroy()
    {
        UICamera.onPress -= OnMousePressed;
    }

    void OnMenuHovered(GameObject obj, bool isOver)
    {
        // isOver is not checked, so leaving a title also calls Expand. Expand only shows a closed
        // popup root, so for a title that is already open nothing changes.
        if (isMenuEllapsed == false)
        {
            return;
        }

        Expand(obj);
    }

    void OnMousePressed(GameObject obj, bool isPressed)
    {
        if (obj == null)
        {
            Collapse();
        }
        else if (obj.name == "UI Root")
        {
            Collapse();
        }
    }

    void OnMenuPressed(GameObject obj, bool isPressed)
    {
        // Acts on release only, so a full click toggles the menu once.
        if (isPressed)
        {
            return;
        }

        SBPopupListRoot popupListRoot = obj.GetComponent<SBPopupListRoot>();
        if (popupListRoot != null)
        {
            if (popupListRoot.isOpen == false)
            {
                Expand(obj);
            }
            else
            {
                Collapse();
            }
        }
        else
        {
            Collapse();
        }
    }

    void Expand(GameObject go)
    {
        isMenuEllapsed = true;

        // Only the first child that matches go and is closed gets shown. If go is already open or
        // has no popup list, the other menus stay as they are, though open mode is still switched
        // on.
        bool isExpand = false;
        for (int i = 0; i < this.transform.childCount; ++i)
        {
            SBPopupListRoot popupListRoot = this.transform.GetChild(i).GetComponent<SBPopupListRoot>();
            if (popupListRoot != null)
            {
                if (go == popupListRoot.gameObject &&
                    popupListRoot.isOpen == false)
                {
                    popupListRoot.Show();
                    isExpand = true;
                    break;
                }
            }
        }

        if (isExpand)
        {
            for (int i = 0; i < this.transform.childCount; ++i)
            {
                SBPopupListRoot otherPopupListRoot = this.transform.GetChild(i).GetComponent<SBPopupListRoot>();
                if (otherPopupListRoot != null)
                {
                    if (go != otherPopupListRoot.gameObject)
                    {
                        otherPopupListRoot.Hide();
                    }
                }
            }
        }
    }

    void Collapse()
    {
        isMenuEllapsed = false;

        for (int i = 0; i < this.transform.childCount; ++i)
        {
            SBPopupListRoot popupListRoot = this.transform.GetChild(i).GetComponent<SBPopupListRoot>();
            if (popupListRoot != null)
            {
                popupListRoot.Hide();
            }
        }
    }
}
