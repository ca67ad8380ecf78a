/*
 * Places a draggable window under a named overlay panel. Awake fills in missing references. It
 * looks for a drag component first on this object, then on a child called "Title", then on any
 * child, and takes the widget from this object. Start parents the window under the GameObject
 * whose name matches the chosen enum value, or logs when it is absent. It then resets scale and
 * position, and limits dragging to the first UIRoot's panel, using the widget as the dragged area.
 */
using UnityEngine;

public class ParentWindowToOverlayDepth : MonoBehaviour
{
    [SerializeField] private UIDragObject uiDragObject;
    [SerializeField] private UIWidget uiWidget;

    [SerializeField]
    [Tooltip("Name of OverlayDepth GameObject to parent to.")]
    private OverlayDepth overlayDepthName;

    /// <summary>
    /// The enum value's name is used directly as the name of the GameObject to search for.
    /// </summary>
    private string OverlayPanelName => overlayDepthName.ToString();

    private enum OverlayDepth
    {
        PanelForOverlay,
        PanelForOverlayDepth1
    }

    protected void Awake()
    {
        if (uiDragObject == null)
        {
            uiDragObject = GetComponent<UIDragObject>();
        }

        if (uiDragObject == null)
        {
            var titleTransform = transform.Find("Title");
            if (titleTransform)
            {
                uiDragObject = titleTransform.GetComponent<UIDragObject>();
            }
        }

        if (uiDragObject == null)
        {
            uiDragObject = GetComponentInChildren<UIDragObject>();
        }

        if (uiWidget == null)
        {
            uiWidget = GetComponent<UIWidget>();
        }
    }

    protected void Start()
    {
        var panelForOverlay = GameObject.Find(OverlayPanelName);
        var transform = gameObject.transform;

        if (panelForOverlay != null)
        {
            transform.SetParent(panelForOverlay.transform);
        }
        else
        {
            Debug.Log("Could not find OverlayPanel GameObject named " + OverlayPanelName + " in the scene to parent to.");
        }

        // Reset even when no parent was found, so the window sits at unit scale and zero local
        // position either way.
        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;

        // Assumes one of the lookups in Awake found a drag component.
        uiDragObject.restrictWithinPanel = true;
        uiDragObject.contentRect = uiWidget;

        //Drag the window only within the first UIRoot.
        //This is because if the window has the ShareContentPanel() script, the UIRoot-layered order changes.
        uiDragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
    }
}
