/*
 * Filters the colour library by search text, groups the matches by colour family, and shows one
 * family at a time as colour tiles inside category containers. A redraw starts from
 * drawColorTile(string). It rebuilds lastSearchResult, lays out family buttons through
 * drawColorFamilies, then draws the first family through drawColorTile(family, result). The tiles
 * are limited to colours registered through AddColor. A redraw runs either when SearchString is
 * assigned, or in Update when isNeedRedraw is false and the colour library is loaded. Update also
 * fills in the price of each drawn tile from the first selected part's model. Tile hover and
 * selection are passed on through onHoverColor and onColorSelected.
 */
using System.Collections.Generic;
using SolsaRio;
using Script;
using Script.Supports;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using UnityEngine;
using ApplicationServices = Studio.Application.Services;
using ApplicationPreferences = Studio.Application.Preferences;
using ApplicationUtility = Studio.Application.Utility;

namespace PriviNex.UI
{
    /// <summary>
    /// Caches tile, container and family GameObjects by colour code, category name and family.
    /// Redraws re-parent the cached objects instead of destroying them.
    /// </summary>
    public class ColorPickerUIBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Signature of onColorSelected, which receives the ColorTile component of the tile whose
        /// selection changed.
        /// </summary>
        public delegate void ColorTileDelegate(ColorTile colorTile);

        /// <summary>
        /// Signature of onHoverColor, which receives the same hover flag and LDraw colour code that
        /// each tile reports to OnColorHover.
        /// </summary>
        public delegate void BoolIntDelegate(bool isOver, int colorCode);

        /// <summary>
        /// Prefabs are static, so they are shared by every picker instance. Each is loaded from
        /// Resources on first use.
        /// </summary>
        private static GameObject ColorTilePrefab;
        private static GameObject ColorContainerPrefab;
        private static GameObject ColorFamilyPrefab;

        /// <summary>
        /// Maps each family to the colours that passed the last text filter, in library order. It
        /// stays null until the first search, and each search clears and refills it in place.
        /// </summary>
        public Dictionary<StudioColorFamily, List<StudioColor>> lastSearchResult;

        /// <summary>
        /// Keyed by LDraw colour code, this is the set of colours allowed to appear as tiles. A
        /// colour in lastSearchResult but not in this dictionary is never drawn.
        /// </summary>
        private readonly Dictionary<int, StudioColor> _colorDict = new Dictionary<int, StudioColor>();
        /// <summary>
        /// Only drawColorTile2 reads these models, to reject colours that any of them lacks data
        /// for.
        /// </summary>
        private readonly List<LDrawModel> _modelList = new List<LDrawModel>();

        /// <summary>
        /// Keyed by the displayed category name (nickname if present, otherwise category name).
        /// Entries are never removed, so a container outlives any search that hides it.
        /// </summary>
        private readonly Dictionary<string, GameObject> colorCategoryNameToCotainerGODic =
            new Dictionary<string, GameObject>();

        /// <summary>
        /// One tile per LDraw colour code, reused by every later draw.
        /// </summary>
        private readonly Dictionary<int, GameObject> colorCodeToColorTileGODic = new Dictionary<int, GameObject>();

        /// <summary>
        /// One family button per family, reused across searches.
        /// </summary>
        private readonly Dictionary<StudioColorFamily, GameObject> colorFamilyTypeToGODic =
            new Dictionary<StudioColorFamily, GameObject>();

        private string _searchString;
        private UIScrollView colorTileScrollView;
        private UIFlow flowLayout_colorFamilies;
        private UIFlow flowLayout_colorTiles;

        /// <summary>
        /// False means a redraw is pending. Update redraws once the colour library is loaded, then
        /// sets this to true. Setters below set it to false to request a redraw.
        /// </summary>
        private bool isNeedRedraw;
        /// <summary>
        /// Optional listener. OnColorHover checks it for null before calling.
        /// </summary>
        public BoolIntDelegate onHoverColor;

        public bool showUnavailable = false;

        /// <summary>
        /// Text is set by SetSuggestedColor together with suggestedColorTile.
        /// </summary>
        [SerializeField] private UILabel suggestedColorLabel;

        [SerializeField] private StudioColorSwatchUIBehaviour suggestedColorTile;

