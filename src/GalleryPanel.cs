/*
 * Shows the current brick palette as a scrolling grid of rendered part thumbnails, grouped under
 * category title rows. Palette, preference, signal and UI events only set dirty flags, and Update
 * works these off on the main thread each frame. prepareCategoryTitlesAndBucketItemMap lays every
 * item out in a flat cell index and records a header offset per cell. prepareTextures sizes a
 * recycled pool of cells to the visible rows plus two, and repositionTextures maps that pool onto
 * the scrolled range. UpdateBrickTextures renders each assigned cell into its own Texture2D and
 * caches the camera info per item, while a background thread debounces search keyword changes and
 * refreshes the palette's cached search result.
 */
using Debug = UnityEngine.Debug;
using StudioFeatureTag = Script.Supports.StudioFeatureTag;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Beltarel.Core;
using Studio.Application;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.DataModel;
using Studio.DataModel.BackendData;
using Studio.DataModel.Camera;
using Studio.PreferencesFramework;
using Studio.Presentation.Services;
using Studio.Presentation.Utility;
using UnityEngine;
using Zenject;

/// <summary>
/// A MonoBehaviour whose services arrive through the injected Init method, which must run before
/// Start and Update.
/// </summary>
public class GalleryPanel : MonoBehaviour, IGalleryPanel
{
	public delegate void VoidDelegate();

	/// <summary>
	/// Set to this instance in both Start and OnEnable.
	/// </summary>
	public static GalleryPanel current;

	private IBuildingPalettePanel _buildingPalettePanel;

	private DiContainer _container;

	private IColorLibrary _colorLibrary;

	/// <summary>
	/// Backing field of CurrentPalette; assign through the property so the onChanged subscription
	/// moves with it.
	/// </summary>
	private BrickPalette _currenntPalette;

	/// <summary>
	/// When set, the next reposition pass skips FindCurrentCategory and scrolls back to
	/// _lastVisitCategory after the new layout, so the category at the top survives a resize,
	/// filter or size change.
	/// </summary>
	private bool _isNeedScrollToLastCategory;

	/// <summary>
	/// The category whose title sits nearest at or above the top of the view, written by
	/// FindCurrentCategory and ScrollToCategory.
	/// </summary>
	private Bucket _lastVisitCategory;

	private LoadedModelPartManager _loadedModelPartManager;

	[SerializeField]
	private GameObject _myCollectionDescriptionGameObject;

	private SignalBus _signalBus;

	private IBuildingPaletteService _buildingPaletteService;

	private Services.LDraw.IAsyncLDrawModelFlatteningService _flatteningService;

	public MonoBehaviour BuildingPalettePanel_Mono;

	/// <summary>
	/// Camera info returned by the first render of each item, kept so later renders reuse the same
	/// view and mouse drags can rotate it; cleared on palette change and in ReDraw.
	/// </summary>
	private Dictionary<BucketItem, CameraControlInfo> cameraTransformMap;

	/// <summary>
	/// Categories in display order, rebuilt on each layout pass; one title object is created per
	/// entry.
	/// </summary>
	private List<Bucket> categoryList = new List<Bucket>();

	/// <summary>
	/// Pixel distance from the top of the content to each category's title row.
	/// </summary>
	private Dictionary<Bucket, int> categoryYOffsetForTitleMap = new Dictionary<Bucket, int>();

	private string customDesc = "To add a part to a palette, right-click any part in the Master Palette, select \"Add to Palette\" and choose the palette you would like to add to.\n\nTo create a new palette, choose \"Config\" at the bottom of the palette list. \nYou can rename or delete any custom palette by selecting the corresponding option next to the palette name on the Custom Palettes Config Window.";

	private string customTitle = "Add parts to custom palettes that you manage";

	public Texture2D defaultTextureForLoading;

	private string hiddenDesc = "To hide a part from the main palette, right-click any part and select \"Hide\".\nYou can always restore parts by right-click on a part and select \"Restore\".";

	private string hiddenTitle = "Hide parts that you rarely use.";

	/// <summary>
	/// Flat cell index to item. Each category starts on a new row, so padding cells at the end of a
	/// category's last row have no entry and are hidden.
	/// </summary>
	private Dictionary<int, BucketItem> indexToBucketItemMap = new Dictionary<int, BucketItem>();

	/// <summary>
	/// Cell index to the header space above that cell's category, added to the row position when
	/// the cell is placed.
	/// </summary>
	private Dictionary<int, int> indexToYOffsetMap = new Dictionary<int, int>();

	/// <summary>
	/// The four flags below are set by event handlers and consumed in Update.
	/// </summary>
	private bool isNeedRedrawCategoryTitles = true;

	private bool isNeedReInit = true;

	private bool isNeedReposition = true;

	private bool isNeedResetScrollPos = true;

	/// <summary>
	/// Forces ChildListOfGridForBrickTexture to query the grid again after the pool size changes.
	/// </summary>
	private bool isNeedToUpdateChildOfGridForBrickTexture;

	private List<Transform> m_childListForBrickTexture;

	private bool m_isNeedUpdateBuildingPaletteSizeChanged;

	/// <summary>
	/// Header offset of the last category laid out; used for cells that have no entry in
	/// indexToYOffsetMap.
	/// </summary>
	private int m_LastOffset;

	private SBButton m_partDesignerButton;

	private UIWidget m_partDesignerWidget;

	/// <summary>
	/// Base cell size in pixels, reloaded from preferences.
	/// </summary>
	private int mItemWidth = 64;

	/// <summary>
	/// Set on the main thread by OnSearchKeywordChanged, read and cleared by the search thread.
	/// </summary>
	private bool mIsNeedtoUpdateSearch;

	/// <summary>
	/// Content height computed in repositionTextures; converts the scroll bar's 0..1 value to
	/// pixels and back.
	/// </summary>
	private float mTotalHeight;

	private string noSearchResult = "There are no results that match your search.";

	/// <summary>
	/// Size of the recycled cell pool; after prepareTextures it matches the grid's child count and
	/// texture2dList's length.
	/// </summary>
	private int numOfImage;

	/// <summary>
	/// Number of cells in the flat layout, row padding included.
	/// </summary>
	private int numOfItem;

	public VoidDelegate onGalleryPanelUpdated;

	/// <summary>
	/// The previous visible range; repositionTextures returns early when it is unchanged, and
	/// prepareTextures resets both to -1 to force a reassignment.
	/// </summary>
	private int prevEndIndex = -1;

	private int prevStartIndex = -1;

	/// <summary>
	/// Stopwatch time of the last keyword change; the search thread waits until 200 ms have passed
	/// since it.
	/// </summary>
	private long prevSearchTime;

	private string recentDesc = "Your recently used parts will be displayed here.";

	private string recentTitle = "Place a part in the viewport first to see recent parts.";

	private UIWidget scrollViewWidget;

	/// <summary>
	/// Shared clock read by both the main thread and the search thread.
	/// </summary>
	private Stopwatch sw = Stopwatch.StartNew();

	/// <summary>
	/// One render target per pool cell, index-matched with the grid's children.
	/// </summary>
	private List<Texture2D> texture2dList;

	public GameObject TexturePrefab;

	private Thread threadForSearch;

	private UILabel uiDescription;

	private UISprite uiDescription_icon;

