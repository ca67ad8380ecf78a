/*
 * Displays one image element on a page-design canvas and lets the user move, resize, rotate,
 * select and reorder it. Events from the assigned Ins_PageDesign_ImageItemMeta only raise dirty
 * flags, and Update applies the pending work at most once per frame, so several events in one
 * frame cause one refresh. Layout, rotation and depth edits are committed as change calls on the
 * injected BelleMexWrapper. Rotation is also written straight into ItemData while the handle is
 * dragged. ItemMeta must be assigned before Start, which reads ItemData.Depth, and Zenject must
 * call Init before any drag end or depth command.
 */
using UnityEngine;
using Zenject;

public class Ins_PageDesign_ImageItem : MonoBehaviour, Script.InstructionMaker.IDepthSetter
{
    #region Public Variables

    public UIEventListener m_EventListener_RotationHandle;
    /// <summary>
    /// Shown by UpdateSelectionState while the item is selected or hovered outside rendering mode;
    /// the rotation handle and resize bars are further limited to the selected state.
    /// </summary>
    public GameObject m_GameObject_Controller;
    /// <summary>
    /// The drag end of every UIEventListener under this object commits the resized container
    /// through HandleUpdateLayout.
    /// </summary>
    public GameObject m_GameObject_ResizeBars;
    public GameObject m_GameObject_RotationHandle;

    /// <summary>
    /// Reference area for placement: ContentRect x and y are stored as fractions of this widget's
    /// width and height.
    /// </summary>
    public UIWidget m_MainWidget;

    public SBPopupListRoot m_PopUpListRoot_ContextMenu;

    #endregion

    #region Editor Fields

    /// <summary>
    /// Kept in step with ItemData.Depth in Start and Update, and handed to the page view while this
    /// item is selected.
    /// </summary>
    [SerializeField] private DepthController depthController;

    [Header("Image Elements")]
    public UITexture m_Texture;

    [SerializeField]
    private BoxCollider imageBoxCollider;
    [SerializeField]
    private UIEventListener imageEventListener;

    /// <summary>
    /// The widget that is actually moved, resized and rotated; its geometry is converted back into
    /// ContentRect when a drag ends.
    /// </summary>
    public UIWidget m_Widget_Container;

    #endregion

    #region Private Variables

    private Ins_PageDesign_ImageItemMeta m_ItemMeta;

    /// <summary>
    /// Starts true so the first Update after a meta is assigned loads the texture.
    /// </summary>
    private bool m_IsNeedUpdateAll = true;

    /// <summary>
    /// Rotation at the start of a handle drag, put back on the data just before the change call.
    /// </summary>
    private float prevFloatValue;
    private BelleMexWrapper _belleMexWrapper;


    /// <summary>
    /// Get, Set 내에서 null 처리
    /// </summary>
    public Ins_PageDesign_ImageItemMeta ItemMeta
    {
        get
        {
            return this.m_ItemMeta;
        }
        set
        {
            if (this.m_ItemMeta == value)
            {
                return;
            }

            // The old meta is unsubscribed first; otherwise it would keep raising flags on this
            // component after being replaced.
            RemoveEventHandler();
            this.m_ItemMeta = value;
            AddEventHandler();

            IsNeedUpdateAll = true;
        }
    }

    public bool IsNeedUpdateAll
    {
        get
        {
            return this.m_IsNeedUpdateAll;
        }
        set
        {
            this.m_IsNeedUpdateAll = value;
        }
    }

    public bool IsNeedUpdateDepth { get; set; }
    public bool IsNeedUpdateSelectionState { get; set; }

    public bool IsNeedUpdateStyle { get; set; }

    public bool IsForRendering { get; set; }

    /// <summary>
    /// Multiplier between millimetre sizes and widget pixels; it must be non-zero before a layout
    /// conversion, since the pixel sizes are divided by it.
    /// </summary>
    public int ComponentScale { get; set; }
    private bool IsHover { get; set; }

    /// <summary>
    /// Writes straight into ItemData without going through the wrapper; throws if no meta is
    /// assigned.
    /// </summary>
    public int Depth { set => ItemMeta.ItemData.Depth = value; }

    #endregion

    #region Private Methods

    #region Event Handler

    /// <summary>
    /// Each of the four handlers only sets a flag; the real work waits for Update.
    /// </summary>
    private void AddEventHandler()
    {
        if (this.m_ItemMeta == null)
        {
            return;
        }

        this.m_ItemMeta.onChanged += HandleChanged;
        this.m_ItemMeta.onDepthChanged += HandleDepthChanged;
        this.m_ItemMeta.onSelectionStateChanged += HandleChangedSelectionState;
        this.m_ItemMeta.onStyleChanged += HandleChangedStyle;
    }

