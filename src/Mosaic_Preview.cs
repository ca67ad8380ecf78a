/*
 * Preview of the mosaic source texture inside a scroll view. GetAdjutedTetureSize chooses a
 * display size. UpdateTexture applies that size, switches scrolling by aspect ratio, and resets
 * the panel to the offset and position captured in Start.
 */
using UnityEngine;

public class Mosaic_Preview : MonoBehaviour
{
    public static Mosaic_Preview Current;

    public UITexture m_mainTexture;

    public SBTabControl m_tabControl;

    public UIWidget m_scrollViewWidget;

    public UIScrollView m_scrollView;

    public UIPanel m_scrollViewPanel;

    public Mosaic_CropRect mosaic_CropRect;

    /// <summary>
    /// This is the size the helper below scales to, but it uses the literal 390 instead of this
    /// constant.
    /// </summary>
    public const int DefaultTextureSize = 390;

    private Vector2 defaultOffsetInt;

    private Vector3 defaultPanelPosition;

    public static Vector2Int GetAdjutedTetureSize(Texture cachedTexture)
    {
        // Images at least twice as long one way as the other get their short side scaled to 390,
        // so the long side overflows and can scroll. A 1000×400 image becomes 975×390. Other
        // images get their long side scaled to 390: 800×600 becomes 390×292.
        float aspect = 1f * cachedTexture.width / cachedTexture.height;
        if (aspect >= 2f || aspect <= 0.5f)
        {
            float shortSide = Mathf.Min(cachedTexture.width, cachedTexture.height);
            int x = (int)(cachedTexture.width / shortSide * 390f);
            int y = (int)(cachedTexture.height / shortSide * 390f);
            return new Vector2Int(x, y);
        }
        float longSide = Mathf.Max(cachedTexture.width, cachedTexture.height);
        int x2 = (int)(cachedTexture.width / longSide * 390f);
        int y2 = (int)(cachedTexture.height / longSide * 390f);
        return new Vector2Int(x2, y2);
    }

    public void UpdateTexture(Texture cachedTexture, bool isOriginalMode = true)
    {
        // The crop rect is only hidden here; this method never re-enables it.
        if (!isOriginalMode)
        {
            this.mosaic_CropRect.gameObject.SetActive(false);
        }
        this.m_scrollView.ResetPosition();
        this.m_mainTexture.mainTexture = cachedTexture;
        // A null texture is still assigned, clearing the preview, before the early return.
        if (cachedTexture == null)
        {
            return;
        }
        Vector2Int adjutedTetureSize = Mosaic_Preview.GetAdjutedTetureSize(cachedTexture);
        float aspectRatio = 1f * cachedTexture.width / cachedTexture.height;
        // Elongated images scroll only along their long axis and show both scroll bars.
        if (aspectRatio >= 2f || aspectRatio <= 0.5f)
        {
            if ((double)aspectRatio > 1.0)
            {
                this.m_scrollView.movement = UIScrollView.Movement.Horizontal;
            }
            else
            {
                this.m_scrollView.movement = UIScrollView.Movement.Vertical;
            }
            this.m_scrollView.verticalScrollBar.gameObject.SetActive(true);
            this.m_scrollView.horizontalScrollBar.gameObject.SetActive(true);
        }
        else
        {
            // Custom movement with a zero vector locks scrolling for images that fit.
            this.m_scrollView.movement = UIScrollView.Movement.Custom;
            this.m_scrollView.customMovement = Vector2.zero;
            this.m_scrollView.verticalScrollBar.gameObject.SetActive(false);
            this.m_scrollView.horizontalScrollBar.gameObject.SetActive(false);
        }
        this.m_mainTexture.width = adjutedTetureSize.x;
        this.m_mainTexture.height = adjutedTetureSize.y;
        this.m_scrollView.ResetPosition();
        // Restores the values captured in Start. If this runs before Start, they are still zero.
        this.m_scrollViewPanel.clipOffset = this.defaultOffsetInt;
        this.m_scrollViewPanel.transform.localPosition = this.defaultPanelPosition;
    }

    private void Start()
    {
        this.defaultOffsetInt = this.m_scrollViewPanel.clipOffset;
        this.defaultPanelPosition = this.m_scrollViewPanel.transform.localPosition;
    }

    private void Awake()
    {
        Mosaic_Preview.Current = this;
    }
}
