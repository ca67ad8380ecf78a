/*
 * Places a draggable, resizable model-info window and connects it to the loaded file. Awake
 * reparents the window under an overlay panel, which differs on macOS, and keeps title-bar
 * dragging inside the first UIRoot panel. Start finds the child widgets, subscribes to the close
 * button, submodel selection and screen-size events, and shows the file's active model in the tab
 * bar. Choosing a submodel looks it up by file name and refreshes the tab bar. OnDestroy removes
 * the screen-size subscription so a destroyed window is not called back.
 */
using System;
using UnityEngine;
using Zenject;

public class ModelInfoWindow : MonoBehaviour
{
    Transform backgroundColorTr;
    SBPopupListRoot chooseSubmodel_PopUpListRoot;
    Transform contentsTr;
    UIDragResize dragResize;

    public LDrawModel selectedModel;
    ModelInfo_Tabbar tabbar;
    Transform titleTr;

    private void Awake()
    {
        Transform panelForOverlayTr = null;
        if ( Application.platform == RuntimePlatform.OSXEditor ||  Application.platform == RuntimePlatform.OSXPlayer )
        {
            panelForOverlayTr = GameObject.Find( "PanelForOverlay" ).transform;
        }
        else
        {
            panelForOverlayTr = GameObject.Find( "PanelForOverlayDepth1" ).transform;
        }

        // SetParent keeps the world transform, so local scale and position are reset afterwards to
        // open at a fixed offset inside the overlay panel.
        transform.SetParent(panelForOverlayTr);
        transform.localScale = Vector3.one ;
        transform.localPosition = new Vector3(-350f, 175f);


        // Dragging happens through the title bar, but contentRect is the whole window widget, so
        // the full window is kept inside the panel region.
        UIDragObject dragObject = transform.Find("Title").GetComponent<UIDragObject>();
        dragObject.restrictWithinPanel = true;
        dragObject.contentRect = GetComponent<UIWidget>();
        dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
    }

    void OnChangedModel( SBMenuItem menuItem )
    {
        Debug.Log("OnChangedModel in modelinfowindow.cs: " + menuItem.OriginalText);
        // Matches the submodel whose FileName equals the item's OriginalText. If nothing matches,
        // selectedModel keeps its previous value and the tab bar is refreshed with that model.
        foreach(LDrawModel model in Script.Services.LoadedFileService.Instance.LoadedFile.SubModels )
        {
            if (model.FileName.Equals(menuItem.OriginalText))
            {
                selectedModel = model;
                break;
            }
        }
        
        tabbar.updateContents(selectedModel);
    }
    public void Close()
    {
        Destroy(gameObject);
    }

    void initLayout()
    {
        // Child anchors are refreshed before the limits are recomputed.
        contentsTr.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        titleTr.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        backgroundColorTr.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);

        // This treats localPosition as an offset from screen centre. The limits reach from the
        // window's left edge to the right screen edge and from its top to the bottom. For example,
        // a 1920x1080 screen with position (-350,175) gives 960+350=1310 and 540+175=715.
        int maxWidth = (int)(Screen.width / 2 - transform.localPosition.x);
        int maxHeight = (int)(Screen.height / 2 + transform.localPosition.y);
        dragResize.maxWidth = maxWidth;
        dragResize.maxHeight = maxHeight;
    }

    void initEventHandler()
    {
        EventDelegate.Add(titleTr.Find("CloseButton").GetComponent<UIButton>().onClick, Close);
        chooseSubmodel_PopUpListRoot.onSelectMenuItem += OnChangedModel;
        // This subscription is paired with the removal in OnDestroy.
        Preferences.Instance.onScreenSizeChanged += initLayout;
    }

    void OnDestroy()
    {
        Preferences.Instance.onScreenSizeChanged -= initLayout;
    }

    void getChildComponents()
    {
        titleTr = transform.Find("Title");
        backgroundColorTr = transform.Find("background");
        contentsTr = transform.Find("Contents");
        chooseSubmodel_PopUpListRoot = contentsTr.Find("Tabbar").Find("PanelForDropDown").Find("DropDownMenuForInfoFor").GetComponent<SBPopupListRoot>();
        tabbar = contentsTr.Find("Tabbar").GetComponent<ModelInfo_Tabbar>();

        dragResize = transform.Find("ResizeCorner").GetComponent<UIDragResize>();
    }
    
    void Start()
    {
        // Child lookups must run first, because initEventHandler uses titleTr and
        // chooseSubmodel_PopUpListRoot.
        getChildComponents();
        initEventHandler();

        if(Script.Services.LoadedFileService.Instance.LoadedFile != null)
        {
            selectedModel = Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel;

            // The drop-down label is set directly to the active model's name; no selection event
            // is raised.
            chooseSubmodel_PopUpListRoot.GetComponent<DropDownList>().targetLabel.text = selectedModel.FileName;
            tabbar.updateContents(selectedModel);
        }
    }

    /// <summary>
    /// Receives the UpdateAnchors message when one is sent to this object, so an anchor refresh
    /// also recomputes the resize limits.
    /// </summary>
    void UpdateAnchors()
    {
        initLayout();
    }


}