	private UILabel uiDescription_title;

	private UIWidget uiDescriptionArea;

	private UIGrid uiGridForBrickTexture;

	private UIGrid uiGridForCategoryTitles;

	private UIPanel uiPanel;

	private UIScrollView uiScrollView;

	private UIScrollBar verticalScrollBar;

	/// <summary>
	/// Submodel palettes use cells 1.5 times as large, truncated to int: 64 becomes 96 and 70
	/// becomes 105.
	/// </summary>
	private int ItemWidth
	{
		get
		{
			if (CurrentPalette != null && CurrentPalette.IsASubmodelPalette)
			{
				return (int)(mItemWidth * 1.5f);
			}
			return mItemWidth;
		}
	}

	/// <summary>
	/// The setter moves the onChanged subscription from the old palette to the new one, so
	/// OnBucketUpdated follows only the current palette.
	/// </summary>
	private BrickPalette CurrentPalette
	{
		get
		{
			if (_currenntPalette == null)
			{
				// The palette is fetched lazily from the panel. It is assigned through the setter,
				// so onChanged is subscribed.
				CurrentPalette = TargetBuildingPalettePanel.BrickPaletteInstance;
			}
			return _currenntPalette;
		}
		set
		{
			if (_currenntPalette != null)
			{
				_currenntPalette.onChanged -= OnBucketUpdated;
			}
			_currenntPalette = value;
			if (_currenntPalette != null)
			{
				_currenntPalette.onChanged += OnBucketUpdated;
			}
		}
	}

	/// <summary>
	/// Resolved from BuildingPalettePanel_Mono on first use and cached.
	/// </summary>
	private IBuildingPalettePanel TargetBuildingPalettePanel
	{
		get
		{
			if (_buildingPalettePanel == null)
			{
				_buildingPalettePanel = BuildingPalettePanel_Mono.GetComponent<IBuildingPalettePanel>();
			}
			return _buildingPalettePanel;
		}
	}

	/// <summary>
	/// Cached child list; index i here is paired with texture2dList[i] in UpdateBrickTextures and
	/// resizeTexture.
	/// </summary>
	private List<Transform> ChildListOfGridForBrickTexture
	{
		get
		{
			if (m_childListForBrickTexture == null || isNeedToUpdateChildOfGridForBrickTexture)
			{
				m_childListForBrickTexture = uiGridForBrickTexture.GetChildList();
				isNeedToUpdateChildOfGridForBrickTexture = false;
			}
			return m_childListForBrickTexture;
		}
	}

	/// <summary>
	/// Turns a category's title offset into a scroll bar value; a null or unknown bucket scrolls to
	/// the top. Example: a title at 216 gives 192 after the 24-pixel title height is taken off, and
	/// with a total height of 1000 and a 400-pixel view the value is 192 / 600 = 0.32.
	/// </summary>
	public void ScrollToCategory(Bucket bucket)
	{
		int value = 0;
		value = 0;
		if (bucket != null && categoryYOffsetForTitleMap.TryGetValue(bucket, out value))
		{
			value -= 24;
		}
		verticalScrollBar.value = value * 1f / (mTotalHeight - scrollViewWidget.height);
		_lastVisitCategory = bucket;
	}

