/*
 * Collapses a panel to its title's height and expands it to a stored original height, hiding the
 * container object while collapsed. Start applies the inspector's isCollapsed value and hooks an
 * optional click listener. updateOriginalHeight measures title plus container to keep the expanded
 * height current, and collapse and expand act only when the state changes.
 */
using UnityEngine;

public class CollapsableWidget : MonoBehaviour
{
    public delegate void VoidDelegator(bool state);
    public VoidDelegator onFinishTween = null;
	public int originalHeight = 0;
	public GameObject goTitle = null;
	public GameObject goContainer = null;

	public UISprite m_sprite = null;
	public string m_SpriteCollapsedName;
	public string m_SpriteExpandingName;

	public UIEventListener eventListener = null;

	public int Margin_Bottom;

	public bool isCollapsed = false;


	// Use this for initialization
	void Start()
    {
		//address "collapsible" control
        if (isCollapsed)
        {
            gameObject.GetComponent<UIWidget>().height = goTitle.transform.GetComponent<UIWidget>().height;
            goContainer.SetActive(false);
        }
        else
        {
            gameObject.GetComponent<UIWidget>().height = originalHeight;
                
        }


        if (null != eventListener)
        {
            eventListener.onClick += OnClickCollapseButton;
        }

    }




    /// <summary>
    /// Toggles the state, then passes the new isCollapsed value to onFinishTween straight away.
    /// </summary>
    public void OnClickCollapseButton(GameObject obj)
    {
        CollapseNExpansion();
        if (onFinishTween != null)
        {
            onFinishTween(isCollapsed);
        }
            
    }


    public void CollapseNExpansion()
    {
        if (isCollapsed == false)
        {
            gameObject.GetComponent<UIWidget>().height = goTitle.transform.GetComponent<UIWidget>().height;
            isCollapsed = true;
            goContainer.SetActive(false);
            if (null != m_sprite)
            {
                m_sprite.spriteName = m_SpriteCollapsedName;
            }
        }
        else
        {
            gameObject.GetComponent<UIWidget>().height = originalHeight;
            isCollapsed = false;
            goContainer.SetActive(true);
            if (null != m_sprite)
            {
                m_sprite.spriteName = m_SpriteExpandingName;
            }
            


        }
    }

    /// <summary>
    /// The container counts only when it has a CollapsableWidget_Container. For example, a 20-high
    /// title, a container reporting 100 and a Margin_Bottom of 5 give an originalHeight of 125,
    /// which is applied at once only while expanded.
    /// </summary>
    public void updateOriginalHeight()
    {
        int totalHeight = 0;

        totalHeight += goTitle.GetComponent<UIWidget>().height;

        if (goContainer.GetComponent<CollapsableWidget_Container>() != null)
        {
            totalHeight += goContainer.GetComponent<CollapsableWidget_Container>().getHeight();
        }
        //else do nothing

        ChangeOriginalHeight(totalHeight);
        return;

    }

    /*the name of function must be ChangeOriginalHeight(int desiredValue) 
    refer to  ClusterSBButton.cs
 	refer to   BuildPanelController.cs */
    public void ChangeOriginalHeight(int desiredValue)
    {
        originalHeight = desiredValue + Margin_Bottom;
        if (isCollapsed == false)
        {
            gameObject.GetComponent<UIWidget>().height = originalHeight;
        }
    }


 
    /// <summary>
    /// collapse and expand do nothing when the panel is already in the requested state, so repeated
    /// calls never flip it back.
    /// </summary>
    public void collapse()
    {
        if (isCollapsed == true)
        {
            //do nothing
            return;
        }
        else
        {
            CollapseNExpansion();
        }
    }

    public void expand()
    {
        if (isCollapsed == false)
        {
            //do nothing
            return;
        }
        else
        {
            CollapseNExpansion();
        }
    }


}
