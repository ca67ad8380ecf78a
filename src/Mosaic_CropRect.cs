/*
 * Crop rectangle over the mosaic preview, held in one NGUI widget with eight drag-resize handles.
 * UpdatePositionAndSize copies a MosaicConfig's crop into the widget and locks or frees the aspect
 * ratio of every handle. ExtractPositionAndSize writes the widget's current position and size back
 * into the config. Any finished drag, of a handle or of the rect itself, fires onChanged, so a
 * listener can pull the new crop.
 */
using UnityEngine;

public class Mosaic_CropRect : MonoBehaviour
{
    public delegate void VoidDelegate();

    /// <summary>
    /// Set in Awake; the last instance to wake is the one other code reaches.
    /// </summary>
    public static Mosaic_CropRect Current;

    public VoidDelegate onChanged;

    public UIEventListener m_EventListener_ScaleLT;

    public UIEventListener m_EventListener_ScaleRT;

    public UIEventListener m_EventListener_ScaleLB;

    public UIEventListener m_EventListener_ScaleRB;

    public UIEventListener m_EventListener_ScaleL;

    public UIEventListener m_EventListener_ScaleR;

    public UIEventListener m_EventListener_ScaleT;

    public UIEventListener m_EventListener_ScaleB;

    public UIWidget m_widget;

    public void NotifyChanged()
    {
        if (this.onChanged != null)
        {
            this.onChanged();
        }
    }

    /// <summary>
    /// NGUI sends OnDragEnd to this object when a drag on it finishes, so moving the rect also
    /// notifies listeners.
    /// </summary>
    private void OnDragEnd()
    {
        this.NotifyChanged();
    }

    public void ExtractPositionAndSize(MosaicConfig config)
    {
        // A fixed ratio is re-applied before saving. The width is kept and the height is taken
        // from the stored height/width ratio: stored 200×100 with a widget width of 300 gives a
        // height of 150.
        if (!config.IsCustomRatio)
        {
            this.m_widget.height = Mathf.RoundToInt(this.m_widget.width / config.CropRect[2] * config.CropRect[3]);
        }
        // CropRect is laid out as (x, y, width, height) in the widget's local space.
        config.CropRect = new Vector4(this.m_widget.transform.localPosition.x, this.m_widget.transform.localPosition.y, this.m_widget.width, this.m_widget.height);
    }

    public void UpdatePositionAndSize(MosaicConfig config)
    {
        this.m_widget.transform.localPosition = new Vector3(config.CropRect[0], config.CropRect[1], 0f);
        // The casts truncate fractional sizes, so 150.7 becomes 150.
        this.m_widget.width = (int)config.CropRect[2];
        this.m_widget.height = (int)config.CropRect[3];
        // The same maintainRatio value goes to all eight handles. A custom ratio lets each handle
        // resize freely.
        if (config.IsCustomRatio)
        {
            this.m_EventListener_ScaleLT.GetComponent<UIDragResize>().maintainRatio = false;
            this.m_EventListener_ScaleRT.GetComponent<UIDragResize>().maintainRatio = false;
            this.m_EventListener_ScaleLB.GetComponent<UIDragResize>().maintainRatio = false;
            this.m_EventListener_ScaleRB.GetComponent<UIDragResize>().maintainRatio = false;
            this.m_EventListener_ScaleL.GetComponent<UIDragResize>().maintainRatio = false;
            this.m_EventListener_ScaleR.GetComponent<UIDragResize>().maintainRatio = false;
            this.m_EventListener_ScaleT.GetComponent<UIDragResize>().maintainRatio = false;
            this.m_EventListener_ScaleB.GetComponent<UIDragResize>().maintainRatio = false;
            return;
        }
        this.m_EventListener_ScaleLT.GetComponent<UIDragResize>().maintainRatio = true;
        this.m_EventListener_ScaleRT.GetComponent<UIDragResize>().maintainRatio = true;
        this.m_EventListener_ScaleLB.GetComponent<UIDragResize>().maintainRatio = true;
        this.m_EventListener_ScaleRB.GetComponent<UIDragResize>().maintainRatio = true;
        this.m_EventListener_ScaleL.GetComponent<UIDragResize>().maintainRatio = true;
        this.m_EventListener_ScaleR.GetComponent<UIDragResize>().maintainRatio = true;
        this.m_EventListener_ScaleT.GetComponent<UIDragResize>().maintainRatio = true;
        this.m_EventListener_ScaleB.GetComponent<UIDragResize>().maintainRatio = true;
    }

    private void HandleDragEndSacle(GameObject obj)
    {
        this.NotifyChanged();
    }

    /// <summary>
    /// Subscribing in Start lets the inspector-assigned listeners exist first. Each handle's drag
    /// end funnels into NotifyChanged.
    /// </summary>
    private void Start()
    {
        this.m_EventListener_ScaleLT.onDragEnd += new UIEventListener.VoidDelegate(this.HandleDragEndSacle);
        this.m_EventListener_ScaleRT.onDragEnd += new UIEventListener.VoidDelegate(this.HandleDragEndSacle);
        this.m_EventListener_ScaleLB.onDragEnd += new UIEventListener.VoidDelegate(this.HandleDragEndSacle);
        this.m_EventListener_ScaleRB.onDragEnd += new UIEventListener.VoidDelegate(this.HandleDragEndSacle);
        this.m_EventListener_ScaleL.onDragEnd += new UIEventListener.VoidDelegate(this.HandleDragEndSacle);
        this.m_EventListener_ScaleR.onDragEnd += new UIEventListener.VoidDelegate(this.HandleDragEndSacle);
        this.m_EventListener_ScaleT.onDragEnd += new UIEventListener.VoidDelegate(this.HandleDragEndSacle);
        this.m_EventListener_ScaleB.onDragEnd += new UIEventListener.VoidDelegate(this.HandleDragEndSacle);
    }

    private void Awake()
    {
        Mosaic_CropRect.Current = this;
    }
}
