/*
 * Filters the color library by search text and by the bricks currently selected, groups the
 * matching colors by color family, and draws family buttons and per-category tile containers into
 * two flow layouts. drawColorTile(string) rebuilds lastSearchResult, drawColorFamilies shows one
 * button per matching family, and drawColorTile(family, result) fills the tile area with the first
 * family's colors; clicking a button redraws from the stored result without filtering again.
 * Buttons, containers and tiles are created once, cached in dictionaries and reused, and unused
 * ones are parked under ColorFinder.current.TempTrForHide instead of destroyed. Update does the
 * first draw once the library is loaded and retries price lookups that were not ready.
 */
using Script.StudioZenject.Signals.Model;
using Studio.Application.Configuration;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Utility;
using Studio.DataModel.Info;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using Script.StudioZenject;
using Script.Supports;
using Script.UI_Script.RightPanel.ColorPalette;

public class ColorPaletteScrollViewPanel : MonoBehaviour
{
    /// <summary>
    /// Shared by every instance and loaded from Resources the first time a draw method needs them.
    /// </summary>
    private static GameObject ColorTilePrefab;
    private static GameObject ColorContainerPrefab;
    private static GameObject ColorFamilyPrefab;

    /// <summary>
    /// Caches of created objects keyed by category label (nickname, else name), LDraw color code
    /// and color family; each object is built once and afterwards only moved between its flow
    /// layout and the hide transform.
    /// </summary>
    private Dictionary<string, GameObject> colorCategoryNameToCotainerGODic = new Dictionary<string, GameObject>();
    private Dictionary<int, GameObject> colorCodeToColorTileGODic = new Dictionary<int, GameObject>();
    private Dictionary<StudioColorFamily, GameObject> colorFamilyTypeToGODic = new Dictionary<StudioColorFamily, GameObject>();


    [SerializeField]
    private ColorPaletteFilterConfig colorPaletteFilterConfig;

    private UIScrollView colorTileScrollView;

    private UIFlow flowLayout_colorFamilies;
    private UIFlow flowLayout_colorTiles;

    /// <summary>
    /// Update redraws while this is false and then sets it true; OnHandleMetaInfoUpdated clears it
    /// to ask for one more redraw.
    /// </summary>
    private bool isNeedRedraw;

    // FindColor 라이브러리를 불러오기 전에 그리는 로직이 실행되어 발생하는 오류를 해결하기 위한 필드들
    public Dictionary<StudioColorFamily, List<StudioColor>> lastSearchResult;
    public delegate void ColorTileDelegate(ColorTile colorTile);
    public ColorTileDelegate onColorSelected;
    public delegate void BoolIntDelegate(bool isOver, int colorCode);
    public BoolIntDelegate onHoverColor;

    /// <summary>
    /// Tiles whose price info was missing at draw time; Update retries them each frame and drops
    /// each one once its lookup succeeds.
    /// </summary>
    private HashSet<ColorTile> updateTileSet_Price = new HashSet<ColorTile>();

    private UIScrollBar verticalScrollBar;

    private IFeatureFlags _featureFlags;

    /// <summary>
    /// Used as each container's onResizeWidget: recomputes the scroll view bounds and flags both
    /// flow layouts to reposition on their next update rather than at once.
    /// </summary>
    private void UpdateFlowLayout()
    {
        colorTileScrollView.InvalidateBounds();

        flowLayout_colorTiles.repositionNow = true;
        flowLayout_colorFamilies.repositionNow = true;
    }

    /// <summary>
    /// Button callback: redraws tiles from the stored lastSearchResult without filtering again,
    /// then resets the scroll position.
    /// </summary>
    private void OnSelectingColorFamily(ColorPalette_ColorFamily colorFamily)
    {
        drawColorTile(colorFamily, lastSearchResult);
        colorTileScrollView.ResetPosition();
    }

