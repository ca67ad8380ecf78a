/*
 * Lays out the parts list of one step on an instruction page. It filters the step's parts, sorts
 * them by a weighted size and packs their thumbnails into rows within an available width. It then
 * reuses, creates or destroys child part items to match. UpdateAll is the main path: it reads the
 * cached step data through StepItemMeta, positions each child, resizes its own widget, and
 * finishes with UpdateStyle for the background and count fonts. Clicks and drags select this list
 * in the current page view, and resize drags report a normalized rect through BelleMexWrapper,
 * recording undo only at drag end.
 */
using Studio.DataModel.Info;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class Ins_PageDesign_StepItem_PartList : MonoBehaviour, Script.InstructionMaker.IDepthSetter
{
    public Transform m_Container;
    public UIEventListener m_EventListener;
    public GameObject m_GameObject_Controller;
    public GameObject m_GameObject_ResizeBar;
    bool m_isForRendering = false;
    /// <summary>
    /// PartListRect captured at resize-drag start. It is sent as the previous value with every drag
    /// report so that the final undo spans the whole drag.
    /// </summary>
    Rect m_oldRect;
    public SBPopupListRoot m_PopUpListRoot_ContextMenu;
    public UIEventListener m_ResizeBar_Right;
    /// <summary>
    /// background of parts list
    /// </summary>
    public SBRoundedRect m_RoundedRect_Background;
    public UIWidget m_Widget;

    /// <summary>
    /// Prefab handed to the factory each time UpdateAll needs more children than the container
    /// holds.
    /// </summary>
    [SerializeField]
    [Tooltip("Prefab for Step Item Part Item on Instruction Page Design")]
    private GameObject stepItemPartItemPrefab;
    private Ins_PageDesign_StepItem_PartItem_Factory _pageDesignStepItemPartItemPrefabFactory;

    /// <summary>
    /// Set both by CheckIsHidedByEmtpy and by UpdateAll. It is true when no part qualifies for
    /// display.
    /// </summary>
    public bool IsHidedByEmptyPartsList { get; set; }

    bool IsSelected { get; set; }
    bool IsHover { get; set; }

    public bool IsForRendering {
        get
        {
            return m_isForRendering;
        }

        set
        {
            m_isForRendering = value;
        }
    }

    public Ins_PageDesign_StepItem ParentStepItem { get; set; }

    /// <summary>
    /// Multiplies every pixel measure in the layout, including fonts, paddings, spacing, margins
    /// and border sizes.
    /// </summary>
    int m_componentScale = 1;
    public int ComponentScale {
        get
        {
            return m_componentScale;
        }

        set
        {
            m_componentScale = value;
        }
    }

    /// <summary>
    /// Row-width bound when the list is not anchored to a corner. It is also the divisor that turns
    /// pixel positions into the stored normalized rect.
    /// </summary>
    public float StepWidth { get; set; }

    public float StepHeight { get; set; }

    public Ins_PageDesign_StepItemMeta StepItemMeta { get; set; }

    /// <summary>
    /// Writes straight into the cached step data, so DepthController changes persist as
    /// PartsListDepth.
    /// </summary>
    public int Depth {
        set
        {
            StepItemMeta.CachedStepItemData.PartsListDepth = value;
        }
    }

    /// <summary>
    /// this will cause GetPartList.
    /// </summary>
    public void CheckIsHidedByEmtpy()
    {
        // The list counts as hidden unless at least one part has a model that is not a user-level
        // submodel. An empty list yields true, and a null meta leaves the flag unchanged.
        if (StepItemMeta == null)
            return;
        List<LDrawPart> partsList = StepItemMeta.PartList;
        IsHidedByEmptyPartsList = true;
        foreach (LDrawPart part in partsList)
        {
            if (part.Model != null && !part.Model.IsUserLevelSubModel)
            {
                IsHidedByEmptyPartsList = false;
                return;
            }
        }
    }

    /// <summary>
    /// update with the latest GetPartList result.
    /// the purpose of this design is to decrease the CPU usage.
    /// </summary>
    public void UpdateAll()
    {
        Ins_StepItemData stepItemData = StepItemMeta.CachedStepItemData;

        // When the parts list is switched off, the widget is hidden and nothing else runs,
        // including UpdateStyle.
        m_Widget.gameObject.SetActive(stepItemData.IsShow_PartList);
        if (!stepItemData.IsShow_PartList)
        {
            return;
        }

        // Filtering works on a copy, so StepItemMeta.PartList keeps its submodel entries.
        List<LDrawPart> partsList = new List<LDrawPart>(StepItemMeta.PartList);
        partsList.RemoveAll(part => part.Model == null || part.Model.IsUserLevelSubModel);

        int _partItemActiveCount = 0;
        // Ascending by a weighted bounding-box extent in which height counts most. Extents of 10,
        // 20 and 5 on x, y and z score 3 + 12 + 1.75 = 16.75. Equal scores fall back to colour
        // code, then part name.
        partsList.Sort((a, b) =>
        {
            Vector3 diffA = a.getRightBottomFarCorner() - a.getLeftTopNearCorner();
            float valueA = diffA.x * 0.3f + diffA.z * 0.35f + diffA.y * 0.6f;
            Vector3 diffB = b.getRightBottomFarCorner() - b.getLeftTopNearCorner();
            float valueB = diffB.x * 0.3f + diffB.z * 0.35f + diffB.y * 0.6f;
            if (valueA > valueB)
                return 1;
            else if (valueA < valueB)
                return -1;
            else
            {
                int compare = a.ColorCode - b.ColorCode;
                if (compare != 0)
                {
                    return compare;
                }
                return a.PartName.CompareTo(b.PartName);
            }
        });
        List<Rect> rects = new List<Rect>();
        List<Texture> textures = new List<Texture>();
        float _x = 0, _y = 0, _width = 0, _height = 0,
            _maxRight = 0, _maxBottom = 0;
        float _fontSize = Ins_FontManager.ConvertFontSizePointsToPixels(stepItemData.PartsListFontSize) * ComponentScale;
        // Paddings come in x = left, y = right, z = top, w = bottom order, already in scaled
        // pixels.
        Vector4 paddings = Ins_StyleHelper.LengthUnit.ConvertUnits(stepItemData.PartsListPaddingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels) * ComponentScale;
        float _paddingLeft = paddings.x, _paddingRight = paddings.y, _paddingTop = paddings.z, _paddingBottom = paddings.w;

        Vector2 itemSpacing = Ins_StyleHelper.LengthUnit.ConvertUnits(stepItemData.PartsListSpacingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels) * ComponentScale;
        float _itemSpacingX = itemSpacing.x, _itemSpacingY = itemSpacing.y;

        float _validateMaxRight = 0;

        // When the list is anchored to a right corner, it grows leftwards. That changes which edge
        // limits the row width and, later, where the widget moves.
        Ins_StepItem_CornerT sic = ParentStepItem.GetStepItemCorner(m_Widget);
        bool _isForExtendToleft = (sic == Ins_StepItem_CornerT.RightBottom ||
            sic == Ins_StepItem_CornerT.RightTop);
        // _validateMaxRight is the x past which an item wraps to a new row. Unanchored lists may
        // use the whole step width.
        if (sic == Ins_StepItem_CornerT.None)
            _validateMaxRight = StepWidth;
        else
        {
            // Right-anchored example: x 300, width 100 and left padding 5 give 395. Left-anchored
            // example: StepWidth 500, x 120 and right padding 5 give 375.
            if (_isForExtendToleft)
            {
                _validateMaxRight = Mathf.CeilToInt(m_Widget.transform.localPosition.x + m_Widget.localSize.x) - _paddingLeft;
            }
            else
                _validateMaxRight = Mathf.CeilToInt(StepWidth - m_Widget.transform.localPosition.x) - _paddingRight;

            // A stored width fraction caps the limit. For example, 0.4 of a step width of 500
            // gives 200, and min(200, 375) = 200.
            if (!Vertex.FastApproximately(stepItemData.PartListRect.width, 0))
                _validateMaxRight = (int)Mathf.Min(Mathf.RoundToInt(stepItemData.PartListRect.width * StepWidth), _validateMaxRight);
        }
        Rect maxItemRect = new Rect();
        bool isReachRight = true;
        Texture partsTexture;
        float partScale = Ins_PageDesign_StepItem_PartItem.PartItemScaleBase * stepItemData.PartsListPartScale;
        float _maxWidth = StepWidth;
        // Lowest yMin of the shifted rects, which is zero or negative. It sets the widget height
        // at the end.
        float _bottomMoreRoomForScheme = 0;
        Vector2 partCountOffsets = Ins_StyleHelper.LengthUnit.ConvertUnits(StepItemMeta.CachedStepItemData.PartsListFontOffsetInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, -1) * ComponentScale;
        // avoid change back from empty scheme
        if (stepItemData.SerializedStepIndex >= 0)
        {
            for (int i = 0; i < partsList.Count; i++)
            {
                LDrawPart part = partsList[i];

                if (part.Model == null || part.Model.IsUserLevelSubModel)
                    continue;

                // create a texture and set size
                Vector2 imgUnits;
                // CreateTexture returns the thumbnail and reports its size in imgUnits, which gets
                // an 8 px per-scale margin below.
                partsTexture = TextureSizeManager.CreateTexture(part, partScale, ComponentScale, out imgUnits);
                _width = imgUnits.x + 8 * ComponentScale;
                _height = imgUnits.y + 8 * ComponentScale;
                // Keeps each item wide enough for its label: floor(log10 n) + 2 font-sizes covers
                // the digits plus "x". A count of 12 at font size 18 needs 18 * 3 = 54.
                _width = Mathf.Max(_width, _fontSize * (2 + Mathf.FloorToInt(Mathf.Log10(StepItemMeta.GetPartCount(part)))));
                // _maxWidth shrinks to the narrowest item width plus side paddings seen so far,
                // bounded by StepWidth. The row limit is raised to at least this value.
                _maxWidth = Mathf.Min(_maxWidth, _width + _paddingLeft + _paddingRight);
                if (_validateMaxRight < _maxWidth)
                {
                    _validateMaxRight = _maxWidth;
                }

                // The first item starts at the left padding, one item height below -paddingBottom.
                if (i == 0)
                {
                    _x = _paddingLeft;
                    _y = -_height - _paddingBottom;
                }

                // Wrapping moves to the next row, lowered by this item's height plus spacing.
                // isReachRight stays false for every later item.
                if (_x + _width > _validateMaxRight)
                {
                    _x = _paddingLeft;
                    _y -= _height + _itemSpacingY;

                    isReachRight = false;
                }
                // _maxRight records the widest row reached, including the right padding. It
                // becomes the widget width.
                _maxRight = Mathf.Max(_maxRight, _x + _width + _paddingRight);

                // find space
                Rect rectInUnits = new Rect(_x, _y, _width, _height);
                bool isOverlap;
                // After a wrap, a rect whose top is above -paddingBottom is dropped so that its
                // top sits there. For example, yMax 10 with padding 4 moves it down 14. Otherwise,
                // placed rects are tested for overlap. Every pass, including the last, lowers the
                // rect by 2 px per scale.
                do
                {
                    isOverlap = false;
                    if (!isReachRight && rectInUnits.yMax > -_paddingBottom)
                    {
                        isOverlap = true;
                        rectInUnits.y -= rectInUnits.yMax + _paddingBottom;
                    }
                    else
                    {
                        foreach (Rect rect in rects)
                        {
                            if (rectInUnits.Overlaps(rect))
                            {
                                isOverlap = true;
                                break;
                            }
                        }
                    }
                    rectInUnits.y -= 2 * ComponentScale;
                }
                while (isOverlap);
                // Room below the thumbnail for the count label, equal to the font size plus its
                // vertical offset.
                rectInUnits.y -= _fontSize + partCountOffsets.y;
                _x += _width + _itemSpacingX;

                rects.Add(rectInUnits);
                textures.Add(partsTexture);
                // Because && binds first, maxItemRect is the first item, or the tallest item
                // placed before any wrap.
                if (i == 0 || isReachRight && maxItemRect.height < rectInUnits.height)
                {
                    maxItemRect.Set(rectInUnits.x, rectInUnits.y, rectInUnits.width, rectInUnits.height);
                }
            }

            // Shifts every rect so that maxItemRect's top lands on -paddingBottom. For example, y
            // -60, height 40 and padding 4 give -16, and each y gains 16.
            int halfHeightExtend = (int)(maxItemRect.y + maxItemRect.height + _paddingBottom);
            for (int k = 0; k < rects.Count; k++)
            {
                rects[k] = new Rect(rects[k].x, rects[k].y - halfHeightExtend, rects[k].width, rects[k].height);
                if (rects[k].yMin < _bottomMoreRoomForScheme)
                    _bottomMoreRoomForScheme = rects[k].yMin;
            }

            // Rects and the filtered, sorted parts share indexes. Children are reused in container
            // order, and only missing ones are created.
            for (int i = 0; i < rects.Count; i++)
            {
                LDrawPart part = partsList[i];

                if (part.Model == null || part.Model.IsUserLevelSubModel)
                {
                    continue;
                }

                Rect rect = rects[i];
                Transform tfPartItem = null;
                if (i < m_Container.childCount)
                {
                    tfPartItem = m_Container.GetChild(i);
                }
                Ins_PageDesign_StepItem_PartItem partItem;
                if (tfPartItem == null)
                {
                    // instantiate a part item
                    partItem = _pageDesignStepItemPartItemPrefabFactory.Create(stepItemPartItemPrefab);
                    // New items are activated, parented to the container with unit scale, and
                    // given the list's rendering mode. Reused items keep their earlier setup.
                    GameObject go = partItem.gameObject;
                    go.SetActive(true);
                    go.transform.SetParent(m_Container);
                    go.transform.localScale = Vector3.one;
                    partItem.IsForRendering = IsForRendering;
                }
                else
                {
                    partItem = tfPartItem.GetComponent<Ins_PageDesign_StepItem_PartItem>();
                }

                // Textures smaller than 8 px per scale still get that minimum box.
                partItem.TextureWidth = Mathf.Max(textures[i].width, 8 * ComponentScale);
                partItem.TextureHeight = Mathf.Max(textures[i].height, 8 * ComponentScale);
                partItem.m_texture.mainTexture = textures[i];

                UIWidget widget = partItem.GetComponent<UIWidget>();
                // The widget is sized before layout so that UpdateLayout centres the texture
                // against the new rect.
                widget.SetRect(rect.x, rect.y, rect.width, rect.height);

                // SetComponentScale re-lays out only on a scale change, so UpdateLayout is also
                // called explicitly.
                partItem.SetComponentScale(ComponentScale);
                partItem.SetFontStyle(stepItemData.PartsListFontFamily, stepItemData.PartsListFontStyle, stepItemData.PartsListFontSize, stepItemData.PartsListFontColor);
                partItem.UpdateLayout();

                partItem.Count = StepItemMeta.GetPartCount(part);
                partItem.Part = part;
                // On a new item, StepItemData is still null during the UpdateLayout above, so its
                // label is placed by the UpdateStyle call at the end.
                partItem.StepItemData = StepItemMeta.CachedStepItemData;
                // Forces the count text to be rewritten even when Count kept its value.
                partItem.IsNeedUpdateAll = true;
                partItem.UpdateAll();

                _partItemActiveCount++;
            }
        }

        // With no placed items, the list is hidden. Existing children are left in the container.
        if (_partItemActiveCount == 0)
        {
            m_Widget.gameObject.SetActive(false);
            IsHidedByEmptyPartsList = true;
        }
        else
        {
            IsHidedByEmptyPartsList = false;
            m_Widget.gameObject.SetActive(true);

            int oldWidth = m_Widget.width;
            // The height covers the lowest rect depth, a 4 px per-scale margin, top padding and
            // the label. For example, -120, scale 1, padding 5, font 18 and offset 0 give 147.
            m_Widget.height = Mathf.CeilToInt(-(int)_bottomMoreRoomForScheme + 4 * ComponentScale + _paddingTop + (_fontSize + partCountOffsets.y));
            // The width is the larger of the widest row and the narrowest item width with
            // paddings.
            m_Widget.width = Mathf.CeilToInt(Mathf.Max(_maxRight, _maxWidth));
            // A right-anchored list keeps its right edge fixed. Growing from 100 to 140 moves x by
            // -40.
            if (_isForExtendToleft)
            {
                m_Widget.transform.localPosition += new Vector3(-(m_Widget.width - oldWidth), 0);
            }
            // Surplus children are removed from the end. DestroyImmediate lowers childCount at
            // once, so indexes stay valid.
            for (int i = m_Container.childCount - 1; i >= _partItemActiveCount; i--)
            {
                DestroyImmediate(m_Container.GetChild(i).gameObject);
            }
        }

        UpdateStyle();
    }

    /// <summary>
    /// NGUI hover callback; it updates the hover flag and the shown controls.
    /// </summary>
    void OnHover(bool isOver)
    {
        IsHover = isOver;
        UpdateSelectionState();
    }

    /// <summary>
    /// NGUI click callback; it selects this step's parts list in the current page view, if one
    /// exists.
    /// </summary>
    void OnClick()
    {
        if (Ins_PageDesign_PageView.Current != null)
            Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.PartList);
    }

    /// <summary>
    /// Normalizes the widget rect. x, the bottom y (localPosition.y minus height) and the width are
    /// divided by StepWidth, and the height by StepHeight. For example, x 100 with StepWidth 500
    /// gives 0.2.
    /// </summary>
    void HandleUpdateLayout(bool useUndo = true)
    {
        BelleMexWrapper.Instance.Ins_PageDesign_ChangePartsListRect(
        StepItemMeta.ContentsItemData as Ins_StepItemData,
        m_oldRect,
        new Rect(m_Widget.transform.localPosition.x / StepWidth, (m_Widget.transform.localPosition.y - m_Widget.height) / StepWidth, m_Widget.width / StepWidth, m_Widget.height / StepHeight),
        useUndo);
    }

    void Start()
    {
        // A resize drag records the old rect at start, reports without undo on each move, and
        // reports with undo at the end.
        m_ResizeBar_Right.onDragEnd += (GameObject obj) =>
        {
            if (Ins_PageDesign_PageView.Current != null)
                Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.PartList);
            HandleUpdateLayout();
        };

        m_ResizeBar_Right.onDragStart += (GameObject obj) =>
        {
            if (Ins_PageDesign_PageView.Current != null)
                Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.PartList);
            m_oldRect = StepItemMeta.CachedStepItemData.PartListRect;
        };
        m_ResizeBar_Right.onDrag += (GameObject obj, Vector2 delta) =>
        {
            if (Ins_PageDesign_PageView.Current != null)
                Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.PartList);
            HandleUpdateLayout(false);
        };

        // Dragging the list body only selects it; its rect is not reported here.
        m_EventListener.onDragEnd += (GameObject obj) =>
        {
            if (Ins_PageDesign_PageView.Current != null)
                Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.PartList);
        };
        m_EventListener.onDragStart += (GameObject obj) =>
        {
            if (Ins_PageDesign_PageView.Current != null)
                Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.PartList);
        };

        m_PopUpListRoot_ContextMenu.onSelectMenuItem += HandleSelectMenuItem;
        // Static event, so the handler must be removed in OnDestroy.
        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleSelectingComponentChanged;
        // The stored depth is applied before the first selection sync.
        GetComponent<DepthController>().Depth = StepItemMeta.CachedStepItemData.PartsListDepth;
        HandleSelectingComponentChanged();
    }

    private void OnDestroy()
    {
        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleSelectingComponentChanged;
    }

    /// <summary>
    /// "Thumbnail angle" opens the angle window for the displayed parts. Saving stores the angles,
    /// clears those parts' cached textures and rebuilds the list. Any other item is treated as a
    /// depth command.
    /// </summary>
    void HandleSelectMenuItem(SBMenuItem item)
    {
        if (item.OriginalText == "Thumbnail angle")
        {
            List<LDrawPart> partsList = new List<LDrawPart>(StepItemMeta.PartList);
            partsList.RemoveAll(part => part.Model == null || part.Model.IsUserLevelSubModel);
            List<PartInfo> partInfoList = PartInfoService.Instance.GetCustomPreviewAngleListFromLDrawPartsList(partsList);
            PartsThumbnailAngleSettingWindow.Instantiate(partInfoList, ModelLibrary.Instance).onClickSave += () =>
            {
                PartInfoService.Instance.SetCustomPreviewAngle(partInfoList);
                foreach (LDrawPart part in partsList)
                {
                    RenderTextureGenerator.ClearTextureCache(part);
                }
                UpdateAll();
            };
            return;
        }

        int _oldDepth = StepItemMeta.CachedStepItemData.PartsListDepth;
        GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
        int _newDepth = StepItemMeta.CachedStepItemData.PartsListDepth;
        // The depth change is reported with a range widened by one beyond both the old and new
        // depth, in the direction of the move.
        if (_newDepth > _oldDepth)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponentDepth(StepItemMeta.CachedStepItemData,
                Ins_StepItem_ComponentT.PartsList,
                _oldDepth - 1, _newDepth + 1, true);
        }
        else
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponentDepth(StepItemMeta.CachedStepItemData,
                Ins_StepItem_ComponentT.PartsList,
                _oldDepth + 1, _newDepth - 1, true);
        }
    }

    void UpdatePartsListBackground()
    {
        if (StepItemMeta == null)
            return;
        Ins_StepItemData stepItemData = StepItemMeta.ContentsItemData as Ins_StepItemData;

        // A disabled background or border turns into a clear colour, and a disabled border has
        // zero thickness. Thickness and radius scale with the component.
        m_RoundedRect_Background.UpdateTexture(m_Widget.width, m_Widget.height,
            stepItemData.IsPartsListUseBackground ? stepItemData.PartsListBgColor : Color.clear,
            stepItemData.IsPartsListUseBorder ? stepItemData.PartsListBorderThickness * ComponentScale : 0,
            stepItemData.IsPartsListUseBorder ? stepItemData.PartsListBorderColor : Color.clear,
            stepItemData.PartsListBorderRadius * ComponentScale);
        // The background object is hidden only when both background and border are off.
        if (!stepItemData.IsPartsListUseBackground && !stepItemData.IsPartsListUseBorder)
        {
            m_RoundedRect_Background.gameObject.SetActive(false);
        }
        else
        {
            m_RoundedRect_Background.gameObject.SetActive(true);
        }
    }

    void UpdatePartCountFont()
    {
        if (StepItemMeta == null)
            return;
        Ins_StepItemData stepItemData = StepItemMeta.ContentsItemData as Ins_StepItemData;
        // Pushes the current font settings to every child and re-places its label. Children
        // without the part item component are skipped.
        for (int i = 0; i < m_Container.childCount; i++)
        {
            Ins_PageDesign_StepItem_PartItem partItem = m_Container.GetChild(i).GetComponent<Ins_PageDesign_StepItem_PartItem>();
            if (partItem == null)
                continue;
            partItem.SetFontStyle(stepItemData.PartsListFontFamily, stepItemData.PartsListFontStyle, stepItemData.PartsListFontSize, stepItemData.PartsListFontColor);
            partItem.UpdateFontStyle();
        }
    }

    public void UpdateStyle()
    {
        UpdatePartsListBackground();
        UpdatePartCountFont();
    }

    /// <summary>
    /// update Selection State
    /// </summary>
    void UpdateSelectionState()
    {
        // In rendering mode, controls are never toggled. Otherwise, hover shows the controller,
        // the resize bar appears only when selected, and the controller hides when the list is
        // neither hovered nor selected.
        if (!IsForRendering)
        {
            if (IsSelected || IsHover)
            {
                m_GameObject_Controller.SetActive(true);
                m_GameObject_ResizeBar.SetActive(IsSelected);
            }
            else
            {
                m_GameObject_Controller.SetActive(false);
            }
        }
    }

    void HandleSelectingComponentChanged()
    {
        if (!IsForRendering)
        {
            // Needs a current page view whenever the list is not rendering, since it is
            // dereferenced directly.
            IsSelected = Ins_PageDesign_PageView.Current.SelectingStepItemMeta == StepItemMeta
                && Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.PartList;

            // A selected list claims the depth-controller slot. An unselected list clears the slot
            // only if the slot holds its own controller.
            if (IsSelected)
            {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>())
            {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
            }
            UpdateSelectionState();
        }
    }

    /// <summary>
    /// Zenject injects the factory that UpdateAll uses for new part items.
    /// </summary>
    [Inject]
    public void Init(Ins_PageDesign_StepItem_PartItem_Factory pageDesignStepItemPartItemPrefabFactory)
    {
        _pageDesignStepItemPartItemPrefabFactory = pageDesignStepItemPartItemPrefabFactory;
    }
}