    private void RemoveEventHandler()
    {
        if (this.m_ItemMeta == null)
        {
            return;
        }

        this.m_ItemMeta.onChanged -= HandleChanged;
        this.m_ItemMeta.onDepthChanged -= HandleDepthChanged;
        this.m_ItemMeta.onSelectionStateChanged -= HandleChangedSelectionState;
        this.m_ItemMeta.onStyleChanged -= HandleChangedStyle;
    }

    private void HandleChangedStyle()
    {
        IsNeedUpdateStyle = true;
    }

    private void HandleChanged()
    {
        IsNeedUpdateAll = true;
    }

    private void HandleDepthChanged()
    {
        IsNeedUpdateDepth = true;
    }

    private void HandleChangedSelectionState()
    {
        IsNeedUpdateSelectionState = true;
    }


    #endregion

    private void Start()
    {
        InitEventHandler();

        depthController.Depth = ItemMeta.ItemData.Depth;
        IsNeedUpdateDepth = true;

        // Runs the selection check once, so an item that is already the page's selection shows its
        // controls as soon as it appears.
        HandleSelectingComponentChanged();
    }

    #region Event Listener

    private void InitEventHandler()
    {
        InitializeImageEventHandlers();

        // Static event; the matching removal in OnDestroy keeps a destroyed item from still being
        // called.
        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleSelectingComponentChanged;

        //Resize bars
        UIEventListener[] c = m_GameObject_ResizeBars.transform.GetComponentsInChildren<UIEventListener>();
        foreach (UIEventListener s in c)
        {
            s.onDragEnd += obj => HandleUpdateLayout();
        }

        //Rotation
        InitializeRotationHandleEventHandlers();

        m_PopUpListRoot_ContextMenu.onSelectMenuItem += OnSelectContextMenuItem;
    }

    private void InitializeRotationHandleEventHandlers()
    {
        m_EventListener_RotationHandle.onDragStart += OnDragStartRotationHandle;
        m_EventListener_RotationHandle.onDrag += OnDragRotationHandle;
        m_EventListener_RotationHandle.onDragEnd += OnDragEndRotationHandle;
    }

    private void OnDragStartRotationHandle(GameObject go)
    {
        prevFloatValue = ItemMeta.ItemData.Rotation;
    }

    private void OnDragRotationHandle(GameObject go, Vector2 delta)
    {
        // Texture centre in screen space, with z cleared so the vector to the mouse lies in the
        // screen plane.
        Vector3 pivot = UICamera.currentCamera.WorldToScreenPoint(m_Texture.worldCenter);
        pivot.z = 0.0f;

        // Rotates up onto the pivot-to-mouse direction: mouse straight above gives 0, mouse
        // directly to the right gives eulerAngles.z of 270.
        var rotation = Quaternion.FromToRotation(Vector3.up, Input.mousePosition - pivot);
        m_Widget_Container.transform.rotation = rotation;

        ItemMeta.ItemData.Rotation = rotation.eulerAngles.z;
    }

    private void OnDragEndRotationHandle(GameObject go)
    {
        var d = ItemMeta.ItemData;
        float rotation = d.Rotation;

        // The data gets its pre-drag angle back and the final angle is passed as a separate
        // argument, so the wrapper receives both the old and the new value.
        d.Rotation = prevFloatValue;
        _belleMexWrapper.Ins_PageDesign_ChangeImageItem(d, d.ContentRect, rotation, d.IsFliped_H, d.IsFliped_V, d.Opacity, d.CachedImageData, true);
    }

    private void InitializeImageEventHandlers()
    {
        imageEventListener.onDragStart += OnDragStart;
        imageEventListener.onDragEnd += OnDragEnd;
        imageEventListener.onClick += OnClick;
        imageEventListener.onHover += OnHover;
    }

    private void OnDragStart(GameObject go)
    {
        // The image collider stays off for the whole drag and is turned back on in OnDragEnd; this
        // item also becomes the page's selected image and its dragged widget.
        imageBoxCollider.enabled = false;

        Ins_PageDesign_PageView.Current.SelectingImageItemMeta = ItemMeta;

        Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = m_Widget_Container;
    }

    private void OnDragEnd(GameObject go)
    {
        imageBoxCollider.enabled = true;

        // The new position is committed before the page stops tracking this container as dragged.
        HandleUpdateLayout();

        Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = null;
    }

    private void OnClick(GameObject go)
    {
        // Selection goes through the page view; the result comes back through
        // OnSelectingComponentChanged.
        Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
    }

    private void OnHover(GameObject go, bool isHovered)
    {
        IsHover = isHovered;
        IsNeedUpdateSelectionState = true;
    }