    /// <summary>
    /// Rebuilds lastSearchResult from the whole library, keeping a color only if it passes every
    /// keyword and, when the filter config is on, the selection check, then redraws buttons and the
    /// first family's tiles. The dictionary is cleared in place rather than replaced, so holders of
    /// the reference see the new result.
    /// </summary>
    public void drawColorTile(string filterText)
    {
        if (lastSearchResult == null)
        {
            lastSearchResult = new Dictionary<StudioColorFamily, List<StudioColor>>();
        }
        else { lastSearchResult.Clear(); }

        Dictionary<StudioColorFamily, List<StudioColor>> colorFamilyDic = IColorLibrary.Instance.ColorFamilyDic;

        List<LDrawModel> lDrawModelList = new List<LDrawModel>();
        // Distinct models of the selected parts; parts without a model are skipped. With nothing
        // selected the list stays empty.
        if (colorPaletteFilterConfig != null && colorPaletteFilterConfig.IsOn)
        {
            foreach (var part in SelectionManager.Instance.SelectingList)
            {
                if (part.Model != null && !lDrawModelList.Contains(part.Model))
                {
                    lDrawModelList.Add(part.Model);
                }
            }
        }

        string[] keywordList = null;
        bool isNumFound = false;
        // isNumFound is set once the whole filter text parses as an integer and then stays set for
        // the remaining families, e.g. "21" switches to code sorting but "red 21" does not.
        foreach (StudioColorFamily key in colorFamilyDic.Keys)
        {
            List<StudioColor> studioColorList = new List<StudioColor>(colorFamilyDic[key]);

            // Input String Check
            keywordList = filterText?.Split(' ');

            // 숫자 입력값 필터 추가 2025.05.09
            if (_featureFlags.GetFlag(OptionalFeature.ColorPalette_NumericFilter))
            {
                // Only the whole filter text is parsed here; single numeric keywords are handled
                // in the keyword loop below.
                if(!isNumFound && !string.IsNullOrEmpty(filterText))
                {
                    isNumFound = int.TryParse(filterText, out var _);
                }

                if(isNumFound)
                {
                    // Orders by category first so the tile pass still meets each category as one
                    // run, then by the shown code, LDD code or BL ID depending on the second flag.
                    studioColorList.Sort((x, y) =>
                    {
                        var value = BaseColorLibrary.CompareCategories(x, y);
                        if (value != 0)
                        {
                            return value;
                        }

                        if(_featureFlags.GetFlag(OptionalFeature.ColorPalette_ShowLDDColorCodes))
                        {
                            return x.LDDColorCode.CompareTo(y.LDDColorCode);
                        }
                        else
                        {
                            return x.BLColorID.CompareTo(y.BLColorID);
                        }                        
                    }
                    );
                }
            }

            foreach (StudioColor studioColor in studioColorList)
            {
                // A null filter text skips the text check entirely; otherwise every non-empty
                // keyword must match, and repeated spaces only produce empty keywords that are
                // ignored.
                if (keywordList != null)
                {
                    bool isComplianceKeyword = true;
                    foreach (string keyword in keywordList)
                    {
                        if (string.IsNullOrEmpty(keyword))
                        {
                            continue;
                        }

                        // 숫자 입력값 필터 추가 2025.05.09
                        if (_featureFlags.GetFlag(OptionalFeature.ColorPalette_NumericFilter) && int.TryParse(keyword, out var num))
                        {
                            // A numeric keyword matches as a prefix of the shown code: with BL
                            // IDs, "2" matches 2 and 21 but not 12. Without the numeric flag,
                            // digits are matched against the names like any other text.
                            var str = _featureFlags.GetFlag(OptionalFeature.ColorPalette_ShowLDDColorCodes)
                                        ? studioColor.LDDColorCode.ToString()
                                        : studioColor.BLColorID.ToString();
                            isComplianceKeyword &= str.StartsWith(keyword);
                            continue;
                        }

                        // Text keywords are compared in lower case, as substrings.
                        if (!studioColor.ColorName.ToLower().Contains(keyword.ToLower()))
                        {
                            // When the colour name does not match, the keyword fails only if both
                            // the nickname (when present) and the category name lack it. So a
                            // colour matches when the keyword is in either one.
                            if (
                                (
                                    string.IsNullOrEmpty(studioColor.CategoryNickName) ||
                                    !studioColor.CategoryNickName.ToLower().Contains(keyword.ToLower())
                                ) &&
                                !studioColor.CategoryName.ToLower().Contains(keyword.ToLower())
                            )
                            {
                                isComplianceKeyword = false;
                            }
                        }
                    }
                    if (!isComplianceKeyword)
                    {
                        continue;
                    }
                }

                // Filter This Check
                if (colorPaletteFilterConfig != null && colorPaletteFilterConfig.IsOn)
                {
                    // Every selected model must accept the color; user-level submodels are not
                    // checked, and a model that is not a BL item rejects all colors.
                    bool isComplianceFilter = true;
                    foreach (var lDrawModel in lDrawModelList)
                    {
                        if (lDrawModel.IsUserLevelSubModel == false)
                        {
                            if (lDrawModel.IsBLItem == false)
                            {
                                isComplianceFilter = false;
                                break;
                            }

                            // When limited to an active building palette that lists colored
                            // bricks, the color must appear in that palette's list for the brick,
                            // keyed by OriginalFilename or, if that is empty, FileName.
                            if (colorPaletteFilterConfig != null && colorPaletteFilterConfig.WithinTheSelectedBuildingPalette && PaletteDataBase.Instance.ActiveBuildingPalette.IsHavingColoredBricks)
                            {
                                string ldrawBrickKey = string.IsNullOrEmpty(lDrawModel.OriginalFilename) ? lDrawModel.FileName : lDrawModel.OriginalFilename;

                                if (PaletteDataBase.Instance.ActiveBuildingPalette.AvailableColorDic.ContainsKey(ldrawBrickKey) &&
                                    PaletteDataBase.Instance.ActiveBuildingPalette.AvailableColorDic[ldrawBrickKey].Contains(studioColor.LDrawColorCode))
                                {
                                    continue;
                                }

                                isComplianceFilter = false;
                                break;
                            }
                            else if (colorPaletteFilterConfig != null && colorPaletteFilterConfig.IsOn)
                            {
                                // Missing meta info rejects the color for now and subscribes to
                                // the model's onMetaInfoModified, whose handler makes Update run
                                // the whole search again.
                                if (IBrickMetaInfoService.Instance.GetMetaInfo(lDrawModel.ModelName) == null)
                                {
                                    EventDelegate.Add(lDrawModel.onMetaInfoModified, OnHandleMetaInfoUpdated);
                                    isComplianceFilter = false;
                                    break;
                                }

                                // The LDraw code is converted to a BL color ID; no color info for
                                // the model and that ID rejects the color.
                                if (IBrickMetaInfoService.Instance.GetColorInfo(lDrawModel.ModelName, IColorLibrary.Instance.GetBLColorIdFromLDrawId(studioColor.LDrawColorCode)) == null)
                                {
                                    isComplianceFilter = false;
                                    break;
                                }
                            }
                        }
                    }

                    // Outside building-palette mode a color that passed must also be available in
                    // the BL catalog, which is the only check left when nothing is selected.
                    if(!colorPaletteFilterConfig.WithinTheSelectedBuildingPalette & isComplianceFilter == true)
                    {
                        isComplianceFilter = IColorLibrary.Instance.IsAvailableInBLCatalog(studioColor.LDrawColorCode);
                    }

                    if (!isComplianceFilter)
                    {
                        continue;
                    }
                }

                // Families with no match never get a key, so drawColorFamilies shows no button for
                // them.
                if (!lastSearchResult.ContainsKey(key))
                {
                    lastSearchResult.Add(key, new List<StudioColor>());
                }
                lastSearchResult[key].Add(studioColor);
            }
        }

        // Buttons are drawn first so the tile area can start with the first child of the family
        // flow layout; with no matches that is null and the tile area is just emptied.
        drawColorFamilies(lastSearchResult);
        var colorFamilies = flowLayout_colorFamilies.GetChildList();
        ColorPalette_ColorFamily colorFamily = null;
        foreach (var tr in colorFamilies)
        {
            colorFamily = tr.GetComponent<ColorPalette_ColorFamily>();
            break;
        }
        drawColorTile(colorFamily, lastSearchResult);
    }
    /// <summary>
    /// Clearing the flag makes the next Update rerun the search with
    /// ColorFinder.current.mLastKeyword.
    /// </summary>
    private void OnHandleMetaInfoUpdated()
    {
        isNeedRedraw = false;
    }

