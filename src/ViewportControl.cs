    /*
     * Forwards clicks on the child "add" and "delete" buttons to the onClickAdd and onClickDelete
     * delegates. In Start it removes any button whose IsEnable setter was set to false, so those
     * setters take effect only before Start.
     */
    using UnityEngine;

public class ViewportControl : MonoBehaviour {
    public delegate void VoidDelegate();
    public VoidDelegate onClickAdd;
    public VoidDelegate onClickDelete;

    private GameObject addGo;
    private GameObject deleteGo;

	private bool isEnableAdd = true;
	private bool isEnableDelete = true;

	public bool IsEnableAdd
	{
		 set { isEnableAdd = value; }
	}

	public bool IsEnableDelete
	{
		  set { isEnableDelete = value; }
	}		

    void Start()
    {
        addGo = transform.Find("add").gameObject;
        deleteGo = transform.Find("delete").gameObject;
        
        addGo.GetComponent<UIEventListener>().onClick += go =>
        {
            if ( onClickAdd != null )
                onClickAdd();
        };
        deleteGo.GetComponent<UIEventListener>().onClick += go =>
        {
            if ( onClickDelete != null )
                onClickDelete();
        };

		// Removing the add button moves the widget's top and bottom anchors and refreshes them so
		// the widget fits the remaining control.
		if (!isEnableAdd)
		{
			GetComponent<UIWidget>().topAnchor.absolute =24;
			GetComponent<UIWidget>().bottomAnchor.absolute = -28 ;
			SendMessage("UpdateAnchors",SendMessageOptions.DontRequireReceiver);
			DestroyImmediate(addGo);
			 
		}
		if (!isEnableDelete)
		{
			DestroyImmediate(deleteGo);
		}	 	
    }
}