    private void OnSelectContextMenuItem(SBMenuItem item)
    {
        string selectingButtonText = item.OriginalText;
        // Only these four labels go to the menu handler, and they are dropped when no handler
        // exists; any other label is treated as a depth command.
        if (selectingButtonText == "Delete" || selectingButtonText == "Copy" ||
            selectingButtonText == "Cut" || selectingButtonText == "Paste")
        {
            if (Ins_MenuHandler.Current != null)
                Ins_MenuHandler.Current.handleMenuSelection(item.OriginalText, null, true);
        }
        else
        {
            // The depth controller changes ItemData.Depth itself, so the depth is read before and
            // after to learn the direction.
            var oldDepth = m_ItemMeta.ItemData.Depth;
            // binding depth
            depthController.HandleDepthControlCmd(item.OriginalText);
            var newDepth = m_ItemMeta.ItemData.Depth;
            // Moving up from 3 to 5 passes 2 and 6; moving down from 5 to 3 passes 6 and 2.
            // Unchanged depth takes the else branch, so 4 to 4 passes 5 and 3.
            if (newDepth > oldDepth)
            {
                _belleMexWrapper.Ins_PageDesign_ImageItem_ChangeDepth(m_ItemMeta.ItemData, oldDepth - 1, newDepth + 1, true);
            }
            else
            {
                _belleMexWrapper.Ins_PageDesign_ImageItem_ChangeDepth(m_ItemMeta.ItemData, oldDepth + 1, newDepth - 1, true);
            }
        }
    }

    #endregion

    private void OnDestroy()
    {
        RemoveEventHandler();

        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleSelectingComponentChanged;
    }

    private void Update()
    {
        if (this.m_ItemMeta == null)
        {
            return;
        }

        // UpdateContents also runs the style and selection updates and clears their flags, so the
        // next two checks usually do nothing that frame. If no image bytes exist, those flags stay
        // set and run below.
        if (IsNeedUpdateAll)
        {
            UpdateContents();
        }

        if (IsNeedUpdateSelectionState)
        {
            UpdateSelectionState();
        }

        if (IsNeedUpdateStyle)
        {
            UpdateStyle();
        }

        if (IsNeedUpdateDepth)
        {
            // The flag is cleared before the controller is updated.
            IsNeedUpdateDepth = false;
            depthController.Depth = ItemMeta.ItemData.Depth;
            depthController.RecalculateDepth();
        }
    }