    //Color Tile Widget drawing
    public void drawColorTile(ColorPalette_ColorFamily colorFamily, Dictionary<StudioColorFamily, List<StudioColor>> searchResult)
    {
        updateTileSet_Price.Clear();

        var children = flowLayout_colorTiles.GetChildList();
        foreach (Transform child in children)
        {
            child.SetParent(ColorFinder.current.TempTrForHide);
        }

        if (colorFamily == null)
        {
            return;
        }

        List<StudioColor> studioColorList = searchResult[colorFamily.LDrawColorFamily];

        GameObject colorWidgetContainerGO = null;
        string lastCategoryName = null;

        ColorTileContainerWidget colorTileContainerWidget = null;

        List<ColorTileContainerWidget> showingContainerList = new List<ColorTileContainerWidget>();

        if (ColorContainerPrefab == null)
        {
            ColorContainerPrefab = Resources.Load("ColorTileContainerPrefab") as GameObject;
        }

        if (ColorTilePrefab == null)
        {
            ColorTilePrefab = Resources.Load("ColorTile") as GameObject;
        }

        foreach (var studioColor in studioColorList)
        {
            var categoryName = studioColor.CategoryNickName;
            if (string.IsNullOrEmpty(categoryName))
            {
                categoryName = studioColor.CategoryName;
            }

            // Setting widget container
            if (lastCategoryName != categoryName)
            {
                lastCategoryName = categoryName;
                // A reused container may still hold tiles from an earlier draw, so those are
                // parked before this draw adds its own.
                if (colorCategoryNameToCotainerGODic.TryGetValue(categoryName, out colorWidgetContainerGO))
                {
                    colorWidgetContainerGO.transform.SetParent(flowLayout_colorTiles.transform);
                    colorTileContainerWidget = colorWidgetContainerGO.GetComponent<ColorTileContainerWidget>();
                    var tileChildList = colorTileContainerWidget.getChildList();
                    foreach (var tileGO in tileChildList)
                    {
                        tileGO.SetParent(ColorFinder.current.TempTrForHide);
                    }
                }
                else
                {
                    // A new container gets its title with "Colours" spelled "Colors", reports
                    // resizes to UpdateFlowLayout, gives its title colliders this panel's tag and
                    // is anchored across the flow layout's parent.
                    colorWidgetContainerGO = GameObject.Instantiate(ColorContainerPrefab);
                    colorWidgetContainerGO.transform.SetParent(flowLayout_colorTiles.transform);
                    colorWidgetContainerGO.transform.localScale = Vector3.one;
                    colorWidgetContainerGO.name = categoryName;

                    colorTileContainerWidget = colorWidgetContainerGO.GetComponent<ColorTileContainerWidget>();
                    colorTileContainerWidget.setTitle(categoryName.Replace("Colours", "Colors"));
                    colorTileContainerWidget.onResizeWidget = UpdateFlowLayout;

                    BoxCollider[] childCollider = colorWidgetContainerGO.GetComponent<CollapsableWidget>().goTitle.GetComponentsInChildren<BoxCollider>();
                    foreach (BoxCollider collider in childCollider)
                    {
                        collider.tag = this.gameObject.tag;
                    }

                    UIWidget container_uiWidget = colorWidgetContainerGO.GetComponent<UIWidget>();
                    container_uiWidget.leftAnchor.target = flowLayout_colorTiles.transform.parent;
                    container_uiWidget.rightAnchor.target = flowLayout_colorTiles.transform.parent;
                    container_uiWidget.leftAnchor.absolute = 0;
                    container_uiWidget.rightAnchor.absolute = 0;
                    container_uiWidget.topAnchor.absolute = 0;
                    container_uiWidget.bottomAnchor.absolute = 0;

                    colorCategoryNameToCotainerGODic.Add(categoryName, colorWidgetContainerGO);
                }
                showingContainerList.Add(colorTileContainerWidget);
            }

            // Setting color tile from widget container
            GameObject colorTileGO;
            // Tiles are keyed by LDraw code; a reused tile is moved into whichever container is
            // being filled now.
            if (colorCodeToColorTileGODic.TryGetValue(studioColor.LDrawColorCode, out colorTileGO))
            {
                colorTileContainerWidget.addTileGO(colorTileGO);
            }
            else
            {
                colorTileGO = Object.Instantiate(ColorTilePrefab);
                colorTileGO.name = studioColor.LDrawColorCode.ToString();
                colorTileGO.tag = this.gameObject.tag;
                UIWidget tile_uiWidget = colorTileGO.GetComponent<UIWidget>();
                tile_uiWidget.leftAnchor.target = colorWidgetContainerGO.transform;
                tile_uiWidget.rightAnchor.target = colorWidgetContainerGO.transform;
                tile_uiWidget.leftAnchor.absolute = 0;
                tile_uiWidget.rightAnchor.absolute = 0;

                // Depth 2 for the swatch and 3 for the label keep the text drawn over the color.
                colorTileGO.transform.Find("Tile").GetComponent<UISprite>().depth = 2;

                // Label text is set only when the tile is created, so reused tiles keep their
                // first text; with the numeric flag a color named "Red" with code 5 reads "Red
                // (5)".
                UILabel tileName = colorTileGO.transform.Find("Text").GetComponent<UILabel>();

                // Text를 보여주는 LDD 숫자 코드로 할건지 여부
                if (_featureFlags.GetFlag(OptionalFeature.ColorPalette_NumericFilter))
                {
                    if (_featureFlags.GetFlag(OptionalFeature.ColorPalette_ShowLDDColorCodes))
                    {
                        tileName.text = $"{studioColor.ColorName} ({studioColor.LDDColorCode})";
                    }
                    else
                    {
                        tileName.text = $"{studioColor.ColorName} ({studioColor.BLColorID})";
                    }
                }
                else
                    tileName.text = studioColor.ColorName;

                tileName.depth = 3;

                colorTileGO.GetComponent<ColorTile>().LDrawColorCode = studioColor.LDrawColorCode;
                colorTileGO.GetComponent<ColorTile>().onHover += OnColorHover;
                colorTileGO.GetComponent<UIEventListener>().onSelect = OnColorSelected;

                colorTileContainerWidget.addTileGO(colorTileGO);

                colorCodeToColorTileGODic.Add(studioColor.LDrawColorCode, colorTileGO);
            }

            // Set Price
            var tile = colorTileGO.GetComponent<ColorTile>();
            // Price text is cleared on every draw and filled only with the filter on and exactly
            // one BL item selected; a failed lookup queues the tile for Update.
            tile.PriceStr = null;
            if (colorPaletteFilterConfig != null && colorPaletteFilterConfig.IsOn)
            {
                // Check selecting count and model number
                if (SelectionManager.Instance.SelectingCount == 1 && SelectionManager.Instance.SelectingList[0].Model.IsBLItem)
                {
                    // Check color tile has the color and update the price info
                    if (!UpdateColorTilePriceInfoString(tile, SelectionManager.Instance.SelectingList[0].Model.ModelName))
                    {
                        updateTileSet_Price.Add(tile);
                    }
                }

                // The sub text label holds the price mark; the main label's right edge moves in by
                // 32 to leave it room, and back to 0 when the mark is hidden.
                tile.m_Label_Text.rightAnchor.absolute = -32;
                tile.m_Label_SubText.gameObject.SetActive(true);
            }
            else
            {
                tile.m_Label_Text.rightAnchor.absolute = 0;
                tile.m_Label_SubText.gameObject.SetActive(false);
            }

            tile.UpdateCustomColorIcon(studioColor);
        }

        // Each visible container lays out its own tiles before the outer layout is repositioned at
        // once.
        foreach (ColorTileContainerWidget containerWidget in showingContainerList)
        {
            containerWidget.UpdateFlowLayout();
        }

        flowLayout_colorTiles.Reposition();
    }