	/// <summary>
	/// Runs only while isNeedRedrawCategoryTitles is set. Sections come in this order: favourites,
	/// mode categories not already listed, custom parts, uncategorized parts, then the submodel
	/// root. The variable i tracks header space, starting at 24 and growing by 24 per category.
	/// </summary>
	private void prepareCategoryTitlesAndBucketItemMap()
	{
		if (uiPanel == null || uiGridForCategoryTitles == null || !isNeedRedrawCategoryTitles)
		{
			return;
		}
		indexToBucketItemMap.Clear();
		indexToYOffsetMap.Clear();
		categoryYOffsetForTitleMap.Clear();
		categoryList.Clear();
		m_LastOffset = 0;
		// Computed once from the current width, so a width change needs a new pass;
		// OnBuildingPaletteSizeChanged sets the flag for that.
		int numOfColumn = getNumOfColumn();
		int itemCount = 0;
		int i = 24;
		// The favourite list is picked by palette mode: Shape, BL or Color.
		IReadOnlyList<Bucket> readOnlyList = null;
		if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape)
		{
			readOnlyList = CurrentPalette.FavoriteCategories_XP;
		}
		else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.BL)
		{
			readOnlyList = CurrentPalette.FavoriteCategories_BL;
		}
		else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Color)
		{
			readOnlyList = CurrentPalette.FavoriteCategories_Color;
		}
		foreach (Bucket favoriteCategory in readOnlyList)
		{
			List<BucketItem> cachedBucketItemList = favoriteCategory.CachedBucketItemList;
			// Empty and meta categories get neither a title nor cells.
			if (cachedBucketItemList.Count == 0 || favoriteCategory.IsMetaCategory)
			{
				continue;
			}
			categoryList.Add(favoriteCategory);
			// Each header's y is 24 pixels for every earlier header, plus the item rows above it.
			// Before the first category, i = 24 and itemCount = 0, so y = 24.
			categoryYOffsetForTitleMap.Add(favoriteCategory, i + itemCount / numOfColumn * ItemWidth);
			// Grouped layout applies unless the palette does not group bricks or the mode is
			// Color. There each group key takes one cell, and an expanded group's members follow
			// in the cells right after it.
			if (!CurrentPalette.IsUsingGroupedBrick || Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Color)
			{
				for (int j = 0; j < cachedBucketItemList.Count; j++)
				{
					indexToBucketItemMap.Add(itemCount + j, cachedBucketItemList[j]);
					indexToYOffsetMap.Add(itemCount + j, i);
				}
				// Pads the category to whole rows: 10 items in 4 columns need ceil(2.5) = 3 rows,
				// or 12 cells. The next category then starts at index 12, and cells 10 and 11 stay
				// unmapped.
				itemCount += Mathf.CeilToInt(cachedBucketItemList.Count * 1f / numOfColumn) * numOfColumn;
			}
			else
			{
				int categoryCellCount = 0;
				foreach (KeyValuePair<BucketItem, List<BucketItem>> groupedBucketItem in favoriteCategory.GroupedBucketItemList)
				{
					// Assigning the delegate instead of adding one replaces the handler from any
					// earlier pass, so collapsing or expanding a group requests a relayout without
					// stacking handlers.
					groupedBucketItem.Key.onCollapsingStateChanged = delegate
					{
						OnBucketUpdated();
					};
					indexToBucketItemMap.Add(itemCount + categoryCellCount, groupedBucketItem.Key);
					indexToYOffsetMap.Add(itemCount + categoryCellCount, i);
					categoryCellCount++;
					if (!groupedBucketItem.Key.IsExpanding)
					{
						continue;
					}
					for (int k = 0; k < groupedBucketItem.Value.Count; k++)
					{
						indexToBucketItemMap.Add(itemCount + categoryCellCount, groupedBucketItem.Value[k]);
						indexToYOffsetMap.Add(itemCount + categoryCellCount, i);
						categoryCellCount++;
					}
				}
				itemCount += Mathf.CeilToInt(categoryCellCount * 1f / numOfColumn) * numOfColumn;
			}
			// Recorded before i grows, so it holds the header offset of the category just laid
			// out.
			m_LastOffset = i;
			i += 24;
		}
		if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape)
		{
			readOnlyList = CurrentPalette.CategoriesForXPMode;
		}
		else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.BL)
		{
			readOnlyList = CurrentPalette.CategoriesForBLMode;
		}
		else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Color)
		{
			readOnlyList = CurrentPalette.CategoriesForColorMode;
		}
		foreach (Bucket modeCategory in readOnlyList)
		{
			List<BucketItem> cachedBucketItemList = modeCategory.CachedBucketItemList;
			// A category already shown among the favourites is not listed twice; Dictionary.Add
			// would throw on the duplicate key.
			if (cachedBucketItemList.Count == 0 || modeCategory.IsMetaCategory || categoryYOffsetForTitleMap.ContainsKey(modeCategory))
			{
				continue;
			}
			categoryList.Add(modeCategory);
			categoryYOffsetForTitleMap.Add(modeCategory, i + itemCount / numOfColumn * ItemWidth);
			if (!CurrentPalette.IsUsingGroupedBrick || Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Color)
			{
				for (int j = 0; j < cachedBucketItemList.Count; j++)
				{
					indexToBucketItemMap.Add(itemCount + j, cachedBucketItemList[j]);
					indexToYOffsetMap.Add(itemCount + j, i);
				}
				itemCount += Mathf.CeilToInt(cachedBucketItemList.Count * 1f / numOfColumn) * numOfColumn;
			}
			else
			{
				int categoryCellCount = 0;
				foreach (KeyValuePair<BucketItem, List<BucketItem>> groupedBucketItem in modeCategory.GroupedBucketItemList)
				{
					groupedBucketItem.Key.onCollapsingStateChanged = delegate
					{
						OnBucketUpdated();
					};
					indexToBucketItemMap.Add(itemCount + categoryCellCount, groupedBucketItem.Key);
					indexToYOffsetMap.Add(itemCount + categoryCellCount, i);
					categoryCellCount++;
					if (!groupedBucketItem.Key.IsExpanding)
					{
						continue;
					}
					for (int l = 0; l < groupedBucketItem.Value.Count; l++)
					{
						indexToBucketItemMap.Add(itemCount + categoryCellCount, groupedBucketItem.Value[l]);
						indexToYOffsetMap.Add(itemCount + categoryCellCount, i);
						categoryCellCount++;
					}
				}
				itemCount += Mathf.CeilToInt(categoryCellCount * 1f / numOfColumn) * numOfColumn;
			}
			m_LastOffset = i;
			i += 24;
		}
		// Custom parts get their own section only on non-submodel palettes that have such items.
		if (CurrentPalette.HasCustomParts && !CurrentPalette.IsASubmodelPalette)
		{
			Bucket customPartsBucket = CurrentPalette.CustomPartsBucket;
			List<BucketItem> customPartItems = customPartsBucket.CachedBucketItemList;
			if (customPartItems.Count > 0)
			{
				categoryList.Add(customPartsBucket);
				categoryYOffsetForTitleMap.Add(customPartsBucket, i + itemCount / numOfColumn * ItemWidth);
				for (int m = 0; m < customPartItems.Count; m++)
				{
					indexToBucketItemMap.Add(itemCount + m, customPartItems[m]);
					indexToYOffsetMap.Add(itemCount + m, i);
				}
				itemCount += Mathf.CeilToInt(customPartItems.Count * 1f / numOfColumn) * numOfColumn;
				m_LastOffset = i;
				i += 24;
			}
		}
		if (CurrentPalette.UncategorizedPartsBucket != null)
		{
			Bucket uncategorizedPartsBucket = CurrentPalette.UncategorizedPartsBucket;
			List<BucketItem> uncategorizedItems = uncategorizedPartsBucket.CachedBucketItemList;
			if (uncategorizedItems.Count > 0)
			{
				categoryList.Add(uncategorizedPartsBucket);
				categoryYOffsetForTitleMap.Add(uncategorizedPartsBucket, i + itemCount / numOfColumn * ItemWidth);
				for (int n = 0; n < uncategorizedItems.Count; n++)
				{
					indexToBucketItemMap.Add(itemCount + n, uncategorizedItems[n]);
					indexToYOffsetMap.Add(itemCount + n, i);
				}
				itemCount += Mathf.CeilToInt(uncategorizedItems.Count * 1f / numOfColumn) * numOfColumn;
				m_LastOffset = i;
				i += 24;
			}
		}
		// The root bucket is added without an item-count check, so its title appears even with
		// zero items.
		if (CurrentPalette.IsASubmodelPalette)
		{
			categoryList.Add(CurrentPalette.RootBucket);
			categoryYOffsetForTitleMap.Add(CurrentPalette.RootBucket, i + itemCount / numOfColumn * ItemWidth);
			for (int j = 0; j < CurrentPalette.RootBucket.CachedBucketItemList.Count; j++)
			{
				indexToBucketItemMap.Add(itemCount + j, CurrentPalette.RootBucket.CachedBucketItemList[j]);
				indexToYOffsetMap.Add(itemCount + j, i);
			}
			itemCount += Mathf.CeilToInt(CurrentPalette.RootBucket.CachedBucketItemList.Count * 1f / numOfColumn) * numOfColumn;
			m_LastOffset = i;
			i += 24;
		}
		// Includes padding cells, so it is a multiple of numOfColumn.
		numOfItem = itemCount;
		// Old titles are destroyed and one new title object is created for each category in
		// categoryList.
		foreach (Transform child in uiGridForCategoryTitles.GetChildList())
		{
			UnityEngine.Object.Destroy(child.gameObject);
		}
		foreach (Bucket category in categoryList)
		{
			GameObject titleObject = UnityEngine.Object.Instantiate(Resources.Load("CategoryTitle")) as GameObject;
			titleObject.transform.SetParent(uiGridForCategoryTitles.transform);
			titleObject.transform.localScale = Vector3.one;
			titleObject.transform.position = Vector3.zero;
			titleObject.transform.Find("Label").GetComponent<UILabel>().text = category.BucketName + " (" + category.CachedBucketItemList.Count + ")";
			UIWidget titleWidget = titleObject.GetComponent<UIWidget>();
			titleWidget.topAnchor.target = uiGridForCategoryTitles.transform;
			titleWidget.bottomAnchor.target = uiGridForCategoryTitles.transform;
			titleWidget.leftAnchor.target = uiGridForCategoryTitles.transform;
			titleWidget.rightAnchor.target = uiGridForCategoryTitles.transform;
			// The title spans 24 pixels, from 20 above to 4 below the negated offset; an offset of
			// 24 gives top -4 and bottom -28.
			titleWidget.topAnchor.absolute = -categoryYOffsetForTitleMap[category] + 20;
			titleWidget.bottomAnchor.absolute = -categoryYOffsetForTitleMap[category] - 4;
			titleWidget.leftAnchor.absolute = 0;
			titleWidget.rightAnchor.absolute = 0;
			// Anchors are applied once at start instead of every frame.
			titleWidget.updateAnchors = UIRect.AnchorUpdate.OnStart;
		}
		isNeedRedrawCategoryTitles = false;
	}

	/// <summary>
	/// Sizes the pool to the visible rows plus two, capped at numOfItem. Example: a 400-pixel view
	/// with 64-pixel cells needs ceil(6.25) = 7 rows, and 9 rows in 4 columns give 36 cells; with
	/// 20 items the pool is 20.
	/// </summary>
	private void prepareTextures()
	{
		if (uiPanel == null || uiGridForBrickTexture == null)
		{
			return;
		}
		int numOfColumn = getNumOfColumn();
		int visibleRowCount = Mathf.CeilToInt(scrollViewWidget.height * 1f / ItemWidth);
		if (visibleRowCount < 1)
		{
			visibleRowCount = 1;
		}
		int cellCount = (visibleRowCount + 2) * numOfColumn;
		cellCount = Mathf.Min(cellCount, numOfItem);
		// Reset on each call, even when the size is unchanged, so repositionTextures reassigns
		// every cell after a relayout.
		prevStartIndex = -1;
		prevEndIndex = -1;
		if (numOfImage == cellCount)
		{
			return;
		}
		isNeedToUpdateChildOfGridForBrickTexture = true;
		if (numOfImage > cellCount)
		{
			// The removal always happens at index cellCount: each removal shifts the later entries
			// down, so the same index hits the next surplus cell. DestroyImmediate is used so that
			// GetChild(cellCount) sees the list after the removal.
			for (int i = cellCount; i < numOfImage; i++)
			{
				UnityEngine.Object.Destroy(texture2dList[cellCount]);
				texture2dList.RemoveAt(cellCount);
				UnityEngine.Object.DestroyImmediate(uiGridForBrickTexture.GetChild(cellCount).gameObject);
			}
		}
		else
		{
			// Falls back to the Resources prefab when none is assigned in the inspector.
			if (TexturePrefab == null)
			{
				TexturePrefab = Resources.Load("Texture_Collapsable") as GameObject;
			}
			for (int j = numOfImage; j < cellCount; j++)
			{
				// Created through the Zenject container so the prefab's components receive
				// injection.
				GameObject cellObject = _container.InstantiatePrefab(TexturePrefab);
				cellObject.transform.SetParent(uiGridForBrickTexture.transform);
				cellObject.name = j.ToString();
				UITexture cellTexture = cellObject.GetComponent<UITexture>();
				cellTexture.mainTexture = null;
				cellObject.transform.localScale = Vector3.one;
				cellObject.transform.position = Vector3.zero;
				cellTexture.depth = 1;
				// The Desc child is shown only for cells 96 pixels or wider: a 64-pixel palette
				// hides it, and the same size on a submodel palette (96) shows it.
				if (ItemWidth < 96)
				{
					cellObject.transform.Find("Desc").gameObject.SetActive(false);
				}
				else
				{
					cellObject.transform.Find("Desc").gameObject.SetActive(true);
				}
				UIWidget widget = cellTexture.GetComponent<UIWidget>();
				widget.width = ItemWidth;
				widget.height = ItemWidth;
				widget.UpdateAnchors();
				// Kept at the same index as the grid child it belongs to.
				texture2dList.Add(new Texture2D(ItemWidth, ItemWidth));
			}
		}
		numOfImage = cellCount;
	}

	/// <summary>
	/// Recomputes content height and the scroll bar, finds the first visible cell from the clip
	/// offset, then assigns each pool slot an item in a ring around that range.
	/// </summary>
	private void repositionTextures()
	{
		if (uiPanel == null || uiGridForBrickTexture == null)
		{
			return;
		}
		int numOfColumn = getNumOfColumn();
		int visibleRowCount = Mathf.CeilToInt(scrollViewWidget.height * 1f / ItemWidth);
		if (numOfColumn < 1)
		{
			numOfColumn = 1;
		}
		// The last cell may be padding with no entry; it then takes m_LastOffset.
		if (!indexToYOffsetMap.TryGetValue(numOfItem - 1, out var lastHeaderOffset))
		{
			lastHeaderOffset = m_LastOffset;
		}
		// Example: 36 cells in 4 columns at 64 pixels give 9 rows, or 576, plus a last header
		// offset of 72 for three categories, so the height is 648.
		mTotalHeight = numOfItem * 1f / numOfColumn * ItemWidth + lastHeaderOffset;
		// The bar never shrinks below 5 percent, and it is hidden once it would cover the whole
		// track.
		verticalScrollBar.barSize = Mathf.Max(scrollViewWidget.height / mTotalHeight, 0.05f);
		// clipOffset.y is negative when scrolled down, so its negation over the scrollable range
		// gives 0..1.
		verticalScrollBar.value = 0f - uiPanel.clipOffset.y / (mTotalHeight - scrollViewWidget.height);
		if (verticalScrollBar.barSize > 0.9999999f)
		{
			verticalScrollBar.gameObject.SetActive(false);
		}
		else
		{
			verticalScrollBar.gameObject.SetActive(true);
		}
		Vector2 gridPosition = uiGridForBrickTexture.transform.localPosition;
		gridPosition.y = scrollViewWidget.height / 2;
		uiGridForBrickTexture.transform.localPosition = gridPosition;
		gridPosition = uiGridForCategoryTitles.transform.localPosition;
		gridPosition.y = scrollViewWidget.height / 2;
		uiGridForCategoryTitles.transform.localPosition = gridPosition;
		int startIndex = 0;
		int endIndex = 0;
		// Height and bar are still updated with no items, but there are no cells to place.
		if (numOfItem == 0)
		{
			return;
		}
		int headerOffset = 0;
		// Headers push cells down, so the first guess uses no header offset, and the loop looks up
		// the real offset of the guessed cell and guesses again. Example: scrolled 300, 64-pixel
		// cells, 4 columns gives index 16; if cell 16 has offset 48, the next guess is (300 - 48)
		// / 64 = 3 rows, index 12.
		for (int i = 0; i < 2; i++)
		{
			startIndex = (int)(0f - uiPanel.clipOffset.y - headerOffset) / ItemWidth * numOfColumn;
			startIndex = Mathf.Max(startIndex, 0);
			if (!indexToYOffsetMap.TryGetValue(startIndex, out headerOffset))
			{
				headerOffset = m_LastOffset;
			}
		}
		startIndex = (int)(0f - uiPanel.clipOffset.y - headerOffset) / ItemWidth * numOfColumn;
		startIndex = Mathf.Max(startIndex, 0);
		// Covers visibleRowCount rows, capped at the last cell and at the pool size.
		endIndex = startIndex + visibleRowCount * numOfColumn - 1;
		endIndex = Mathf.Min(new int[3]
		{
			endIndex,
			numOfItem - 1,
			startIndex + numOfImage - 1
		});
		if (prevStartIndex == startIndex && prevEndIndex == endIndex)
		{
			return;
		}
		prevStartIndex = startIndex;
		prevEndIndex = endIndex;
		// Slot s shows item ringBase + s, shifted by one pool length when it falls more than a row
		// outside the range. Example: start 48, 4 columns, pool 36 gives ringBase 36; slot 0 would
		// be item 36, more than a row before 48, so it moves to 72, while slot 8 keeps 44.
		int ringBase = startIndex / numOfImage * numOfImage;
		int margin = 4;
		headerOffset = -4;
		List<Transform> childListOfGridForBrickTexture = ChildListOfGridForBrickTexture;
		for (int slot = numOfImage - 1; slot >= 0; slot--)
		{
			UITexture cellTexture = childListOfGridForBrickTexture[slot].GetComponent<UITexture>();
			IBrickTexture brickTexture = cellTexture.GetComponent<IBrickTexture>();
			int row = 0;
			int column = 0;
			BucketItem bucketItem = null;
			int itemIndex = ringBase + slot;
			if (itemIndex < startIndex - numOfColumn && itemIndex + numOfImage < numOfItem)
			{
				itemIndex += numOfImage;
			}
			else if (itemIndex > endIndex + numOfColumn && itemIndex - numOfImage >= 0)
			{
				itemIndex -= numOfImage;
			}
			row = itemIndex / numOfColumn;
			column = itemIndex % numOfColumn;
			// The cell's y includes its category's header space plus a 4-pixel gap.
			if (indexToYOffsetMap.TryGetValue(itemIndex, out var yOffset))
			{
				headerOffset = -yOffset - 4;
			}
			else
			{
				headerOffset = -m_LastOffset - 4;
			}
			if (indexToBucketItemMap.TryGetValue(itemIndex, out bucketItem))
			{
				// Padding cells and cells past the end are hidden, and their item is cleared.
				cellTexture.gameObject.SetActive(true);
				brickTexture.CurrentPalette = CurrentPalette;
				brickTexture.BucketItem = bucketItem;
			}
			else
			{
				brickTexture.BucketItem = null;
				cellTexture.gameObject.SetActive(false);
			}
			// Example: item 13 in 4 columns at 64 pixels with header offset 48 is row 3, column 1,
			// so x = 68 and y = -192 - 64 - 52 = -308.
			cellTexture.SetRect(column * ItemWidth + margin, -row * ItemWidth - ItemWidth + headerOffset, ItemWidth, ItemWidth);
			if (brickTexture.BucketItem != null)
			{
				// Requests flattening for each placed item ahead of rendering; UpdateBrickTextures
				// checks the same call again before it draws.
				_flatteningService.RequestAndCheckModelFlattening(brickTexture.BucketItem.ModelFileName);
			}
		}
		// Content shorter than the view is pinned to the top with a full bar.
		if (mTotalHeight < scrollViewWidget.height)
		{
			uiPanel.clipOffset = Vector2.zero;
			uiPanel.transform.localPosition = Vector3.zero;
			verticalScrollBar.barSize = 1f;
			verticalScrollBar.value = 0f;
		}
		uiScrollView.InvalidateBounds();
		if (onGalleryPanelUpdated != null)
		{
			onGalleryPanelUpdated();
		}
	}

	/// <summary>
	/// Picks the category whose title lies closest at or above the top of the view plus 24.
	/// Example: value 0.5 of a 600-pixel range gives 324; titles at 24, 280 and 500 give distances
	/// 300, 44 and -176, so the title at 280 wins. It is skipped while a scroll-back is pending so
	/// the remembered category is kept.
	/// </summary>
	private void FindCurrentCategory()
	{
		if (_isNeedScrollToLastCategory)
		{
			return;
		}
		int closestDistance = int.MaxValue;
		int viewTop = Mathf.CeilToInt(verticalScrollBar.value * (mTotalHeight - scrollViewWidget.height)) + 24;
		foreach (KeyValuePair<Bucket, int> item in categoryYOffsetForTitleMap)
		{
			int distance = viewTop - item.Value;
			if (distance >= 0 && distance < closestDistance)
			{
				_lastVisitCategory = item.Key;
				closestDistance = distance;
			}
		}
	}

	/// <summary>
	/// Scroll momentum only requests a reposition on the next Update.
	/// </summary>
	private void OnScrollViewMove()
	{
		isNeedReposition = true;
	}

	/// <summary>
	/// Places both grids at the panel's top-left and requests a reposition that scrolls back to the
	/// remembered category.
	/// </summary>
	private void UpdateAnchors()
	{
		if (BuildingPalettePanel.Current == null || uiGridForBrickTexture == null)
		{
			return;
		}
		uiGridForBrickTexture.transform.localPosition = new Vector2((0f - uiPanel.width) / 2f, uiPanel.height / 2f);
		uiGridForCategoryTitles.transform.localPosition = new Vector2((0f - uiPanel.width) / 2f, uiPanel.height / 2f);
		isNeedReposition = true;
		_isNeedScrollToLastCategory = true;
	}

	/// <summary>
	/// Rotates the preview of a pressed thumbnail, but only while the right button alone is held
	/// and no UICamera tag filter is active; the drag updates that item's cached camera info.
	/// </summary>
	private void OnMouseMove(Vector2 delta)
	{
		if (Input.GetMouseButton(0) || Input.GetMouseButton(2) || !Input.GetMouseButton(1) || UICamera.filterEventNotifyByTag.Count != 0)
		{
			return;
		}
		Collider collider = UICamera.lastHit.collider;
		if (collider != null && collider.gameObject.GetComponent<UITexture>() != null && UICamera.IsPressed(collider.gameObject))
		{
			BucketItem bucketItem = collider.gameObject.GetComponent<IBrickTexture>()?.BucketItem;
			if (bucketItem != null && cameraTransformMap.TryGetValue(bucketItem, out var controlInfo))
			{
				CameraInfoUtility.UpdateFromMouseDrag(controlInfo, delta);
			}
		}
	}

	/// <summary>
	/// Resolves children by fixed names; renaming any of them in the prefab breaks this lookup.
	/// </summary>
	private void getComponents()
	{
		uiGridForBrickTexture = base.transform.Find("Grid").GetComponent<UIGrid>();
		uiGridForCategoryTitles = base.transform.Find("CategoryTitleContainer").GetComponent<UIGrid>();
		uiPanel = base.transform.GetComponent<UIPanel>();
		scrollViewWidget = uiPanel.GetComponentInParent<UIWidget>();
		uiScrollView = base.transform.GetComponent<UIScrollView>();
		verticalScrollBar = base.transform.parent.Find("OverlayPanelForScrollBar").Find("Scrollbar").GetComponent<UIScrollBar>();
		uiDescriptionArea = base.transform.Find("DescriptionArea").GetComponent<UIWidget>();
		uiDescription = uiDescriptionArea.transform.Find("Description").GetComponent<UILabel>();
		uiDescription_title = uiDescriptionArea.transform.Find("Title").GetComponent<UILabel>();
		uiDescription_icon = uiDescriptionArea.transform.Find("Icon").GetComponent<UISprite>();
		m_partDesignerWidget = base.transform.Find("PartDesigner").GetComponent<UIWidget>();
		m_partDesignerButton = m_partDesignerWidget.transform.Find("Button").GetComponent<SBButton>();
		// Halves the scroll wheel speed on the Windows player.
		if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer)
		{
			uiScrollView.scrollWheelFactor = 0.5f;
		}
	}

	/// <summary>
	/// Needs getComponents first, since it uses verticalScrollBar and m_partDesignerButton.
	/// OnDestroy removes the UICamera, palette panel, signal bus, preference and model part manager
	/// subscriptions made here.
	/// </summary>
	private void initEventHanlder()
	{
		UICamera.onMouseMove += OnMouseMove;
		GetComponent<UIScrollView>().onMomentumMove += OnScrollViewMove;
		TargetBuildingPalettePanel.onSearchKeywordChanged += OnSearchKeywordChanged;
		// The pre-change event drops the old palette's handlers before the panel swaps palettes,
		// and OnCurrentBucketChanged then subscribes to the new one.
		TargetBuildingPalettePanel.onPreCurrentBrickPaletteChanged += UnSubscribeCurrentPaletteEvents;
		TargetBuildingPalettePanel.onCurrentBrickPaletteChanged += OnCurrentBucketChanged;
		SubscribeCurrentPaletteEvents();
		_signalBus.Subscribe<BuildingPaletteColorChangedSignal>(OnCurrentColorChanged);
		Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteTextureWidth += OnItemSizeChanged;
		Preferences.Instance.Appearance.OutlineEdge.ValueChanged += HandleOutlineEdgeChanged;
		Preferences.Instance.Appearance.RenderingQuality.ValueChanged += HandleBrickRenderingQualityChanged;
		Preferences.Instance.LayoutInfo.onBuildingPalettePanelExpandingStateChanged += OnBuildingPaletteSizeChanged;
		BuildingPalettePanel.onChangedPanelSize += OnBuildingPaletteSizeChanged;
		Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption += OnChangedBuildingPaletteFilterOption;
		Preferences.Instance.BelleMexConfig.onChangedCategoryMode += OnCurrentBucketChanged;
		EventDelegate.Add(verticalScrollBar.onChange, UpdateUIPanelTransformBasedOnScrollBarPosition);
		EventDelegate.Add(m_partDesignerButton.onClick, OnPartEditorClick);
		_loadedModelPartManager.OnChanged += HandleLoadedModelPartChanged;
	}

	/// <summary>
	/// Reserves 24 pixels of width and fits whole cells into the rest, with at least one column: a
	/// 300-pixel width with 64-pixel cells gives 276 / 64 = 4.
	/// </summary>
	private int getNumOfColumn()
	{
		int columnCount = (scrollViewWidget.width - 24) / ItemWidth;
		if (columnCount < 1)
		{
			columnCount = 1;
		}
		return columnCount;
	}

	/// <summary>
	/// Fields set here are needed by the handlers registered in initEventHanlder, and the injected
	/// services must already be set by Init.
	/// </summary>
	private void Start()
	{
		_loadedModelPartManager = LoadedModelPartManager.Instance;
		cameraTransformMap = new Dictionary<BucketItem, CameraControlInfo>();
		texture2dList = new List<Texture2D>();
		getComponents();
		initEventHanlder();
		current = this;
		mItemWidth = Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth;
		// OnEnable runs before Start, so the thread normally exists by now and this check prevents
		// a second one.
		if (threadForSearch == null)
		{
			threadForSearch = new Thread(threadWorkForSearch);
			threadForSearch.Start();
		}
	}

	private void OnEnable()
	{
		current = this;
		if (threadForSearch == null)
		{
			threadForSearch = new Thread(threadWorkForSearch);
			threadForSearch.Start();
		}
		mItemWidth = Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth;
	}

	/// <summary>
	/// Stops the search thread and clears the field so the next OnEnable starts a fresh one.
	/// </summary>
	private void OnDisable()
	{
		try
		{
			if (threadForSearch != null)
			{
				threadForSearch.Abort();
			}
			threadForSearch = null;
		}
		catch (Exception exception)
		{
			UnityEngine.Debug.LogException(exception);
		}
	}

	private void UnSubscribeCurrentPaletteEvents()
	{
		if (CurrentPalette != null)
		{
			CurrentPalette.onCachedSearchResultUpdated -= OnSearchResultChanged;
			CurrentPalette.onCategoryChanged -= OnBucketUpdated;
		}
	}

	private void SubscribeCurrentPaletteEvents()
	{
		CurrentPalette.onCachedSearchResultUpdated += OnSearchResultChanged;
		CurrentPalette.onCategoryChanged += OnBucketUpdated;
	}

	/// <summary>
	/// Switches to the panel's current palette and requests a full reinit. The camera cache is
	/// cleared because its items belong to the old palette, and any drag in progress is stopped.
	/// </summary>
	private void OnCurrentBucketChanged()
	{
		CurrentPalette = TargetBuildingPalettePanel.BrickPaletteInstance;
		SubscribeCurrentPaletteEvents();
		isNeedReInit = true;
		if (cameraTransformMap != null)
		{
			cameraTransformMap.Clear();
		}
		if (DragDropBrick.draggingDragDropBrick != null)
		{
			DragDropBrick.draggingDragDropBrick.StopDragging(null, true);
		}
	}

	/// <summary>
	/// Like a palette change, but the current category is remembered and restored after the
	/// relayout.
	/// </summary>
	private void OnChangedBuildingPaletteFilterOption()
	{
		_isNeedScrollToLastCategory = true;
		OnCurrentBucketChanged();
	}

	/// <summary>
	/// Update then reapplies the scroll transform, the hint area and the anchors; the relayout is
	/// needed because the column count may change.
	/// </summary>
	public void OnBuildingPaletteSizeChanged()
	{
		m_isNeedUpdateBuildingPaletteSizeChanged = true;
		isNeedRedrawCategoryTitles = true;
		isNeedReposition = true;
		_isNeedScrollToLastCategory = true;
	}

	/// <summary>
	/// When unavailable colours are hidden, the item set can change, so a full reinit runs.
	/// Otherwise every cached camera is marked changed so the thumbnails re-render in the new
	/// palette colour.
	/// </summary>
	private void OnCurrentColorChanged(BuildingPaletteColorChangedSignal colorChangedSignal)
	{
		if (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette)
		{
			OnCurrentBucketChanged();
			return;
		}
		foreach (CameraControlInfo value in cameraTransformMap.Values)
		{
			value.IsChanged = true;
		}
	}

	private void HandleOutlineEdgeChanged(bool prevValue, bool newValue)
	{
		ResetThumbnailsCameraInfo();
	}

	private void HandleBrickRenderingQualityChanged(int prevValue, int newValue)
	{
		ResetThumbnailsCameraInfo();
	}

	/// <summary>
	/// Marks every cached camera changed so the next UpdateBrickTextures re-renders each visible
	/// item with its current view.
	/// </summary>
	private void ResetThumbnailsCameraInfo()
	{
		foreach (CameraControlInfo value in cameraTransformMap.Values)
		{
			value.IsChanged = true;
		}
	}

	/// <summary>
	/// The reinit in Update rebuilds the textures at the new size and restores the current
	/// category.
	/// </summary>
	private void OnItemSizeChanged()
	{
		mItemWidth = Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth;
		isNeedReInit = true;
		_isNeedScrollToLastCategory = true;
	}

	/// <summary>
	/// Only palettes that count bricks relayout when the loaded model parts change.
	/// </summary>
	private void HandleLoadedModelPartChanged()
	{
		if (TargetBuildingPalettePanel.BrickPaletteInstance.IsUsingBrickCounting)
		{
			OnBucketUpdated();
		}
	}

	private void OnBucketUpdated()
	{
		isNeedReposition = true;
		isNeedRedrawCategoryTitles = true;
	}

	/// <summary>
	/// Only stamps the time and sets the flag; the search thread runs the search after 200 ms
	/// without further changes. Exceptions from resetting the category panel's scroll bar are
	/// ignored.
	/// </summary>
	private void OnSearchKeywordChanged()
	{
		prevSearchTime = sw.ElapsedMilliseconds;
		mIsNeedtoUpdateSearch = true;
		try
		{
			if (BottomPanel_Category.Current != null)
			{
				BottomPanel_Category.Current.resetScrollBarPos();
			}
		}
		catch
		{
		}
		_signalBus.Fire(new FeatureTagActivatedSignal(StudioFeatureTag.PaletteSearch));
	}

	/// <summary>
	/// Each keystroke moves prevSearchTime, so typing at 1000 and 1150 ms delays the search until
	/// at least 1350. The palette must also report that it is ready.
	/// </summary>
	private void threadWorkForSearch()
	{
		while (true)
		{
			if (!mIsNeedtoUpdateSearch)
			{
				Thread.Sleep(50);
			}
			else if (sw.ElapsedMilliseconds - prevSearchTime >= 200 && CurrentPalette.IsPaletteReady)
			{
				try
				{
					// Cleared before searching, so a keystroke during the search sets it again and
					// causes another run; an exception leaves it cleared.
					mIsNeedtoUpdateSearch = false;
					CurrentPalette.updateCachedSearchResult(TargetBuildingPalettePanel.SearchKeyword, false);
				}
				catch (Exception)
				{
				}
			}
		}
	}

	/// <summary>
	/// New results trigger a relayout and a scroll back to the top.
	/// </summary>
	private void OnSearchResultChanged()
	{
		isNeedReposition = true;
		isNeedRedrawCategoryTitles = true;
		isNeedResetScrollPos = true;
	}

	/// <summary>
	/// Replaces every cell's texture at the current ItemWidth and resizes each cell without
	/// changing the pool size, which prepareTextures handles.
	/// </summary>
	private void resizeTexture()
	{
		foreach (Texture2D item in texture2dList)
		{
			UnityEngine.Object.Destroy(item);
		}
		texture2dList.Clear();
		List<Transform> childListOfGridForBrickTexture = ChildListOfGridForBrickTexture;
		for (int i = 0; i < numOfImage; i++)
		{
			UITexture cellTexture = childListOfGridForBrickTexture[i].GetComponent<UITexture>();
			if (ItemWidth < 96)
			{
				cellTexture.transform.Find("Desc").gameObject.SetActive(false);
			}
			else
			{
				cellTexture.transform.Find("Desc").gameObject.SetActive(true);
			}
			UIWidget cellWidget = cellTexture.GetComponent<UIWidget>();
			cellWidget.width = ItemWidth;
			cellWidget.height = ItemWidth;
			// The collider is resized with the widget so the clickable area matches the new cell
			// size.
			cellTexture.GetComponent<IBrickTexture>().UpdateSize();
			cellWidget.ResizeCollider();
			cellTexture.mainTexture = null;
			texture2dList.Add(new Texture2D(ItemWidth, ItemWidth));
		}
	}

	/// <summary>
	/// Shows a hint area for an empty hidden-parts, custom or collection palette, or when there are
	/// no items; the first matching case wins. The part designer button is shown only in the
	/// no-results case.
	/// </summary>
	private void UpdateDescriptionAndLayout()
	{
		bool value = false;
		m_partDesignerWidget.gameObject.SetActive(false);
		if (_myCollectionDescriptionGameObject != null)
		{
			_myCollectionDescriptionGameObject.SetActive(value: false);
		}
		if (CurrentPalette == PaletteDataBase.Instance.HiddenParts && CurrentPalette.AllBucketItemList.Count == 0)
		{
			uiDescription_title.text = hiddenTitle;
			uiDescription.text = hiddenDesc;
			uiDescription_icon.spriteName = "transparent";
			uiDescriptionArea.UpdateAnchors();
			value = true;
		}
		else if (CurrentPalette == PaletteDataBase.Instance.CustomParts && CurrentPalette.AllBucketItemList.Count == 0)
		{
			uiDescription_title.text = customTitle;
			uiDescription.text = customDesc;
			uiDescription_icon.spriteName = "custom";
			uiDescriptionArea.UpdateAnchors();
			value = true;
		}
		else if (CurrentPalette == PaletteDataBase.Instance.MyCollection && CurrentPalette.AllBucketItemList.Count == 0)
		{
			uiDescription_title.text = "";
			uiDescription.text = "";
			uiDescription_icon.spriteName = "transparent";
			if (_myCollectionDescriptionGameObject != null)
			{
				_myCollectionDescriptionGameObject.SetActive(value: true);
			}
			m_partDesignerWidget.UpdateAnchors();
			uiDescriptionArea.UpdateAnchors();
			value = true;
		}
		else if (numOfItem == 0)
		{
			uiDescription_title.text = "";
			uiDescription.text = noSearchResult;
			uiDescription_icon.spriteName = "transparent";
			m_partDesignerWidget.gameObject.SetActive(true);
			m_partDesignerWidget.UpdateAnchors();
			uiDescriptionArea.UpdateAnchors();
			value = true;
		}
		uiDescriptionArea.gameObject.SetActive(value);
	}

	/// <summary>
	/// Nothing runs until the colour library is loaded and a palette colour is chosen, since
	/// rendering reads that colour. The steps then run in order: reinit, size change, reposition,
	/// scroll reset, render.
	/// </summary>
	private void Update()
	{
		if (!_colorLibrary.IsLoaded || _buildingPaletteService.BuildingPaletteColor.Value == null)
		{
			return;
		}
		if (isNeedReInit)
		{
			isNeedReInit = false;
			// Remembers the category at the top before the reinit resets scrolling, unless one is
			// already remembered.
			if (!_isNeedScrollToLastCategory)
			{
				FindCurrentCategory();
			}
			resizeTexture();
			uiPanel.clipOffset = Vector2.zero;
			uiPanel.transform.localPosition = Vector3.zero;
			verticalScrollBar.barSize = 1f;
			// notify false keeps the bar's onChange handler from moving the panel here.
			verticalScrollBar.Set(0f, notify: false);
			// Marks every cached camera changed so all thumbnails render into the new textures.
			foreach (CameraControlInfo cameraInfo in cameraTransformMap.Values)
			{
				if (cameraInfo != null)
				{
					cameraInfo.IsChanged = true;
				}
			}
			if (CurrentPalette.IsPaletteReady)
			{
				uiPanel.transform.localPosition = Vector3.zero;
				uiPanel.clipOffset = Vector2.zero;
			}
			isNeedReposition = true;
			isNeedRedrawCategoryTitles = true;
		}
		if (m_isNeedUpdateBuildingPaletteSizeChanged)
		{
			m_isNeedUpdateBuildingPaletteSizeChanged = false;
			UpdateUIPanelTransformBasedOnScrollBarPosition();
			UpdateDescriptionAndLayout();
			uiGridForBrickTexture.GetComponent<UIWidget>().UpdateAnchors();
			uiGridForCategoryTitles.GetComponent<UIWidget>().UpdateAnchors();
		}
		if (isNeedReposition)
		{
			if (!_isNeedScrollToLastCategory)
			{
				FindCurrentCategory();
			}
			isNeedReposition = false;
			prepareCategoryTitlesAndBucketItemMap();
			prepareTextures();
			repositionTextures();
			UpdateDescriptionAndLayout();
			// Runs after the layout because the title offsets come from the fresh pass.
			if (_isNeedScrollToLastCategory)
			{
				_isNeedScrollToLastCategory = false;
				ScrollToCategory(_lastVisitCategory);
			}
		}
		if (isNeedResetScrollPos)
		{
			isNeedResetScrollPos = false;
			verticalScrollBar.value = 0f;
		}
		UpdateBrickTextures();
	}

	/// <summary>
	/// For each pool slot: an empty slot is cleared, and a slot whose camera is cached, unchanged
	/// and needs no redraw is skipped. Otherwise it waits for model flattening with a loading
	/// texture, then renders into the slot's own texture; the first render's returned camera info
	/// is cached for the item.
	/// </summary>
	private void UpdateBrickTextures()
	{
		GameObject cellObject = null;
		CameraControlInfo controlInfo = null;
		List<Transform> childListOfGridForBrickTexture = ChildListOfGridForBrickTexture;
		bool needsAlphaPass = true;
		for (int i = 0; i < numOfImage; i++)
		{
			controlInfo = null;
			cellObject = childListOfGridForBrickTexture[i].gameObject;
			IBrickTexture brickTexture = cellObject.GetComponent<IBrickTexture>();
			UITexture cellTexture = cellObject.GetComponent<UITexture>();
			BucketItem bucketItem = brickTexture.BucketItem;
			DragDropBrick dragDropBrick = cellObject.GetComponent<DragDropBrick>();
			if (bucketItem == null)
			{
				cellTexture.mainTexture = null;
				if (dragDropBrick != null)
				{
					dragDropBrick.BucketItem = null;
				}
				continue;
			}
			// When the angle must be reset, controlInfo stays null, so the render starts fresh and
			// its result replaces the cached info.
			if (!brickTexture.IsNeedResetPreviewAngle)
			{
				cameraTransformMap.TryGetValue(bucketItem, out controlInfo);
			}
			if (controlInfo != null && !controlInfo.IsChanged && !brickTexture.IsNeedReDraw)
			{
				continue;
			}
			if (dragDropBrick != null)
			{
				dragDropBrick.BucketItem = null;
			}
			// While the model is not flattened, the loading texture is shown; no flag is cleared,
			// so the cell is retried next frame.
			if (!_flatteningService.RequestAndCheckModelFlattening(bucketItem.ModelFileName))
			{
				cellTexture.mainTexture = defaultTextureForLoading;
				continue;
			}
			Texture2D texture2D = texture2dList[i];
			LDrawPart lDrawPart = new LDrawPart();
			lDrawPart.PartName = bucketItem.ModelFileName;
			// LDraw colour code 16 means the inherited current colour, so such items take the
			// palette's selected colour.
			if (bucketItem.ColorCode == 16)
			{
				lDrawPart.ColorCode = _buildingPaletteService.BuildingPaletteColor.Value.LDrawColorCode;
			}
			else
			{
				lDrawPart.ColorCode = bucketItem.ColorCode;
			}
			lDrawPart.Model = ModelLibrary.Instance.GetModelForFileName(bucketItem.ModelFileName);
			if (controlInfo == null)
			{
				cameraTransformMap[bucketItem] = RenderTextureWorld.Current.RenderPartToTextureInWorld(lDrawPart, controlInfo, texture2D, needsAlphaPass, false, 1.4f);
			}
			else
			{
				RenderTextureWorld.Current.RenderPartToTextureInWorld(lDrawPart, controlInfo, texture2D, needsAlphaPass, false, 1.4f);
			}
			cellTexture.mainTexture = texture2D;
			cellObject.name = bucketItem.ModelFileName;
			if (dragDropBrick != null)
			{
				dragDropBrick.BucketItem = bucketItem;
			}
			brickTexture.CurrentPalette = CurrentPalette;
			brickTexture.BucketItem = bucketItem;
			brickTexture.IsNeedReDraw = false;
			brickTexture.IsNeedResetPreviewAngle = false;
		}
	}

	/// <summary>
	/// Example: value 0.5 with a total height of 1000 and a 400-pixel view gives clipOffset.y =
	/// -300, and the panel moves to y = 300 to keep the content in place.
	/// </summary>
	private void UpdateUIPanelTransformBasedOnScrollBarPosition()
	{
		uiPanel.clipOffset = new Vector2(0f, (0f - verticalScrollBar.value) * (mTotalHeight - scrollViewWidget.height));
		uiPanel.transform.localPosition = new Vector3(0f, 0f - uiPanel.clipOffset.y, 0f);
		isNeedReposition = true;
	}

	/// <summary>
	/// Clearing the cache makes each visible cell render fresh on the next update and cache new
	/// camera info.
	/// </summary>
	public void ReDraw()
	{
		cameraTransformMap.Clear();
	}

	/// <summary>
	/// Unsubscribes from shared objects and stops the search thread.
	/// </summary>
	public void OnDestroy()
	{
		UICamera.onMouseMove -= OnMouseMove;
		if (TargetBuildingPalettePanel != null)
		{
			TargetBuildingPalettePanel.onSearchKeywordChanged -= OnSearchKeywordChanged;
			TargetBuildingPalettePanel.onCurrentBrickPaletteChanged -= OnCurrentBucketChanged;
			TargetBuildingPalettePanel.onPreCurrentBrickPaletteChanged -= UnSubscribeCurrentPaletteEvents;
			UnSubscribeCurrentPaletteEvents();
		}
		_signalBus.Unsubscribe<BuildingPaletteColorChangedSignal>(OnCurrentColorChanged);
		Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteTextureWidth -= OnItemSizeChanged;
		Preferences.Instance.Appearance.OutlineEdge.ValueChanged -= HandleOutlineEdgeChanged;
		Preferences.Instance.Appearance.RenderingQuality.ValueChanged -= HandleBrickRenderingQualityChanged;
		Preferences.Instance.LayoutInfo.onBuildingPalettePanelExpandingStateChanged -= OnBuildingPaletteSizeChanged;
		BuildingPalettePanel.onChangedPanelSize -= OnBuildingPaletteSizeChanged;
		Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption -= OnChangedBuildingPaletteFilterOption;
		Preferences.Instance.BelleMexConfig.onChangedCategoryMode -= OnCurrentBucketChanged;
		if (_loadedModelPartManager != null)
		{
			_loadedModelPartManager.OnChanged -= HandleLoadedModelPartChanged;
		}
		if (threadForSearch != null)
		{
			threadForSearch.Abort();
			threadForSearch = null;
		}
	}

	private void OnPartEditorClick()
	{
		MenuHandler.Current.handleMenuSelection("Part Designer", null, true);
	}

	/// <summary>
	/// Zenject injection entry point; Start and Update rely on these services being set.
	/// </summary>
	[Inject]
	public void Init(IColorLibrary colorLibrary, DiContainer container, SignalBus signalBus, IBuildingPaletteService buildingPaletteService, Services.LDraw.IAsyncLDrawModelFlatteningService flatteningService)
	{
		_colorLibrary = colorLibrary;
		_container = container;
		_signalBus = signalBus;
		_buildingPaletteService = buildingPaletteService;
		_flatteningService = flatteningService;
	}
}