    private void HandleUpdateLayout()
    {
        Ins_ImageItemData contentsData = ItemMeta.ItemData;
        
        // Left and bottom edges as fractions of the main widget, and size in millimetres. Example:
        // main width 1000 and a container 200 wide centred at x 300 give x = (300 - 100) / 1000 =
        // 0.2.
        Rect rect = new Rect((m_Widget_Container.transform.localPosition.x - m_Widget_Container.width / 2) / m_MainWidget.width, (m_Widget_Container.transform.localPosition.y - m_Widget_Container.height / 2) / m_MainWidget.height, Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Widget_Container.width / ComponentScale), Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Widget_Container.height / ComponentScale));
        _belleMexWrapper.Ins_PageDesign_ChangeImageItem(contentsData, rect, contentsData.Rotation, contentsData.IsFliped_H, contentsData.IsFliped_V, contentsData.Opacity, contentsData.CachedImageData, true);

        // Re-applies the stored ContentRect, so after the call the container follows the data
        // rather than the raw dragged geometry.
        m_Widget_Container.SetRect(
            contentsData.ContentRect.x * m_MainWidget.width,
            contentsData.ContentRect.y * m_MainWidget.height,
            Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(contentsData.ContentRect.width) * ComponentScale,
            Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(contentsData.ContentRect.height) * ComponentScale
        );
    }

    public void UpdateContents()
    {
        // Cleared first so a meta without image bytes is not retried every frame.
        this.IsNeedUpdateAll = false;

        if (this.m_ItemMeta == null || this.m_ItemMeta.CahcedImageData == null)
        {
            return;
        }

        // LoadImage resizes the texture to the decoded image, so the size given here is replaced.
        Texture2D texture = new Texture2D(this.m_Texture.width, this.m_Texture.height);
        texture.LoadImage(this.m_ItemMeta.CahcedImageData);

        if (this.m_Texture.mainTexture != null)
        {
            // The previous texture is destroyed before the new one is assigned, so repeated
            // refreshes do not keep old textures alive.
            DestroyImmediate(this.m_Texture.mainTexture, true);
        }

        this.m_Texture.mainTexture = texture;
        
        UpdateStyle();
        UpdateSelectionState();
    }

    private void UpdateStyle()
    {
        this.IsNeedUpdateStyle = false;
        
        var data = m_ItemMeta.ItemData;

        var uiWigdet = GetComponent<UIWidget>();
        // A zero width or height means the image has no placement yet, so it is fitted and
        // centred. Example: a 2000x1000 texture in a 1000x800 main widget gives ratio min(0.5,
        // 0.8) = 0.5, so 1000x500 at (0, 150).
        if (Vertex.FastApproximately(data.ContentRect.height, 0) || Vertex.FastApproximately(data.ContentRect.width, 0))
        {
            // Width is at least 50: a 20x10 image becomes 50x25. The ratio only ever shrinks the
            // size.
            float maxWidthSize = Mathf.Max(50, m_Texture.mainTexture.width);
            float maxHeightSize = maxWidthSize * m_Texture.mainTexture.height / m_Texture.mainTexture.width;

            float ratio = Mathf.Min(m_MainWidget.width / maxWidthSize, m_MainWidget.height / maxHeightSize);

            if (ratio < 1)
            {
                maxWidthSize *= ratio;
                maxHeightSize *= ratio;
            }

            m_Widget_Container.SetRect(m_MainWidget.width / 2 - maxWidthSize / 2, m_MainWidget.height / 2 - maxHeightSize / 2, maxWidthSize, maxHeightSize);

            // The fitted rect is written straight into the data, with no wrapper call.
            data.ContentRect = new Rect(
                (m_Widget_Container.transform.localPosition.x - m_Widget_Container.width / 2) / m_MainWidget.width,
                (m_Widget_Container.transform.localPosition.y - m_Widget_Container.height / 2) / m_MainWidget.height,
                Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Widget_Container.width / ComponentScale),
                Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Widget_Container.height / ComponentScale)
            );
        }
        
        // Fractions are multiplied by the widget size for position, and millimetres are converted
        // to pixels and scaled by ComponentScale for size.
        m_Widget_Container.SetRect(
            data.ContentRect.x * uiWigdet.width,
            data.ContentRect.y * uiWigdet.height,
            Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(data.ContentRect.width) * ComponentScale,
            Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(data.ContentRect.height) * ComponentScale
        );
        m_Widget_Container.transform.rotation = Quaternion.Euler(new Vector3(0, 0, data.Rotation));

        m_Texture.alpha = data.Opacity;
        // In editing mode a fully transparent image is drawn at alpha 0.01 instead of 0; only
        // rendering mode shows true zero.
        if (IsForRendering == false && data.Opacity <= 0)
        {
            m_Texture.alpha = 0.01f;
        }

        if (data.IsFliped_H && data.IsFliped_V)
        {
            m_Texture.flip = UIBasicSprite.Flip.Both;
        }
        else if (data.IsFliped_H)
        {
            m_Texture.flip = UIBasicSprite.Flip.Horizontally;
        }
        else if (data.IsFliped_V)
        {
            m_Texture.flip = UIBasicSprite.Flip.Vertically;
        }
        else
        {
            m_Texture.flip = UIBasicSprite.Flip.Nothing;
        }
    }

    private void UpdateSelectionState()
    {
        this.IsNeedUpdateSelectionState = false;

        // When hidden, only the controller is switched off, and its child handles keep their last
        // state.
        if (IsForRendering == false && (ItemMeta.IsSelected || IsHover))
        {
            m_GameObject_Controller.SetActive(true);
            m_GameObject_RotationHandle.SetActive(ItemMeta.IsSelected);
            m_GameObject_ResizeBars.SetActive(ItemMeta.IsSelected);
        }
        else
        {
            m_GameObject_Controller.SetActive(false);
        }
    }

    private void HandleSelectingComponentChanged()
    {
        if (IsForRendering == true)
        {
            return;
        }

        // Selection is decided by identity against the page's selected meta. The IsSelected setter
        // raises onSelectionStateChanged, which sets the flag as well.
        ItemMeta.IsSelected = ItemMeta == Ins_PageDesign_PageView.Current.SelectingImageItemMeta;
        if (ItemMeta.IsSelected == true)
        {
            Ins_PageDesign_PageView.Current.SelectingComponentDepthController = depthController;
        }
        else
        {
            // A deselected item clears the slot only if it still holds its own controller, so it
            // does not remove a newly selected item's controller.
            if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == depthController)
            {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
            }
        }
        IsNeedUpdateSelectionState = true;
    }

    #endregion

    /// <summary>
    /// Zenject method injection; supplies the wrapper used for every change call.
    /// </summary>
    [Inject]
    public void Init(BelleMexWrapper belleMexWrapper)
    {
        _belleMexWrapper = belleMexWrapper;
    }
}