    /// <summary>
    /// Hides all family buttons, then shows one for each key of searchResult, creating and caching
    /// any that are missing. Child components are looked up here if Start has not run yet.
    /// </summary>
    private void drawColorFamilies(Dictionary<StudioColorFamily, List<StudioColor>> searchResult)
    {
        if (flowLayout_colorFamilies == null)
        {
            getChildComponents();
        }

        var children = flowLayout_colorFamilies.GetChildList();
        foreach (Transform child in children)
        {
            child.SetParent(ColorFinder.current.TempTrForHide);
        }

        if (ColorFamilyPrefab == null)
        {
            ColorFamilyPrefab = Resources.Load("ColorFamily") as GameObject;
        }

        GameObject colorWidgetContainerGO;

        foreach (var colorFamilyType in searchResult.Keys)
        {
            if (this.colorFamilyTypeToGODic.TryGetValue(colorFamilyType, out colorWidgetContainerGO))
            {
                colorWidgetContainerGO.transform.SetParent(flowLayout_colorFamilies.transform);
            }
            else
            {
                colorWidgetContainerGO = GameObject.Instantiate(ColorFamilyPrefab);
                colorWidgetContainerGO.transform.SetParent(flowLayout_colorFamilies.transform);
                colorWidgetContainerGO.transform.localScale = Vector3.one;

                colorWidgetContainerGO.tag = this.tag;

                var colorFamilyWidget = colorWidgetContainerGO.GetComponent<ColorPalette_ColorFamily>();
                // Setting Text makes the widget look up its sprite and label, which the Color
                // setter below needs.
                colorFamilyWidget.Text = "";
                colorFamilyWidget.LDrawColorFamily = colorFamilyType;
                // Unspecified is the "All" button with a clear swatch, Clear gets a white tint on
                // its own sprite, and other families take their color from the library.
                if (colorFamilyWidget.LDrawColorFamily == StudioColorFamily.Unspecified)
                {
                    colorFamilyWidget.Text = "All";
                    colorFamilyWidget.Color = Color.clear;
                }
                else if (colorFamilyWidget.LDrawColorFamily == StudioColorFamily.Clear)
                {
                    colorFamilyWidget.Color = Color.white;
                    colorFamilyWidget.SpriteName = "color-palette-bw"; // need special sprite for transparent
                }
                else
                {
                    colorFamilyWidget.Color = IColorLibrary.Instance.GetColorForFamily(colorFamilyType);
                }

                colorFamilyWidget.onSelected = OnSelectingColorFamily;

                colorFamilyTypeToGODic.Add(colorFamilyType, colorWidgetContainerGO);
            }
        }

        flowLayout_colorFamilies.repositionNow = true;
        resetScrollBarPosition();
    }