        /// <summary>
        /// Tiles placed by the most recent tile draw whose price has not yet been found. Update
        /// drains it, and each tile draw resets it.
        /// </summary>
        private readonly HashSet<ColorTile> updateTileSet_Price = new HashSet<ColorTile>();
        /// <summary>
        /// Assigned in getChildComponents. Until then it is null, which resetScrollBarPosition
        /// tolerates.
        /// </summary>
        private UIScrollBar verticalScrollBar;

        public string SearchString
        {
            get { return _searchString; }
            set
            {
                _searchString = value;
                // Every assignment, including an empty string, rebuilds the search result and the
                // tiles immediately.
                drawColorTile(_searchString);
            }
        }

        /// <summary>
        /// Reflects only the colours registered through AddColor, not the current search result.
        /// </summary>
        public bool IsEmpty
        {
            get { return _colorDict.Count == 0; }
        }

        /// <summary>
        /// Raised from OnColorSelected for every onSelect callback of a tile, whether the tile was
        /// selected or deselected.
        /// </summary>
        public event ColorTileDelegate onColorSelected;

        /// <summary>
        /// Set as each container's onResizeWidget and called after a tile selection. It marks both
        /// flows to reposition instead of laying them out immediately.
        /// </summary>
        private void UpdateFlowLayout()
        {
            colorTileScrollView.InvalidateBounds();
            flowLayout_colorTiles.repositionNow = true;
            flowLayout_colorFamilies.repositionNow = true;
        }

        /// <summary>
        /// Family button callback. It redraws from the existing lastSearchResult without filtering
        /// again, then scrolls the tile view back to its start.
        /// </summary>
        private void OnSelectingColorFamily(ColorPalette_ColorFamily colorFamily)
        {
            drawColorTile(colorFamily, lastSearchResult);
            colorTileScrollView.ResetPosition();
        }

        /// <summary>
        /// The label gets the colour name plus a suffix, for example a colour named Red reads "Red
        /// (Suggested)". The call also queues a redraw.
        /// </summary>
        public void SetSuggestedColor(int ldrawColorCode)
        {
            var color = ApplicationServices.IColorLibrary.Instance.GetStudioColorForLDrawCode(ldrawColorCode);
            suggestedColorTile.Color = color;
            var str = color.ColorName + " (Suggested)";
            suggestedColorLabel.text = str;
            isNeedRedraw = false;
        }

        /// <summary>
        /// Queues a redraw. Only drawColorTile2 filters by these models, while the redraw in Update
        /// calls drawColorTile(string).
        /// </summary>
        public void AddModel(LDrawModel model)
        {
            _modelList.Add(model);
            isNeedRedraw = false;
        }


        /// <summary>
        /// Converts the BrickColorInfo colour id to an LDraw code, then to a StudioColor. A
        /// duplicate code is ignored. Unlike the StudioColor overload, this one leaves isNeedRedraw
        /// unchanged, so no redraw is queued.
        /// </summary>
        public void AddColor(BrickColorInfo colorInfo)
        {
            var colorLDrawId = ApplicationServices.IColorLibrary.Instance.GetLDrawColorCodeFromBLId(colorInfo.ColorId);
            var color = ApplicationServices.IColorLibrary.Instance.GetStudioColorForLDrawCode(colorLDrawId);
            if (!_colorDict.ContainsKey(color.LDrawColorCode))
            {
                _colorDict.Add(color.LDrawColorCode, color);
            }
        }

        /// <summary>
        /// The first colour added for a code is kept, and later ones with the same code are
        /// ignored.
        /// </summary>
        public void AddColor(StudioColor color)
        {
            if (!_colorDict.ContainsKey(color.LDrawColorCode))
            {
                _colorDict.Add(color.LDrawColorCode, color);
            }

            isNeedRedraw = false;
        }

        /// <summary>
        /// _colorDict is emptied before SearchString is assigned, so the redraw that the setter
        /// runs finds no colours to show. Family buttons are still laid out from the library.
        /// </summary>
        public void Clear()
        {
            _colorDict.Clear();
            SearchString = string.Empty;
            _modelList.Clear();
        }

