using UnityEngine;

/// <summary>
/// All properties for rendering.
/// Link LDrawFilePath and LDrawFile will be handled by IRenderManager.
/// </summary>
public class RenderQueueItem {

    /// <summary>
    /// shouldFlush is passed through to listeners unchanged; the property setter always passes true
    /// and SetQueueItemStatus passes the caller's value.
    /// </summary>
    public delegate void OnChangeStatusDelegate(bool shouldFlush);
    public delegate void VoidDelegate();

    public RenderInfo RenderInfo { get; set; }
    public PovExporter PovExporter { get; set; }
    public LDrawFile LDrawFile { get; set; }
    public string LDrawFilePath { get; set; }
    public Texture2D CachedTexture { get; set; }
    public bool IsLdrawCopied;
    public bool IsRenderInputFormatCreated;

    /// <summary>
    /// Fired when the render status is changed
    /// </summary>
    public OnChangeStatusDelegate onChangeStatus;

    private RenderStatus m_queueItemStatus;
    /// <summary>
    /// If this render is finished or canceled, set it as RenderStatus_Delete
    /// </summary>
    public RenderStatus QueueItemStatus {
        get {
            return m_queueItemStatus;
        }
        set {
            // Listeners are notified on every assignment, even when the new status equals the old
            // one.
            m_queueItemStatus = value;
            if (null != onChangeStatus) {
                onChangeStatus.Invoke(true);
            }
        }
    }

    /// <summary>
    /// Set queue item status without checking other status. It is called when the status is transferred 1 to 1.
    /// </summary>
    /// <param name="status"></param>
    public void SetQueueItemStatus(RenderStatus status, bool shouldFlush) {
        m_queueItemStatus = status;
        if (null != onChangeStatus) {
            onChangeStatus.Invoke(shouldFlush);
        }
    }

	/// <summary>
	/// Both public constructors chain here, so LDrawFile and LDrawFilePath always start null and
	/// are filled in later.
	/// </summary>
	private RenderQueueItem() {
		LDrawFile = null;
		LDrawFilePath = null;
	}

    public RenderQueueItem(RenderInfo info) : this() {
        RenderInfo = info;
		PovExporter = null;
    }

	public RenderQueueItem(PovExporter povExporter) : this() {
		RenderInfo = null;
		PovExporter = povExporter;
	}

	public RenderPref.RendererT RendererType {
		get {
			// An item built from a RenderInfo is rendered by Eyesight (EyesightAnim when its config
			// is an animation); an item built from a PovExporter always gets POV-Ray.
			return (RenderInfo != null) ? ((RenderInfo.config.IsAnim) ? RenderPref.RendererT.EyesightAnim : RenderPref.RendererT.Eyesight) : RenderPref.RendererT.POVRay;
		}
	}
};