    /// <summary>
    /// Container names hold the category label, so they are ordered by ColorUtils' category index;
    /// indices 3 and 1 give 2, so the second container comes first.
    /// </summary>
    private int OnCustomSortForColorCategory(Transform a, Transform b)
    {
        int valueA = ColorUtils.IndexOfCategoryNameForSort(a.name);
        int valueB = ColorUtils.IndexOfCategoryNameForSort(b.name);
        return valueA - valueB;
    }

    /// <summary>
    /// Children are found by exact names; if one is renamed, Find returns null and the chained call
    /// throws.
    /// </summary>
    private void getChildComponents()
    {
        colorTileScrollView = transform.Find("ColorTilesScrollViewParent").Find("ColorTilesScrollView").GetComponent<UIScrollView>();
        flowLayout_colorTiles = colorTileScrollView.transform.Find("flowLayout").GetComponent<UIFlow>();

        flowLayout_colorFamilies = transform.Find("ColorFamiliesScrollViewParent").Find("ColorFamiliesScrollView").Find("flowLayout").GetComponent<UIFlow>();

        verticalScrollBar = transform.Find("ColorTilesScrollViewParent").Find("OverlayPanelForScrollBar").Find("Scrollbar").GetComponent<UIScrollBar>();
    }

    /// <summary>
    /// Does nothing before getChildComponents has run; otherwise makes the bar full size at value
    /// 0.
    /// </summary>
    public void resetScrollBarPosition()
    {
        if (verticalScrollBar == null)
        {
            return;
        }

        verticalScrollBar.barSize = 1;
        verticalScrollBar.value = 0;
    }