        /// <summary>
        /// colorFamily must be a key of lastSearchResult, or the indexer throws. Only colours added
        /// through AddColor survive, so an empty _colorDict yields an empty list.
        /// </summary>
        public List<StudioColor> UpdateColorListByFamily(StudioColorFamily colorFamily)
        {
            // For example, if the family lists codes 1, 4 and 5 and _colorDict holds only 4, the
            // result is the single colour with code 4.
            var resultByFamily = lastSearchResult[colorFamily];
            var result = new List<StudioColor>();

            foreach (var liveColor in resultByFamily)
            {
                if (_colorDict.ContainsKey(liveColor.LDrawColorCode))
                {
                    result.Add(liveColor);
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds lastSearchResult from the whole library, then shows the first family button in
        /// the flow layout. With no family buttons, only the tile area is emptied.
        /// </summary>
        public void drawColorTile(string filterText)
        {
            // Cleared in place rather than replaced, so anyone holding the dictionary sees the new
            // contents.
            if (lastSearchResult == null)
            {
                lastSearchResult = new Dictionary<StudioColorFamily, List<StudioColor>>();
            }
            else
            {
                lastSearchResult.Clear();
            }

            var colorFamilyDic = ApplicationServices.IColorLibrary.Instance.ColorFamilyDic;
            var colorListFound = new List<LDrawModel>();
            foreach (var part in SelectionManager.Instance.SelectingList)
                if (part.Model != null && !colorListFound.Contains(part.Model))
                    colorListFound.Add(part.Model);

            string[] searchTextArray = null;
            // Splitting on single spaces leaves empty tokens for repeated spaces. Those empty
            // tokens are skipped below.
            if (!string.IsNullOrEmpty(filterText)) searchTextArray = filterText.Split(' ');

            // Every family of the library is walked. A colour listed under more than one family is
            // tested and added separately for each list it appears in.
            foreach (var colorFamily in colorFamilyDic.Keys)
            foreach (var liveColor in colorFamilyDic[colorFamily])
            {
                // A null or empty filter leaves searchTextArray null, and every colour is kept.
                if (searchTextArray != null)
                {
                    var isMatched = true;

                    // Every token must match, so the terms combine as AND. A token found in
                    // ColorName passes. Otherwise the colour fails only if the token is absent from
                    // both the CategoryNickName (when present) and the CategoryName. For example,
                    // "dark blue" keeps "Dark Blue" but drops "Blue".
                    foreach (var searchText in searchTextArray)
                        if (!string.IsNullOrEmpty(searchText) &&
                            !liveColor.ColorName.ToLower().Contains(searchText.ToLower()))
                            if ((string.IsNullOrEmpty(liveColor.CategoryNickName) ||
                                !liveColor.CategoryNickName.ToLower().Contains(searchText.ToLower())) &&
                                !liveColor.CategoryName.ToLower().Contains(searchText.ToLower()))
                                isMatched = false;

                    if (!isMatched) continue;
                }

                // category
                if (!lastSearchResult.ContainsKey(colorFamily))
                    lastSearchResult.Add(colorFamily, new List<StudioColor>());
                // A family key is created only when at least one of its colours matches, so
                // families with no match get no button in drawColorFamilies.
                lastSearchResult[colorFamily].Add(liveColor);
            }

            drawColorFamilies(lastSearchResult);

            // Takes the first entry the family flow returns and stops. If there are no family
            // buttons, colorPalette stays null.
            var colorFamilies = flowLayout_colorFamilies.GetChildList();
            ColorPalette_ColorFamily colorPalette = null;
            foreach (var colorFamily in colorFamilies)
            {
                colorPalette = colorFamily.GetComponent<ColorPalette_ColorFamily>();
                break;
            }

            // After a search, the tiles always show this first family, even if the user had picked
            // another family before.
            drawColorTile(colorPalette, lastSearchResult);
        }

        /// <summary>
        /// Uses the same filtering as drawColorTile, plus a rule for each colour. Every model in
        /// _modelList that is not a user-level submodel must have known data for that colour, or
        /// the colour is dropped.
        /// </summary>
        public void drawColorTile2(string filterText)
        {
            if (lastSearchResult == null)
            {
                lastSearchResult = new Dictionary<StudioColorFamily, List<StudioColor>>();
            }
            else
            {
                lastSearchResult.Clear();
            }

            var colorFamilyDic = ApplicationServices.IColorLibrary.Instance.ColorFamilyDic;
            var colorListFound = new List<LDrawModel>();
            foreach (var part in SelectionManager.Instance.SelectingList)
                if (part.Model != null && !colorListFound.Contains(part.Model))
                    colorListFound.Add(part.Model);

            string[] searchTextArray = null;
            if (!string.IsNullOrEmpty(filterText)) searchTextArray = filterText.Split(' ');

            foreach (var colorFamily in colorFamilyDic.Keys)
            foreach (var liveColor in colorFamilyDic[colorFamily])
            {
                if (searchTextArray != null)
                {
                    var isMatched = true;

                    foreach (var searchText in searchTextArray)
                        if (!string.IsNullOrEmpty(searchText) &&
                            !liveColor.ColorName.ToLower().Contains(searchText.ToLower()))
                            if ((string.IsNullOrEmpty(liveColor.CategoryNickName) ||
                                !liveColor.CategoryNickName.ToLower().Contains(searchText.ToLower())) &&
                                !liveColor.CategoryName.ToLower().Contains(searchText.ToLower()))
                                isMatched = false;

                    if (!isMatched) continue;
                }

                // An empty _modelList keeps every matching colour, as drawColorTile(string) does.
                var isAllModelsHaveInfo = true;
                foreach (var model in _modelList)
                    if (!model.IsUserLevelSubModel)
                    {
                        // A model that is not a BL item rejects every colour, so one such model
                        // leaves the result empty.
                        if (!model.IsBLItem)
                        {
                            isAllModelsHaveInfo = false;
                            break;
                        }

                        // In this palette mode, the palette alone decides. The colour either moves
                        // on to the next model or is rejected, and the meta info lookups below are
                        // skipped.
                        if (PaletteDataBase.Instance.ActiveBuildingPalette.IsHavingColoredBricks &&
                            PaletteDataBase.Instance.ActiveBuildingPalette.IsUsingGroupedBrick)
                        {
                            var modelName = string.IsNullOrEmpty(model.OriginalFilename)
                                ? model.FileName
                                : model.OriginalFilename;
                            // With grouped coloured bricks, a palette entry for the model's
                            // original file name (or its file name) decides the colour. Otherwise
                            // the colour is rejected for this model.
                            if (PaletteDataBase.Instance.ActiveBuildingPalette.AvailableColorDic.ContainsKey(modelName) &&
                                PaletteDataBase.Instance.ActiveBuildingPalette.AvailableColorDic[modelName].Contains(liveColor.LDrawColorCode))
                                continue;

                            isAllModelsHaveInfo = false;
                            break;
                        }

                        // Wait MetaInfo Findished loading...
                        var blbrickInfo = IBrickMetaInfoService.Instance.GetMetaInfo(model.ModelName);
                        if (blbrickInfo == null)
                        {
                            // Meta info not loaded yet: the colour is dropped now, and the handler
                            // queues a redraw once the info arrives.
                            EventDelegate.Add(model.onMetaInfoModified,
                                OnHandleMetaInfoUpdated);
                            isAllModelsHaveInfo = false;
                            break;
                        }

                        // The colour is looked up by its BL colour id, converted from the LDraw
                        // code. A null result means the model has no entry for this colour, and
                        // the colour is dropped.
                        var blcolorInfo =
                            IBrickMetaInfoService.Instance.GetColorInfo(model.ModelName,
                                ApplicationServices.IColorLibrary.Instance.GetBLColorIdFromLDrawId(
                                    liveColor.LDrawColorCode));
                        if (blcolorInfo == null)
                        {
                            isAllModelsHaveInfo = false;
                            break;
                        }
                    }

                if (!isAllModelsHaveInfo) continue;
                // category
                if (!lastSearchResult.ContainsKey(colorFamily))
                    lastSearchResult.Add(colorFamily, new List<StudioColor>());
                lastSearchResult[colorFamily].Add(liveColor);
            }

            // From here on, the display steps are the same as in drawColorTile(string).
            drawColorFamilies(lastSearchResult);

            var colorFamilies = flowLayout_colorFamilies.GetChildList();
            ColorPalette_ColorFamily colorPalette = null;
            foreach (var colorFamily in colorFamilies)
            {
                colorPalette = colorFamily.GetComponent<ColorPalette_ColorFamily>();
                break;
            }

            drawColorTile(colorPalette, lastSearchResult);
        }

        /// <summary>
        /// Only queues a redraw. The next Update then runs drawColorTile(string), not
        /// drawColorTile2.
        /// </summary>
        private void OnHandleMetaInfoUpdated()
        {
            isNeedRedraw = false;
        }

        public void SetSelectedColor(int ldrawColorCode)
        {
        }

        /// <summary>
        /// Hides all current tiles by moving them under TempTrForHide, then re-parents only the
        /// ones for this family. A null family leaves the area empty.
        /// </summary>
        public void drawColorTile(ColorPalette_ColorFamily colorFamily,
            Dictionary<StudioColorFamily, List<StudioColor>> searchResult)
        {
            // Tiles from the previous draw stop receiving price updates once this set is reset.
            updateTileSet_Price.Clear();

            // The flow's direct children are the category containers. Moving them away hides every
            // tile, and the tiles stay inside their containers until they are re-added.
            foreach (var child in flowLayout_colorTiles.GetChildList())
                child.SetParent(ColorFinder.current.TempTrForHide);

            if (colorFamily == null)
                return;

            // Only colours of this family that are also in _colorDict are drawn.
            var resultList = UpdateColorListByFamily(colorFamily.LDrawColorFamily);


            // colorContainerGO and colorContainer carry over between iterations, so each tile
            // joins the container opened for the latest category change.
            GameObject colorContainerGO = null;
            string lastCategoryName = null;
            ColorTileContainerWidget colorContainer = null;
            var useContainerList = new List<ColorTileContainerWidget>();
            // If the resource is missing, the as cast leaves the prefab null, and Instantiate
            // below fails.
            if (ColorContainerPrefab == null)
                ColorContainerPrefab = Resources.Load("ColorTileContainerPrefab") as GameObject;

            if (ColorTilePrefab == null)
                ColorTilePrefab = Resources.Load("ColorTile") as GameObject;


            // A new container is opened only when the category changes from the previous colour,
            // so colours of one category are expected to be contiguous. A category met again
            // re-hides the tiles already in its container.
            foreach (var liveColor in resultList)
            {
                // The nickname takes priority over the category name. The container GameObject is
                // named with it, and that name is what the custom sort orders by.
                var categoryName = string.IsNullOrEmpty(liveColor.CategoryNickName)
                    ? liveColor.CategoryName
                    : liveColor.CategoryNickName;
                if (lastCategoryName != categoryName)
                {
                    lastCategoryName = categoryName;
                    // A cached container is attached to the flow again. Its old tiles are hidden,
                    // so only colours of this draw reappear in it.
                    if (colorCategoryNameToCotainerGODic.TryGetValue(categoryName, out colorContainerGO))
                    {
                        colorContainerGO.transform.SetParent(flowLayout_colorTiles.transform);
                        colorContainer = colorContainerGO.GetComponent<ColorTileContainerWidget>();

                        foreach (var child in colorContainer.getChildList())
                            child.SetParent(ColorFinder.current.TempTrForHide);
                    }
                    else
                    {
                        colorContainerGO = Instantiate(ColorContainerPrefab);
                        colorContainerGO.transform.SetParent(flowLayout_colorTiles.transform);
                        colorContainerGO.transform.localScale = Vector3.one;
                        colorContainerGO.name = categoryName;
                        colorContainer = colorContainerGO.GetComponent<ColorTileContainerWidget>();
                        // Only the displayed title is rewritten. The cache key and the GameObject
                        // name keep the original spelling.
                        colorContainer.setTitle(categoryName.Replace("Colours", "Colors"));
                        // Collapsing or resizing a container triggers a new layout of both flows.
                        colorContainer.onResizeWidget = UpdateFlowLayout;

                        // The title colliders, and later the tiles and family buttons, take this
                        // picker's tag.
                        foreach (var boxCollider in colorContainerGO.GetComponent<CollapsableWidget>().goTitle
                                     .GetComponentsInChildren<BoxCollider>()) boxCollider.tag = gameObject.tag;

                        var colorWidget = colorContainerGO.GetComponent<UIWidget>();
                        // Anchored to the flow's parent on both sides with zero offsets, so the
                        // container spans the full width of the scroll area.
                        colorWidget.leftAnchor.target = flowLayout_colorTiles.transform.parent;
                        colorWidget.rightAnchor.target = flowLayout_colorTiles.transform.parent;
                        colorWidget.leftAnchor.absolute = 0;
                        colorWidget.rightAnchor.absolute = 0;
                        colorWidget.topAnchor.absolute = 0;
                        colorWidget.bottomAnchor.absolute = 0;

                        colorCategoryNameToCotainerGODic.Add(categoryName, colorContainerGO);
                    }

                    // Each container opened in this draw is remembered so that its tile layout can
                    // be refreshed after all tiles are added. A category met twice is listed
                    // twice.
                    useContainerList.Add(colorContainer);
                }

                GameObject colorTileGO = null;
                // A tile is built once per colour code. A reused tile keeps the anchors it was
                // given under the container where it was first created.
                if (!colorCodeToColorTileGODic.TryGetValue(liveColor.LDrawColorCode, out colorTileGO))
                {
                    colorTileGO = Instantiate(ColorTilePrefab);
                    // The tile is named by its code, for example code 21 gives the name "21".
                    colorTileGO.name = liveColor.LDrawColorCode.ToString();
                    colorTileGO.tag = gameObject.tag;

                    var colorWidget = colorTileGO.GetComponent<UIWidget>();
                    // The anchors point at the container this tile is first placed in.
                    colorWidget.leftAnchor.target = colorContainerGO.transform;
                    colorWidget.rightAnchor.target = colorContainerGO.transform;
                    colorWidget.leftAnchor.absolute = 0;
                    colorWidget.rightAnchor.absolute = 0;

                    // The prefab must have children named "Tile" and "Text". Otherwise Find
                    // returns null and GetComponent throws a NullReferenceException.
                    var colorTile = colorTileGO.transform.Find("Tile").GetComponent<UISprite>();
                    // Depth 3 for the label over depth 2 for the swatch draws the name on top of
                    // the colour.
                    colorTile.depth = 2;

                    var colorNameLabel = colorTileGO.transform.Find("Text").GetComponent<UILabel>();
                    colorNameLabel.text = liveColor.ColorName;
                    colorNameLabel.depth = 3;

                    var colorTileObj = colorTileGO.GetComponent<ColorTile>();
                    colorTileObj.LDrawColorCode = liveColor.LDrawColorCode;
                    // Subscribed only once, when the tile is created, because the tile is cached
                    // afterwards.
                    colorTileObj.onHover += OnColorHover;
                    // onSelect is assigned rather than added, so this picker's handler replaces
                    // any other handler on the listener.
                    colorTileGO.GetComponent<UIEventListener>().onSelect = OnColorSelected;

                    colorContainer.addTileGO(colorTileGO);

                    colorCodeToColorTileGODic.Add(liveColor.LDrawColorCode, colorTileGO);
                }
                else
                {
                    // A cached tile is moved into the current category's container.
                    colorContainer.addTileGO(colorTileGO);
                }

                var colorTile1 = colorTileGO.GetComponent<ColorTile>();
                // The price text is cleared on every draw, and the sub-label stays hidden until
                // Update fills it.
                colorTile1.PriceStr = null;
                colorTile1.m_Label_Text.rightAnchor.absolute = 0;
                colorTile1.m_Label_SubText.gameObject.SetActive(false);
                colorTile1.UpdateCustomColorIcon(liveColor);
                // Queued so that Update can fill in its price once the info is available.
                updateTileSet_Price.Add(colorTile1);
            }

            // Each used container arranges its tiles first, then the tile flow is repositioned
            // immediately rather than on a later frame.
            foreach (var colorTileContainer in useContainerList) colorTileContainer.UpdateFlowLayout();

            flowLayout_colorTiles.Reposition();
        }

        /// <summary>
        /// Performs the same steps as drawColorFamilies.
        /// </summary>
        private void drawColorFamilies2(
            Dictionary<StudioColorFamily, List<StudioColor>> searchResult)
        {
            // Lets this run before Start has located the child components.
            if (flowLayout_colorFamilies == null) getChildComponents();

            foreach (var child in flowLayout_colorFamilies.GetChildList())
                child.SetParent(ColorFinder.current.TempTrForHide);

            if (ColorFamilyPrefab == null)
                ColorFamilyPrefab = Resources.Load("ColorFamily") as GameObject;

            foreach (var colorFamily in searchResult.Keys)
            {
                GameObject colorFamilyGO = null;
                if (colorFamilyTypeToGODic.TryGetValue(colorFamily, out colorFamilyGO))
                {
                    colorFamilyGO.transform.SetParent(flowLayout_colorFamilies.transform);
                }
                else
                {
                    colorFamilyGO = Instantiate(ColorFamilyPrefab);
                    colorFamilyGO.transform.SetParent(flowLayout_colorFamilies.transform);
                    colorFamilyGO.transform.localScale = Vector3.one;
                    colorFamilyGO.tag = tag;

                    var colorPalette = colorFamilyGO.GetComponent<ColorPalette_ColorFamily>();
                    colorPalette.Text = "";
                    colorPalette.LDrawColorFamily = colorFamily;
                    if (colorPalette.LDrawColorFamily == StudioColorFamily.All)
                    {
                        colorPalette.Text = "All";
                        colorPalette.Color = Color.clear;
                    }
                    else if (colorPalette.LDrawColorFamily == StudioColorFamily.BlackWhite)
                    {
                        colorPalette.Color = Color.white;
                        colorPalette.SpriteName = "color-palette-bw";
                    }
                    else
                    {
                        colorPalette.Color =
                            ApplicationServices.IColorLibrary.Instance.GetColorForFamily(colorFamily);
                    }

                    colorPalette.onSelected = OnSelectingColorFamily;

                    colorFamilyTypeToGODic.Add(colorFamily, colorFamilyGO);
                }
            }

            flowLayout_colorFamilies.repositionNow = true;
            resetScrollBarPosition();
        }

        /// <summary>
        /// The tile flow's direct children are the containers, whose names were set to their
        /// category name when they were created.
        /// </summary>
        private int OnCustomSortForColorCategory(Transform a, Transform b)
        {
            // For example, if a's name gives index 2 and b's gives 5, the result is -3.
            var ai = ColorUtils.IndexOfCategoryNameForSort(a.name);
            var bi = ColorUtils.IndexOfCategoryNameForSort(b.name);
            // Orders containers by the index that ColorUtils gives the category name, so the lower
            // index comes first.
            return ai - bi;
        }

        /// <summary>
        /// These child paths must match the prefab hierarchy. A missing level makes Find return
        /// null and the next call throw. Runs from Start, or earlier from drawColorFamilies if a
        /// redraw comes first.
        /// </summary>
        private void getChildComponents()
        {
            colorTileScrollView = transform.Find("ColorTilesScrollViewParent").Find("ColorTilesScrollView")
                .GetComponent<UIScrollView>();
            flowLayout_colorTiles = colorTileScrollView.transform.Find("flowLayout").GetComponent<UIFlow>();
            flowLayout_colorFamilies =
                transform.Find("ColorFamiliesScrollViewParent").Find("ColorFamiliesScrollView").Find("flowLayout")
                    .GetComponent<UIFlow>();

            verticalScrollBar =
                transform.Find("ColorTilesScrollViewParent").Find("OverlayPanelForScrollBar").Find("Scrollbar")
                    .GetComponent<UIScrollBar>();
        }

        /// <summary>
        /// Makes the bar full length and moves it to the start of its range.
        /// </summary>
        public void resetScrollBarPosition()
        {
            if (verticalScrollBar == null) return;
            verticalScrollBar.barSize = 1;
            verticalScrollBar.value = 0;
        }

        /// <summary>
        /// Custom sorting on the tile flow makes category containers follow
        /// OnCustomSortForColorCategory instead of child order.
        /// </summary>
        private void Start()
        {
            // Must come first, because flowLayout_colorTiles is only found there.
            getChildComponents();
            flowLayout_colorTiles.sorting = UIFlow.Sorting.Custom;
            flowLayout_colorTiles.onCustomSort = OnCustomSortForColorCategory;
        }

        private void Update()
        {
            // The library must be loaded, because drawColorTile reads its ColorFamilyDic. Each
            // pending request, however many were queued, leads to a single redraw here.
            if (ApplicationServices.IColorLibrary.Instance.IsLoaded && !isNeedRedraw)
            {
                drawColorTile(SearchString);
                isNeedRedraw = true;
            }

            // Tiles whose price info has not arrived stay in the set and are retried every frame.
            // Prices are looked up for the first selected part's model only.
            if (updateTileSet_Price.Count != 0 && SelectionManager.Instance.SelectingList.Count != 0 &&
                SelectionManager.Instance.SelectingList[0].Model != null)
            {
                // Found tiles are collected here and removed after the loop.
                var removeSet = new HashSet<ColorTile>();
                foreach (var tile in updateTileSet_Price)
                {
                    var blbrickInfo =
                        IBrickMetaInfoService.Instance.GetBLBrickPriceInfo(
                            SelectionManager.Instance.SelectingList[0].Model.ModelName,
                            ApplicationServices.IColorLibrary.Instance.GetBLColorIdFromLDrawId(tile.LDrawColorCode));
                    if (blbrickInfo != null)
                    {
                        // The price is computed with the user's price-guide preferences. It is
                        // cast to float for the marks text, which goes into the sub-label.
                        var priceStr = ApplicationUtility.BrickPriceInfoExtensions.GetPriceWithConfig(blbrickInfo,
                            ApplicationPreferences.IPriceGuidePreferences.Instance);

                        var price = ColorUtils.GetMarksForPrice((float)priceStr);

                        // The price is always shown in the default currency.
                        var currencyInfo = ICurrencyInfoService.Instance.DefaultCurrency;

                        tile.UpdatePriceInfoString(priceStr, currencyInfo);
                        tile.m_Label_SubText.text = price;

                        // A priced tile is not looked up again until a new draw queues it.
                        removeSet.Add(tile);
                    }
                }

                // Removed after the loop because a HashSet cannot be modified while it is being
                // enumerated.
                foreach (var tile in removeSet) updateTileSet_Price.Remove(tile);
            }
        }

        /// <summary>
        /// Passes a tile's hover state on to the external listener, if any.
        /// </summary>
        private void OnColorHover(bool isOver, int colorCode)
        {
            if (onHoverColor != null)
                onHoverColor(isOver, colorCode);
        }

        /// <summary>
        /// The isSelected flag is ignored, so deselection also raises onColorSelected.
        /// </summary>
        private void OnColorSelected(GameObject obj, bool isSelected)
        {
            if (onColorSelected != null)
                onColorSelected(obj.GetComponent<ColorTile>());

            // Selection can change a tile's size, so the scroll bounds and both flows are
            // recomputed.
            UpdateFlowLayout();
        }

        /// <summary>
        /// Builds the family button row from the search result's keys. Both searches call it before
        /// drawing tiles.
        /// </summary>
        private void drawColorFamilies(
            Dictionary<StudioColorFamily, List<StudioColor>> searchResult)
        {
            // Lets this run before Start has located the child components.
            if (flowLayout_colorFamilies == null) getChildComponents();

            // Hides every current family button, so only families present in this result reappear.
            foreach (var child in flowLayout_colorFamilies.GetChildList())
                child.SetParent(ColorFinder.current.TempTrForHide);

            if (ColorFamilyPrefab == null)
                ColorFamilyPrefab = Resources.Load("ColorFamily") as GameObject;

            // Buttons are re-attached in the order the dictionary returns its keys.
            foreach (var colorFamily in searchResult.Keys)
            {
                GameObject colorFamilyGO = null;
                // A cached button keeps the text, colour and callback it got when it was created.
                if (colorFamilyTypeToGODic.TryGetValue(colorFamily, out colorFamilyGO))
                {
                    colorFamilyGO.transform.SetParent(flowLayout_colorFamilies.transform);
                }
                else
                {
                    colorFamilyGO = Instantiate(ColorFamilyPrefab);
                    colorFamilyGO.transform.SetParent(flowLayout_colorFamilies.transform);
                    colorFamilyGO.transform.localScale = Vector3.one;
                    colorFamilyGO.tag = tag;

                    // Every button's text is empty except the All button. All has a clear colour,
                    // BlackWhite uses a white tint with its own sprite, and any other family gets
                    // its colour from the library.
                    var colorPalette = colorFamilyGO.GetComponent<ColorPalette_ColorFamily>();
                    colorPalette.Text = "";
                    colorPalette.LDrawColorFamily = colorFamily;
                    if (colorPalette.LDrawColorFamily == StudioColorFamily.All)
                    {
                        colorPalette.Text = "All";
                        colorPalette.Color = Color.clear;
                    }
                    else if (colorPalette.LDrawColorFamily == StudioColorFamily.BlackWhite)
                    {
                        colorPalette.Color = Color.white;
                        colorPalette.SpriteName = "color-palette-bw";
                    }
                    else
                    {
                        colorPalette.Color =
                            ApplicationServices.IColorLibrary.Instance.GetColorForFamily(colorFamily);
                    }

                    // Clicking a family button redraws the tiles for that family through
                    // OnSelectingColorFamily.
                    colorPalette.onSelected = OnSelectingColorFamily;

                    colorFamilyTypeToGODic.Add(colorFamily, colorFamilyGO);
                }
            }

            // Repositioning is deferred to the flow's next update, and the tile scroll bar returns
            // to its start.
            flowLayout_colorFamilies.repositionNow = true;
            resetScrollBarPosition();
        }
    }
}
