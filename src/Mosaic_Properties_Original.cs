/*
 * Keeps the crop-area controls of the mosaic property panel and a MosaicConfig in step, in both
 * directions. UpdateContents copies the config to the controls. It chooses whole image or crop,
 * seeds a square crop when none is set, and shows the crop rectangle. It also builds a landscape
 * or portrait ratio list and picks the matching label. The handlers wired in Start go the other
 * way. Tab switches, crop-rectangle drags, ratio picks and orientation flips each edit
 * m_LastConfig and call NotifyChanged. Each one first snapshots the config with WriteToString and
 * passes that snapshot along.
 */
using System.Collections.Generic;
using UI_Script;
using UnityEngine;

public class Mosaic_Properties_Original : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awoken instance.
    /// </summary>
    public static Mosaic_Properties_Original Current;

    public SBTabControl m_TabControl_AreaTab;

    public SBTabControl m_TabControl_AreaOrientation;

    public SBPopupListRoot m_PopUpListRoot_AreaRatio;

    public DropDownList m_DropDown_AreaRatio;

    public GameObject m_GameObject_AreaRatio_Disable;

    public GameObject m_GameObject_AreaOrientation_Disable;

    /// <summary>
    /// Kept between calls: UpdateContents with a null config reuses it, and every handler edits it.
    /// </summary>
    private MosaicConfig m_LastConfig;

    private MosaicCreator tempCreator;

    public void UpdateContents(Texture2D texture, MosaicConfig config = null)
    {
        if (config != null)
        {
            this.m_LastConfig = config;
        }
        // With no config ever supplied, or a null texture, the controls are left untouched.
        if (this.m_LastConfig != null && texture != null)
        {
            // Tab 1 means crop and tab 0 means whole image, matching the handler in Start that
            // sets IsCrop from the index.
            this.m_TabControl_AreaTab.SetActiveTab(this.m_LastConfig.IsCrop ? 1 : 0, false);
            if (this.m_LastConfig.IsCrop)
            {
                this.m_GameObject_AreaRatio_Disable.SetActive(false);
                this.m_GameObject_AreaOrientation_Disable.SetActive(false);
                // A zero vector means no crop has been set yet. The crop is seeded as the largest
                // square at the origin of the adjusted texture size. Example: 640x480 gives a
                // 480x480 crop.
                if (this.m_LastConfig.CropRect == Vector4.zero)
                {
                    Vector2Int adjutedTetureSize = Mosaic_Preview.GetAdjutedTetureSize(texture);
                    int cropSize = Mathf.Min(adjutedTetureSize.x, adjutedTetureSize.y);
                    this.m_LastConfig.CropRect = new Vector4(0f, 0f, cropSize, cropSize);
                }
                Mosaic_Preview.Current.mosaic_CropRect.gameObject.SetActive(true);
                Mosaic_Preview.Current.mosaic_CropRect.UpdatePositionAndSize(this.m_LastConfig);
                // Components 2 and 3 of CropRect are used as width and height throughout. Example:
                // 1920x1080 gives about 1.7778.
                float aspectRatio = 1f * this.m_LastConfig.CropRect[2] / this.m_LastConfig.CropRect[3];
                // Ratios that FastCompare ranks at or above 1, with tolerance 0.01, get the
                // landscape list and orientation tab 0. The rest get the portrait list and tab 1.
                if (Vertex.FastCompare(aspectRatio, 1f, 0.01f) >= 0)
                {
                    this.m_PopUpListRoot_AreaRatio.subItems.Clear();
                    this.m_PopUpListRoot_AreaRatio.subItems.Add("1:1");
                    this.m_PopUpListRoot_AreaRatio.subItems.Add("3:2");
                    this.m_PopUpListRoot_AreaRatio.subItems.Add("4:3");
                    this.m_PopUpListRoot_AreaRatio.subItems.Add("16:9");
                    this.m_PopUpListRoot_AreaRatio.subItems.Add("Custom");
                    this.m_TabControl_AreaOrientation.SetActiveTab(0, false);
                    // The custom flag wins even if the rectangle happens to match a preset ratio.
                    if (this.m_LastConfig.IsCustomRatio)
                    {
                        this.m_DropDown_AreaRatio.SetText("Custom");
                    }
                    else if (Vertex.FastApproximately(aspectRatio, 1f, 0.01f))
                    {
                        this.m_DropDown_AreaRatio.SetText("1:1");
                    }
                    else if (Vertex.FastApproximately(aspectRatio, 1.5f, 0.01f))
                    {
                        this.m_DropDown_AreaRatio.SetText("3:2");
                    }
                    else if (Vertex.FastApproximately(aspectRatio, 1.3333334f, 0.01f))
                    {
                        this.m_DropDown_AreaRatio.SetText("4:3");
                    }
                    else if (Vertex.FastApproximately(aspectRatio, 1.7777778f, 0.01f))
                    {
                        this.m_DropDown_AreaRatio.SetText("16:9");
                    }
                    else
                    {
                        this.m_DropDown_AreaRatio.SetText("Custom");
                    }
                }
                else
                {
                    this.m_PopUpListRoot_AreaRatio.subItems.Clear();
                    this.m_PopUpListRoot_AreaRatio.subItems.Add("1:1");
                    this.m_PopUpListRoot_AreaRatio.subItems.Add("2:3");
                    this.m_PopUpListRoot_AreaRatio.subItems.Add("3:4");
                    this.m_PopUpListRoot_AreaRatio.subItems.Add("9:16");
                    this.m_PopUpListRoot_AreaRatio.subItems.Add("Custom");
                    this.m_TabControl_AreaOrientation.SetActiveTab(1, false);
                    if (this.m_LastConfig.IsCustomRatio)
                    {
                        this.m_DropDown_AreaRatio.SetText("Custom");
                    }
                    else if (Vertex.FastApproximately(aspectRatio, 1f, 0.01f))
                    {
                        this.m_DropDown_AreaRatio.SetText("1:1");
                    }
                    else if (Vertex.FastApproximately(aspectRatio, 0.6666667f, 0.01f))
                    {
                        this.m_DropDown_AreaRatio.SetText("2:3");
                    }
                    else if (Vertex.FastApproximately(aspectRatio, 0.75f, 0.01f))
                    {
                        this.m_DropDown_AreaRatio.SetText("3:4");
                    }
                    else if (Vertex.FastApproximately(aspectRatio, 0.5625f, 0.01f))
                    {
                        this.m_DropDown_AreaRatio.SetText("9:16");
                    }
                    else
                    {
                        this.m_DropDown_AreaRatio.SetText("Custom");
                    }
                }
            }
            else
            {
                // Whole-image mode hides the crop rectangle, shows the overlays over the ratio and
                // orientation controls, and shows "-" as the ratio.
                Mosaic_Preview.Current.mosaic_CropRect.gameObject.SetActive(false);
                this.m_GameObject_AreaRatio_Disable.SetActive(true);
                this.m_GameObject_AreaOrientation_Disable.SetActive(true);
                this.m_DropDown_AreaRatio.SetText("-");
            }
        }
    }

    private void OnAspectRatioItemSelected(List<SBMenuItem> history)
    {
        if (this.m_LastConfig != null)
        {
            // Snapshot taken before any change, so NotifyChanged receives the prior state.
            string lastConfigData = this.m_LastConfig.WriteToString();
            // The last entry of the selection history is the item just chosen.
            SBMenuItem sBMenuItem = history[history.Count - 1];
            // Cleared first; only the default branch sets it back.
            this.m_LastConfig.IsCustomRatio = false;
            string originalText = sBMenuItem.OriginalText;
            switch (originalText)
            {
                case "1:1":
                    // Landscape presets keep the width and derive the height. Example: width 300
                    // with "4:3" gives height 225, and width 100 with "16:9" rounds 56.25 to 56.
                    this.m_LastConfig.CropRect = new Vector4(this.m_LastConfig.CropRect[0], this.m_LastConfig.CropRect[1], this.m_LastConfig.CropRect[2], this.m_LastConfig.CropRect[2]);
                    break;
                case "3:2":
                    this.m_LastConfig.CropRect = new Vector4(this.m_LastConfig.CropRect[0], this.m_LastConfig.CropRect[1], this.m_LastConfig.CropRect[2], Mathf.RoundToInt(this.m_LastConfig.CropRect[2] * 2f / 3f));
                    break;
                case "4:3":
                    this.m_LastConfig.CropRect = new Vector4(this.m_LastConfig.CropRect[0], this.m_LastConfig.CropRect[1], this.m_LastConfig.CropRect[2], Mathf.RoundToInt(this.m_LastConfig.CropRect[2] * 3f / 4f));
                    break;
                case "16:9":
                    this.m_LastConfig.CropRect = new Vector4(this.m_LastConfig.CropRect[0], this.m_LastConfig.CropRect[1], this.m_LastConfig.CropRect[2], Mathf.RoundToInt(this.m_LastConfig.CropRect[2] * 9f / 16f));
                    break;
                case "2:3":
                    // Portrait presets keep the height and derive the width. Example: height 300
                    // with "2:3" gives width 200.
                    this.m_LastConfig.CropRect = new Vector4(this.m_LastConfig.CropRect[0], this.m_LastConfig.CropRect[1], Mathf.RoundToInt(this.m_LastConfig.CropRect[3] * 2f / 3f), this.m_LastConfig.CropRect[3]);
                    break;
                case "3:4":
                    this.m_LastConfig.CropRect = new Vector4(this.m_LastConfig.CropRect[0], this.m_LastConfig.CropRect[1], Mathf.RoundToInt(this.m_LastConfig.CropRect[3] * 3f / 4f), this.m_LastConfig.CropRect[3]);
                    break;
                case "9:16":
                    this.m_LastConfig.CropRect = new Vector4(this.m_LastConfig.CropRect[0], this.m_LastConfig.CropRect[1], Mathf.RoundToInt(this.m_LastConfig.CropRect[3] * 9f / 16f), this.m_LastConfig.CropRect[3]);
                    break;
                // "Custom", or any unlisted text, only sets the flag and leaves the rectangle
                // unchanged.
                default:
                    this.m_LastConfig.IsCustomRatio = true;
                    break;
            }
            this.m_LastConfig.NotifyChanged(true, lastConfigData);
        }
    }

    private void OnOrientationChanged(int index)
    {
        if (this.m_LastConfig != null)
        {
            string lastConfigData = this.m_LastConfig.WriteToString();
            float aspectRatio = 1f * this.m_LastConfig.CropRect[2] / this.m_LastConfig.CropRect[3];
            // Width and height are swapped only when the requested tab differs from the current
            // shape. Example: 400x300 with index 1 becomes 300x400. A matching tab still sends a
            // notification.
            if (aspectRatio >= 1f && index == 1 || aspectRatio < 1f && index == 0)
            {
                this.m_LastConfig.CropRect = new Vector4(this.m_LastConfig.CropRect[0], this.m_LastConfig.CropRect[1], this.m_LastConfig.CropRect[3], this.m_LastConfig.CropRect[2]);
            }
            this.m_LastConfig.NotifyChanged(true, lastConfigData);
        }
    }

    private void Start()
    {
        // Index 1 turns crop mode on; any other index turns it off.
        this.m_TabControl_AreaTab.onActived += delegate (int index)
        {
            if (this.m_LastConfig != null)
            {
                string lastConfigData = this.m_LastConfig.WriteToString();
                this.m_LastConfig.IsCrop = (index == 1);
                this.m_LastConfig.NotifyChanged(true, lastConfigData);
            }
        };
        // After the on-screen rectangle is moved or resized, its position and size are read back
        // into the config. Unlike the other handlers, this one passes false to NotifyChanged.
        Mosaic_Preview.Current.mosaic_CropRect.onChanged += delegate
        {
            if (this.m_LastConfig != null)
            {
                string lastConfigData = this.m_LastConfig.WriteToString();
                Mosaic_Preview.Current.mosaic_CropRect.ExtractPositionAndSize(this.m_LastConfig);
                this.m_LastConfig.NotifyChanged(false, lastConfigData);
            }
        };
        this.m_PopUpListRoot_AreaRatio.onSelectMenuItemWithHistory += new SBPopupListRoot.SBMenuItemListDelegate(this.OnAspectRatioItemSelected);
        this.m_TabControl_AreaOrientation.onActived += new SBTabControl.IntDelegate(this.OnOrientationChanged);
    }

    private void Awake()
    {
        Mosaic_Properties_Original.Current = this;
    }
}