    /// <summary>
    /// Every draw reads _featureFlags, which is resolved here, and the tile layout is switched to
    /// sort its containers with OnCustomSortForColorCategory.
    /// </summary>
    private void Start()
    {
        getChildComponents();
        _featureFlags = ProjectContext.Instance.Container.Resolve<IFeatureFlags>();

        flowLayout_colorTiles.sorting = UIFlow.Sorting.Custom;
        flowLayout_colorTiles.onCustomSort = OnCustomSortForColorCategory;
    }

    private void Update()
    {
        // 가끔 해당 라이브러리를 불러오기 전에 그리는 로직이 실행되어 발생하는 문제가 있다.
        // 이 문제를 해결하기 위해 해당 인스턴스가 초기화되고나서 해당 로직을 실행
        if (IColorLibrary.Instance != null && IColorLibrary.Instance.IsLoaded && !isNeedRedraw)
        {
            drawColorTile(ColorFinder.current.mLastKeyword);
            isNeedRedraw = true;
        }

        // Retries queued price lookups against the first selected part's model; successes are
        // collected and removed after the loop because a HashSet cannot change while it is
        // enumerated.
        if (updateTileSet_Price.Count != 0)
        {
            HashSet<ColorTile> resolvedSet = new HashSet<ColorTile>();
            foreach (var tile in updateTileSet_Price)
            {
                if (UpdateColorTilePriceInfoString(tile, SelectionManager.Instance.SelectingList[0].Model.ModelName))
                {
                    resolvedSet.Add(tile);
                }
            }

            foreach (var tile in resolvedSet)
            {
                updateTileSet_Price.Remove(tile);
            }
        }
    }

    /// <summary>
    /// Converts the tile's LDraw code to a BL color ID and, when price info exists for that item
    /// and color, writes the configured price, currency and price mark and returns true; otherwise
    /// leaves the tile as is and returns false.
    /// </summary>
    private bool UpdateColorTilePriceInfoString(ColorTile colorTile, string blItemNo)
    {
        var iBrickPriceInfo = IBrickMetaInfoService.Instance.GetBLBrickPriceInfo(blItemNo, IColorLibrary.Instance.GetBLColorIdFromLDrawId(colorTile.LDrawColorCode));
        if (iBrickPriceInfo != null)
        {
            var price = BrickPriceInfoExtensions.GetPriceWithConfig(iBrickPriceInfo, IPriceGuidePreferences.Instance);
            var mark = ColorUtils.GetMarksForPrice((float)price);

            var currency = ICurrencyInfoService.Instance.DefaultCurrency;
            colorTile.UpdatePriceInfoString(price, currency);
            colorTile.m_Label_SubText.text = mark;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Forwards tile hover events to onHoverColor when a listener is set.
    /// </summary>
    private void OnColorHover(bool isOver, int colorCode)
    {
        if (onHoverColor != null)
        {
            onHoverColor(isOver, colorCode);
        }
    }

    /// <summary>
    /// NGUI's onSelect also fires with false on deselect; only a selection is forwarded, as the
    /// tile component.
    /// </summary>
    private void OnColorSelected(GameObject obj, bool isSelected)
    {
        if (isSelected && onColorSelected != null)
        {
            onColorSelected(obj.GetComponent<ColorTile>());
        }
    }
}
