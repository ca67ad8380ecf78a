/*
 * Builds the category list in the building palette's side panel as generated child items under a
 * flow layout, choosing the shape, BL-category or colour layout from the preferences' palette
 * mode. Events from the current brick palette, the preferences, the panel, the loaded-model-part
 * manager and a signal bus only set dirty flags. Update turns those flags into at most one rebuild
 * per frame, then re-anchors child widths once the panel is at least 10 units wide. Clicking an
 * item asks the gallery panel to scroll to that bucket. The class also shows drag-and-drop
 * highlight sprites and works out an auto-scroll direction from a pointer height; Start must run
 * first to resolve services, subscribe handlers and collect the sprites.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using IColorLibrary = Studio.Application.Services.IColorLibrary;

public class BuildingPalette_Category : MonoBehaviour, IBucketLibraryInstance
{
	public const int ItemHeight = 28;

	/// <summary>
	/// Written in OnEnable, so it points at whichever instance was enabled last.
	/// </summary>
	public static BuildingPalette_Category current;

	/// <summary>
	/// Assigned in the inspector; BuildingPalettePanelInstance reads the IBuildingPalettePanel
	/// component from it lazily.
	/// </summary>
	public MonoBehaviour BuildingPalettePanel_Mono;

	/// <summary>
	/// Parent of every generated category item and separator; updateCategories destroys all its
	/// children before each rebuild.
	/// </summary>
	public UIFlow flowlayout;

	/// <summary>
	/// HandleOnClickCategoryItem looks up IGalleryPanel on this object at every click rather than
	/// caching it.
	/// </summary>
	public MonoBehaviour GalleryPanel_Mono;

	private IBuildingPalettePanel _buildingPalettePanel;

	private LoadedModelPartManager _loadedModelPartManager;

	/// <summary>
	/// Dirty flag read by Update, so several change events in one frame still cause a single
	/// rebuild.
	/// </summary>
	private bool isNeedUpdateCategories;

	public UIScrollView scrollView;

	public UIWidget scrollViewWidget;

	public UIPanel uiPanel;

	/// <summary>
	/// Indexed by DragDropHighlightType cast to int (0 box, 1 main-category line, 2 sub-category
	/// line) and filled by GetComponent at start-up.
	/// </summary>
	private List<UISprite> dragDropHighlightItemList = new List<UISprite>();

	/// <summary>
	/// The highlight currently shown, or None; unhighlightItem uses it to hide exactly that sprite.
	/// </summary>
	private DragDropHighlightType dragDropHighlightType = DragDropHighlightType.None;

	/// <summary>
	/// Set by CheckAutoScrollMove to 1 near the top edge, -1 near the bottom edge and 0 elsewhere.
	/// </summary>
	private int m_autoScrollDirection;

	/// <summary>
	/// Holds the scroll view's local y as it was when an auto-scroll handler was last added or
	/// removed.
	/// </summary>
	private float m_scrollPosition;

	private int m_scrollViewHeight;

	/// <summary>
	/// Set by whichever handler asked for the rebuild; updateCategories reads it to decide whether
	/// the bottom panel's scroll bar goes back to its start.
	/// </summary>
	private bool _resetScrollBarPosition;

	/// <summary>
	/// Starts true so the first frame with a usable panel width re-anchors the children.
	/// </summary>
	private bool isNeedUpdateChildWidth = true;

	private SignalBus _signalBus;

	/// <summary>
	/// Caches the component only once one is found, so a null result is tried again on the next
	/// access; it stays null while BuildingPalettePanel_Mono is unassigned.
	/// </summary>
	private IBuildingPalettePanel BuildingPalettePanelInstance
	{
		get
		{
			if (this._buildingPalettePanel == null && this.BuildingPalettePanel_Mono != null)
			{
				this._buildingPalettePanel = this.BuildingPalettePanel_Mono.GetComponent<IBuildingPalettePanel>();
			}
			return this._buildingPalettePanel;
		}
	}

	/// <summary>
	/// Read through the panel on every access, so after a palette switch it already returns the new
	/// palette.
	/// </summary>
	public BrickPalette BrickPaletteInstance
	{
		get
		{
			return this.BuildingPalettePanelInstance.BrickPaletteInstance;
		}
		set
		{
		}
	}

	private event FloatInpuDelegate onAutoScrollMove;

	/// <summary>
	/// Rebuilds the whole list: clears the flow layout, fills it for the active mode, then
	/// repositions and updates the scroll bar.
	/// </summary>
	private void updateCategories()
	{
		// GetChildList is read again on every pass; counting down keeps each index in range
		// whether or not the list shrinks after a destroy.
		for (int i = this.flowlayout.GetChildList().Count - 1; i >= 0; i--)
		{
			Transform child = this.flowlayout.GetChildList()[i];
			// DestroyImmediate removes the child at once, so the items built below are never laid
			// out next to the old ones.
			UnityEngine.Object.DestroyImmediate(child.gameObject);
		}
		// Shape selects the XP builder, BLCategory the BL builder and Color the colour builder;
		// any other mode leaves the list empty.
		if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape)
		{
			this.updateCateogories_XPCategory();
		}
		else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.BLCategory)
		{
			this.updateCateogories_BLCategory();
		}
		else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Color)
		{
			this.updateCateogories_colorMode();
		}
		// Runs only after every item exists, so one reposition places them all.
		this.OnUpdateChildSize();
		// The scroll bar goes back to its start only when the rebuild came through
		// HandleNeedUpdateCategories.
		if (BottomPanel_Category.Current != null && this._resetScrollBarPosition)
		{
			BottomPanel_Category.Current.resetScrollBarPos();
		}
	}

	/// <summary>
	/// Fills the list in order: favourites that have cached items, a separator if there was at
	/// least one, the category tree with sub-categories nested under their headers, and, for the
	/// custom-parts palette, the root bucket.
	/// </summary>
	private void updateCateogories_BLCategory()
	{
		string text = null;
		int favoriteCount = 0;
		Mathf.Max((int)base.GetComponent<UIPanel>().width, Preferences.Instance.LayoutInfo.LeftWidth);
		foreach (Bucket favoriteBucket in this.BrickPaletteInstance.FavoriteCategories_BL)
		{
			if (favoriteBucket.CachedBucketItemList.Count != 0)
			{
				favoriteCount++;
				BuildingPalette_CategoryItem favoriteItem = BuildingPalette_CategoryItem.Instantiate(this.BrickPaletteInstance);
				favoriteItem.onClick = new BuildingPalette_CategoryItem.BucketDelegate(this.HandleOnClickCategoryItem);
				GameObject favoriteObject = favoriteItem.gameObject;
				favoriteObject.name = favoriteBucket.BucketName;
				favoriteObject.transform.SetParent(this.flowlayout.transform);
				favoriteObject.transform.localScale = Vector3.one;
				favoriteObject.transform.localPosition = Vector3.zero;
				UIWidget favoriteWidget = favoriteObject.GetComponent<UIWidget>();
				favoriteWidget.leftAnchor.target = this.uiPanel.transform;
				favoriteWidget.leftAnchor.relative = 0f;
				favoriteWidget.rightAnchor.target = this.uiPanel.transform;
				favoriteWidget.rightAnchor.relative = 1f;
				// Favourite items lose their UIDragDropItem_BuildingPalette_Category_Item
				// component, which category items keep; Destroy takes effect at the end of the
				// frame.
				UnityEngine.Object.Destroy(favoriteObject.GetComponent<UIDragDropItem_BuildingPalette_Category_Item>());
				favoriteItem.Text = text;
				favoriteItem.Bucket = favoriteBucket;
			}
		}
		// The separator is added only when at least one favourite was shown; it is anchored 4
		// units short of the right edge and drawn at depth 7.
		if (favoriteCount != 0)
		{
			GameObject separator = UnityEngine.Object.Instantiate<GameObject>((GameObject)Resources.Load("UI Elements/PopUpList/Separator_Primary"));
			separator.transform.SetParent(this.flowlayout.transform);
			separator.transform.localScale = Vector3.one;
			separator.transform.localPosition = Vector3.zero;
			UIWidget separatorWidget = separator.GetComponent<UIWidget>();
			separatorWidget.leftAnchor.target = this.uiPanel.transform;
			separatorWidget.leftAnchor.relative = 0f;
			separatorWidget.rightAnchor.target = this.uiPanel.transform;
			separatorWidget.rightAnchor.relative = 1f;
			separatorWidget.rightAnchor.absolute = -4;
			separator.GetComponent<UIWidget>().depth = 7;
		}
		// Maps a bucket Index to its header item, meaning the first bucket with SubIndex 0 for
		// that Index; later buckets with the same Index nest under it.
		Dictionary<int, BuildingPalette_CategoryItem> headersByIndex = new Dictionary<int, BuildingPalette_CategoryItem>();
		foreach (Bucket categoryBucket in this.BrickPaletteInstance.CategoriesForBLMode)
		{
			// Each bucket gets its own try, so one failing bucket is logged and the rest of the
			// list is still built.
			try
			{
				// Meta categories are kept even with no cached items, because their content is
				// reached through their sub-categories; every other bucket needs cached items.
				if (categoryBucket.IsMetaCategory || categoryBucket.CachedBucketItemList.Count != 0)
				{
					BuildingPalette_CategoryItem categoryItem = BuildingPalette_CategoryItem.Instantiate(this.BrickPaletteInstance);
					categoryItem.onClick = new BuildingPalette_CategoryItem.BucketDelegate(this.HandleOnClickCategoryItem);
					categoryItem.Text = categoryBucket.BucketName;
					categoryItem.Bucket = categoryBucket;
					// Buckets with SubIndex 0 or below go straight into the flow layout, but only
					// SubIndex 0 can become a header. For example, buckets (Index 5, Sub 0), (5,
					// 1) and (5, 2) give one header with two nested items.
					if (categoryBucket.SubIndex <= 0)
					{
						GameObject categoryObject = categoryItem.gameObject;
						categoryObject.name = categoryBucket.BucketName;
						categoryObject.transform.SetParent(this.flowlayout.transform);
						categoryObject.transform.localScale = Vector3.one;
						categoryObject.transform.localPosition = Vector3.zero;
						UIWidget categoryWidget = categoryObject.GetComponent<UIWidget>();
						categoryWidget.leftAnchor.target = this.uiPanel.transform;
						categoryWidget.leftAnchor.relative = 0f;
						categoryWidget.rightAnchor.target = this.uiPanel.transform;
						categoryWidget.rightAnchor.relative = 1f;
						// If a second SubIndex-0 bucket has the same Index, it is still laid out
						// but not registered, and later sub-categories still go under the first
						// one.
						if (categoryBucket.SubIndex == 0 && !headersByIndex.ContainsKey(categoryBucket.Index))
						{
							headersByIndex.Add(categoryBucket.Index, categoryItem);
							categoryItem.onUpdateSize = new BuildingPalette_CategoryItem.VoidDelegate(this.OnUpdateChildSize);
						}
					}
					else
					{
						// The lookup throws KeyNotFoundException if no header for this Index came
						// earlier in the list; the catch below logs it and the loop goes on.
						headersByIndex[categoryBucket.Index].addSubCategory(categoryItem);
						UIWidget subCategoryWidget = categoryItem.gameObject.GetComponent<UIWidget>();
						subCategoryWidget.leftAnchor.target = this.uiPanel.transform;
						subCategoryWidget.leftAnchor.relative = 0f;
						subCategoryWidget.rightAnchor.target = this.uiPanel.transform;
						subCategoryWidget.rightAnchor.relative = 1f;
					}
				}
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}
		// Every header with no sub-categories is destroyed, even one that has items of its own.
		// For example, (Index 3, Sub 0) with items but no (3, n>0) bucket does not appear.
		foreach (BuildingPalette_CategoryItem headerItem in headersByIndex.Values)
		{
			if (headerItem.SubCategoryCount == 0)
			{
				UnityEngine.Object.DestroyImmediate(headerItem.gameObject);
			}
			else
			{
				if (headerItem.Bucket.IsMetaCategory)
				{
					// A meta header starts collapsed unless its bucket is marked as expanding.
					headerItem.GetComponent<CollapsableWidget>().isCollapsed = !headerItem.Bucket.IsExpanding;
				}
				headerItem.updateLayout(false);
			}
		}
		// Reference comparison with the shared custom-parts palette; only that palette gets its
		// root bucket listed last, and only when the bucket has items.
		if (this.BrickPaletteInstance == PaletteDataBase.Instance.CustomParts)
		{
			Bucket rootBucket = this.BrickPaletteInstance.RootBucket;
			if (rootBucket.CachedBucketItemList.Count > 0)
			{
				BuildingPalette_CategoryItem rootItem = BuildingPalette_CategoryItem.Instantiate(this.BrickPaletteInstance);
				rootItem.onClick = new BuildingPalette_CategoryItem.BucketDelegate(this.HandleOnClickCategoryItem);
				rootItem.Text = rootBucket.BucketName;
				rootItem.Bucket = rootBucket;
				GameObject rootObject = rootItem.gameObject;
				rootObject.name = rootBucket.BucketName;
				rootObject.transform.SetParent(this.flowlayout.transform);
				rootObject.transform.localScale = Vector3.one;
				rootObject.transform.localPosition = Vector3.zero;
				UIWidget rootWidget = rootObject.GetComponent<UIWidget>();
				rootWidget.leftAnchor.target = this.uiPanel.transform;
				rootWidget.leftAnchor.relative = 0f;
				rootWidget.rightAnchor.target = this.uiPanel.transform;
				rootWidget.rightAnchor.relative = 1f;
			}
		}
	}

	/// <summary>
	/// Ignores a null bucket; a meta category scrolls the gallery to the first non-empty
	/// sub-category with the same Index, because the meta bucket itself may hold no items.
	/// </summary>
	private void HandleOnClickCategoryItem(Bucket bucket)
	{
		if (bucket != null)
		{
			IGalleryPanel galleryPanel = this.GalleryPanel_Mono.GetComponent<IGalleryPanel>();
			if (galleryPanel != null)
			{
				if (bucket.IsMetaCategory)
				{
					galleryPanel.ScrollToCategory(this.BrickPaletteInstance.GetFirstNonEmptySubCategory(bucket.Index));
					return;
				}
				galleryPanel.ScrollToCategory(bucket);
			}
		}
	}

	/// <summary>
	/// Same steps as the BL builder but over the XP lists; it then appends the custom-parts bucket
	/// and the uncategorized bucket, in that order, at the bottom.
	/// </summary>
	private void updateCateogories_XPCategory()
	{
		string text = null;
		int favoriteCount = 0;
		Mathf.Max((int)base.GetComponent<UIPanel>().width, Preferences.Instance.LayoutInfo.LeftWidth);
		foreach (Bucket favoriteBucket in this.BrickPaletteInstance.FavoriteCategories_XP)
		{
			if (favoriteBucket.CachedBucketItemList.Count != 0)
			{
				favoriteCount++;
				BuildingPalette_CategoryItem favoriteItem = BuildingPalette_CategoryItem.Instantiate(this.BrickPaletteInstance);
				favoriteItem.onClick = new BuildingPalette_CategoryItem.BucketDelegate(this.HandleOnClickCategoryItem);
				GameObject favoriteObject = favoriteItem.gameObject;
				favoriteObject.name = favoriteBucket.BucketName;
				favoriteObject.transform.SetParent(this.flowlayout.transform);
				favoriteObject.transform.localScale = Vector3.one;
				favoriteObject.transform.localPosition = Vector3.zero;
				UIWidget favoriteWidget = favoriteObject.GetComponent<UIWidget>();
				favoriteWidget.leftAnchor.target = this.uiPanel.transform;
				favoriteWidget.leftAnchor.relative = 0f;
				favoriteWidget.rightAnchor.target = this.uiPanel.transform;
				favoriteWidget.rightAnchor.relative = 1f;
				UnityEngine.Object.Destroy(favoriteObject.GetComponent<UIDragDropItem_BuildingPalette_Category_Item>());
				favoriteItem.Text = text;
				favoriteItem.Bucket = favoriteBucket;
			}
		}
		if (favoriteCount != 0)
		{
			GameObject separator = UnityEngine.Object.Instantiate<GameObject>((GameObject)Resources.Load("UI Elements/PopUpList/Separator_Primary"));
			separator.transform.SetParent(this.flowlayout.transform);
			separator.transform.localScale = Vector3.one;
			separator.transform.localPosition = Vector3.zero;
			UIWidget separatorWidget = separator.GetComponent<UIWidget>();
			separatorWidget.leftAnchor.target = this.uiPanel.transform;
			separatorWidget.leftAnchor.relative = 0f;
			separatorWidget.rightAnchor.target = this.uiPanel.transform;
			separatorWidget.rightAnchor.relative = 1f;
			separatorWidget.rightAnchor.absolute = -4;
			separator.GetComponent<UIWidget>().depth = 7;
		}
		Dictionary<int, BuildingPalette_CategoryItem> headersByIndex = new Dictionary<int, BuildingPalette_CategoryItem>();
		foreach (Bucket categoryBucket in this.BrickPaletteInstance.CategoriesForXPMode)
		{
			try
			{
				if (categoryBucket.IsMetaCategory || categoryBucket.CachedBucketItemList.Count != 0)
				{
					BuildingPalette_CategoryItem categoryItem = BuildingPalette_CategoryItem.Instantiate(this.BrickPaletteInstance);
					categoryItem.onClick = new BuildingPalette_CategoryItem.BucketDelegate(this.HandleOnClickCategoryItem);
					categoryItem.Text = categoryBucket.BucketName;
					categoryItem.Bucket = categoryBucket;
					if (categoryBucket.SubIndex <= 0)
					{
						GameObject categoryObject = categoryItem.gameObject;
						categoryObject.name = categoryBucket.BucketName;
						categoryObject.transform.SetParent(this.flowlayout.transform);
						categoryObject.transform.localScale = Vector3.one;
						categoryObject.transform.localPosition = Vector3.zero;
						UIWidget categoryWidget = categoryObject.GetComponent<UIWidget>();
						categoryWidget.leftAnchor.target = this.uiPanel.transform;
						categoryWidget.leftAnchor.relative = 0f;
						categoryWidget.rightAnchor.target = this.uiPanel.transform;
						categoryWidget.rightAnchor.relative = 1f;
						if (categoryBucket.SubIndex == 0 && !headersByIndex.ContainsKey(categoryBucket.Index))
						{
							headersByIndex.Add(categoryBucket.Index, categoryItem);
							categoryItem.onUpdateSize = new BuildingPalette_CategoryItem.VoidDelegate(this.OnUpdateChildSize);
						}
					}
					else
					{
						headersByIndex[categoryBucket.Index].addSubCategory(categoryItem);
						UIWidget subCategoryWidget = categoryItem.gameObject.GetComponent<UIWidget>();
						subCategoryWidget.leftAnchor.target = this.uiPanel.transform;
						subCategoryWidget.leftAnchor.relative = 0f;
						subCategoryWidget.rightAnchor.target = this.uiPanel.transform;
						subCategoryWidget.rightAnchor.relative = 1f;
					}
				}
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}
		foreach (BuildingPalette_CategoryItem headerItem in headersByIndex.Values)
		{
			if (headerItem.SubCategoryCount == 0)
			{
				UnityEngine.Object.DestroyImmediate(headerItem.gameObject);
			}
			else
			{
				if (headerItem.Bucket.IsMetaCategory)
				{
					headerItem.GetComponent<CollapsableWidget>().isCollapsed = !headerItem.Bucket.IsExpanding;
				}
				headerItem.updateLayout(false);
			}
		}
		if (this.BrickPaletteInstance.HasCustomParts)
		{
			this.CreateBucketCategoryItem(this.BrickPaletteInstance.CustomPartsBucket);
		}
		if (this.BrickPaletteInstance.UncategorizedPartsBucket != null)
		{
			this.CreateBucketCategoryItem(this.BrickPaletteInstance.UncategorizedPartsBucket);
		}
	}

	/// <summary>
	/// Adds one flat item at the end of the flow layout; an empty bucket adds nothing. Unlike
	/// header items, it gets no size callback, and its drag component is kept.
	/// </summary>
	private void CreateBucketCategoryItem(Bucket originBucket)
	{
		if (originBucket.CachedBucketItemList.Count <= 0)
		{
			return;
		}
		BuildingPalette_CategoryItem buildingPalette_CategoryItem = BuildingPalette_CategoryItem.Instantiate(this.BrickPaletteInstance);
		buildingPalette_CategoryItem.onClick = this.HandleOnClickCategoryItem;
		buildingPalette_CategoryItem.Text = originBucket.BucketName;
		buildingPalette_CategoryItem.Bucket = originBucket;
		GameObject categoryObject = buildingPalette_CategoryItem.gameObject;
		categoryObject.name = originBucket.BucketName;
		categoryObject.transform.SetParent(this.flowlayout.transform);
		categoryObject.transform.localScale = Vector3.one;
		categoryObject.transform.localPosition = Vector3.zero;
		UIWidget categoryWidget = categoryObject.GetComponent<UIWidget>();
		categoryWidget.leftAnchor.target = this.uiPanel.transform;
		categoryWidget.leftAnchor.relative = 0f;
		categoryWidget.rightAnchor.target = this.uiPanel.transform;
		categoryWidget.rightAnchor.relative = 1f;
	}

	/// <summary>
	/// Builds a flat list with no headers: each item carries the colour looked up from its bucket's
	/// LDraw code. Favourites are filtered on DefaultBucketItemList, categories on
	/// CachedBucketItemList.
	/// </summary>
	private void updateCateogories_colorMode()
	{
		int favoriteCount = 0;
		Mathf.Max((int)base.GetComponent<UIPanel>().width, Preferences.Instance.LayoutInfo.LeftWidth);
		foreach (Bucket favoriteBucket in this.BrickPaletteInstance.FavoriteCategories_Color)
		{
			if (favoriteBucket.DefaultBucketItemList.Count != 0)
			{
				favoriteCount++;
				// A bucket without a StudioColor leaves this at 0, and 0 is what the colour lookup
				// receives.
				int ldrawColorId = 0;
				if (favoriteBucket.StudioColor != null)
				{
					ldrawColorId = favoriteBucket.StudioColor.LDrawColorCode;
				}
				BuildingPalette_CategoryItem_ByColor favoriteItem = BuildingPalette_CategoryItem_ByColor.Instantiate(this.BrickPaletteInstance);
				favoriteItem.onClick = new BuildingPalette_CategoryItem_ByColor.BucketDelegate(this.HandleOnClickCategoryItem);
				GameObject favoriteObject = favoriteItem.gameObject;
				favoriteObject.name = favoriteBucket.BucketName;
				favoriteObject.transform.SetParent(this.flowlayout.transform);
				favoriteObject.transform.localScale = Vector3.one;
				favoriteObject.transform.localPosition = Vector3.zero;
				UIWidget favoriteWidget = favoriteObject.GetComponent<UIWidget>();
				favoriteWidget.leftAnchor.target = this.uiPanel.transform;
				favoriteWidget.leftAnchor.relative = 0f;
				favoriteWidget.rightAnchor.target = this.uiPanel.transform;
				favoriteWidget.rightAnchor.relative = 1f;
				favoriteItem.Text = favoriteBucket.BucketName;
				favoriteItem.Bucket = favoriteBucket;
				favoriteItem.Color = IColorLibrary.Instance.GetColorForLDrawCode(ldrawColorId);
			}
		}
		if (favoriteCount != 0)
		{
			GameObject separator = UnityEngine.Object.Instantiate<GameObject>((GameObject)Resources.Load("UI Elements/PopUpList/Separator_Primary"));
			separator.transform.SetParent(this.flowlayout.transform);
			separator.transform.localScale = Vector3.one;
			separator.transform.localPosition = Vector3.zero;
			UIWidget separatorWidget = separator.GetComponent<UIWidget>();
			separatorWidget.leftAnchor.target = this.uiPanel.transform;
			separatorWidget.leftAnchor.relative = 0f;
			separatorWidget.rightAnchor.target = this.uiPanel.transform;
			separatorWidget.rightAnchor.relative = 1f;
			separatorWidget.rightAnchor.absolute = -4;
			separator.GetComponent<UIWidget>().depth = 7;
		}
		foreach (Bucket categoryBucket in this.BrickPaletteInstance.CategoriesForColorMode)
		{
			if (categoryBucket.CachedBucketItemList.Count != 0)
			{
				int ldrawColorId = 0;
				if (categoryBucket.StudioColor != null)
				{
					ldrawColorId = categoryBucket.StudioColor.LDrawColorCode;
				}
				BuildingPalette_CategoryItem_ByColor categoryItem = BuildingPalette_CategoryItem_ByColor.Instantiate(this.BrickPaletteInstance);
				categoryItem.onClick = new BuildingPalette_CategoryItem_ByColor.BucketDelegate(this.HandleOnClickCategoryItem);
				GameObject categoryObject = categoryItem.gameObject;
				categoryObject.name = categoryBucket.BucketName;
				categoryObject.transform.SetParent(this.flowlayout.transform);
				categoryObject.transform.localScale = Vector3.one;
				categoryObject.transform.localPosition = Vector3.zero;
				UIWidget categoryWidget = categoryObject.GetComponent<UIWidget>();
				categoryWidget.leftAnchor.target = this.uiPanel.transform;
				categoryWidget.leftAnchor.relative = 0f;
				categoryWidget.rightAnchor.target = this.uiPanel.transform;
				categoryWidget.rightAnchor.relative = 1f;
				categoryItem.Text = categoryBucket.BucketName;
				categoryItem.Bucket = categoryBucket;
				categoryItem.Color = IColorLibrary.Instance.GetColorForLDrawCode(ldrawColorId);
			}
		}
	}

	/// <summary>
	/// Re-applies anchors after a width change by broadcasting UpdateAnchors to each top-level
	/// child, and in the tree modes also to items nested inside headers; DontRequireReceiver keeps
	/// objects without that method from raising an error.
	/// </summary>
	private void UpdateChildWidth()
	{
		Mathf.Max((int)base.GetComponent<UIPanel>().width, Preferences.Instance.LayoutInfo.LeftWidth);
		List<Transform> childList = this.flowlayout.GetChildList();
		foreach (Transform transform in childList)
		{
			UIWidget widget = transform.GetComponent<UIWidget>();
			if (!(widget == null))
			{
				widget.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
			}
		}
		// Only the shape and BL modes nest items inside a header's own flow layout; colour items
		// are all top-level.
		if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.BLCategory || Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape)
		{
			foreach (Transform categoryTransform in childList)
			{
				BuildingPalette_CategoryItem categoryItem = categoryTransform.GetComponent<BuildingPalette_CategoryItem>();
				if (!(categoryItem == null))
				{
					foreach (Transform subTransform in categoryItem.flowLayout.GetChildList())
					{
						UIWidget subWidget = subTransform.GetComponent<UIWidget>();
						if (!(subWidget == null))
						{
							subWidget.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Also called by each header's onUpdateSize, so expanding or collapsing a header reflows the
	/// list and updates the bottom panel's scroll bar.
	/// </summary>
	private void OnUpdateChildSize()
	{
		this.flowlayout.Reposition();
		// If the layout still reports zero height after the first pass, it gets one more pass
		// before the scroll bar reads it.
		if (this.flowlayout.height == 0)
		{
			this.flowlayout.Reposition();
		}
		if (BottomPanel_Category.Current != null)
		{
			BottomPanel_Category.Current.updateScrollBar();
		}
	}

	/// <summary>
	/// With forceStop the direction is simply cleared. Otherwise y is shifted down 14, the top edge
	/// is clipOffset.y + 16 and the bottom edge is the top minus the panel height, and a point
	/// within 42 of an edge picks that direction. For example, clipOffset.y -100 and height 400
	/// give edges -84 and -484; y = -80 becomes -94, which is 10 from the top, so the direction is
	/// 1.
	/// </summary>
	public void CheckAutoScrollMove(float y, bool forceStop = false)
	{
		if (forceStop)
		{
			this.m_autoScrollDirection = 0;
			return;
		}
		y -= 14f;
		float topEdge = this.uiPanel.clipOffset.y + 16f;
		float bottomEdge = topEdge - this.uiPanel.height;
		float edgeZone = 42f;
		// The top edge is tested first, so if a panel is shorter than 84 and both zones overlap,
		// the top wins.
		if (Mathf.Abs(topEdge - y) < edgeZone)
		{
			this.m_autoScrollDirection = 1;
			return;
		}
		if (Mathf.Abs(bottomEdge - y) < edgeZone)
		{
			this.m_autoScrollDirection = -1;
			return;
		}
		this.m_autoScrollDirection = 0;
	}

	/// <summary>
	/// Records the current scroll position before adding the handler, so movement can be measured
	/// from here.
	/// </summary>
	public void AddOnAutoScrollMoveEvent(BuildingPalette_Category.FloatInpuDelegate func)
	{
		this.m_scrollPosition = this.scrollView.transform.localPosition.y;
		this.onAutoScrollMove = (BuildingPalette_Category.FloatInpuDelegate)Delegate.Combine(this.onAutoScrollMove, func);
	}

	public void RemoveOnAutoScrollMoveEvent(BuildingPalette_Category.FloatInpuDelegate func)
	{
		this.m_scrollPosition = this.scrollView.transform.localPosition.y;
		this.onAutoScrollMove = (BuildingPalette_Category.FloatInpuDelegate)Delegate.Remove(this.onAutoScrollMove, func);
	}

	/// <summary>
	/// None is ignored. Any previous highlight is hidden first, so at most one shows at a time; the
	/// sprite then moves to y + 3, keeping its x and z.
	/// </summary>
	public void highlightItem(DragDropHighlightType type, float y)
	{
		if (type == DragDropHighlightType.None)
		{
			return;
		}
		UISprite uisprite = this.dragDropHighlightItemList[(int)type];
		if (uisprite == null)
		{
			return;
		}
		this.unhighlightItem();
		this.dragDropHighlightType = type;
		Vector3 localPosition = uisprite.transform.localPosition;
		localPosition.y = y + 3f;
		uisprite.transform.localPosition = localPosition;
		uisprite.transform.gameObject.SetActive(true);
	}

	/// <summary>
	/// Hides only the sprite recorded as active and resets the state, so calling it twice does
	/// nothing the second time.
	/// </summary>
	public void unhighlightItem()
	{
		if (this.dragDropHighlightType == DragDropHighlightType.None)
		{
			return;
		}
		this.dragDropHighlightItemList[(int)this.dragDropHighlightType].transform.gameObject.SetActive(false);
		this.dragDropHighlightType = DragDropHighlightType.None;
	}

	/// <summary>
	/// Only palettes that use brick counting react to model changes; their list rebuilds without
	/// moving the scroll bar.
	/// </summary>
	private void HandleLoadedModelPartChanged()
	{
		if (this.BuildingPalettePanelInstance.BrickPaletteInstance.IsUsingBrickCounting)
		{
			this.HandleNeedUpdateCategoriesWithoutResettingScrollView();
		}
	}

	/// <summary>
	/// Asks for a rebuild that also resets the scroll bar.
	/// </summary>
	private void HandleNeedUpdateCategories()
	{
		this._resetScrollBarPosition = true;
		this.isNeedUpdateCategories = true;
	}

	/// <summary>
	/// Asks for a rebuild that keeps the scroll bar where it is.
	/// </summary>
	private void HandleNeedUpdateCategoriesWithoutResettingScrollView()
	{
		this._resetScrollBarPosition = false;
		this.isNeedUpdateCategories = true;
	}

	/// <summary>
	/// A palette colour change only matters when unavailable colours are hidden, since only then
	/// can buckets appear or vanish.
	/// </summary>
	private void HandleChangedBuildingPaletteColor(Studio.Application.Signals.BuildingPaletteColorChangedSignal onPaletteColorChanged)
	{
		if (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette)
		{
			this.HandleNeedUpdateCategories();
		}
	}

	private void HandleNeedUpdateChildWidth()
	{
		this.isNeedUpdateChildWidth = true;
	}

	/// <summary>
	/// Wired to onPreCurrentBrickPaletteChanged, so handlers leave the old palette before the panel
	/// switches; SubscribeCurrentPaletteEvents then attaches them to the new one.
	/// </summary>
	private void UnSubscribeCurrentPaletteEvents()
	{
		if (BrickPaletteInstance != null)
		{
			this.BrickPaletteInstance.onCachedSearchResultUpdated -= new VoidDelegate(this.HandleNeedUpdateCategories);
			this.BrickPaletteInstance.onCategoryChanged -= new VoidDelegate(this.HandleNeedUpdateCategories);
		}
	}

	/// <summary>
	/// Attaches to whichever palette BrickPaletteInstance returns now; calling it twice without an
	/// unsubscribe in between would attach the handlers twice.
	/// </summary>
	private void SubscribeCurrentPaletteEvents()
	{
		this.BrickPaletteInstance.onCachedSearchResultUpdated += new VoidDelegate(this.HandleNeedUpdateCategories);
		this.BrickPaletteInstance.onCategoryChanged += new VoidDelegate(this.HandleNeedUpdateCategories);
	}

	/// <summary>
	/// Runs after the panel has switched palettes: it subscribes to the new palette and asks for a
	/// rebuild with a scroll reset.
	/// </summary>
	private void HandleCurrentBrickPaletteChanged()
	{
		this.SubscribeCurrentPaletteEvents();
		this.HandleNeedUpdateCategories();
	}

	/// <summary>
	/// Needs _loadedModelPartManager and _signalBus already set, which is why Start resolves them
	/// before calling this.
	/// </summary>
	private void initEventHandler()
	{
		this.SubscribeCurrentPaletteEvents();
		Preferences.Instance.BelleMexConfig.onChangedCategoryMode += new System.Action(this.HandleNeedUpdateCategories);
		Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption += new System.Action(this.HandleNeedUpdateCategories);
		this.BuildingPalettePanelInstance.onPreCurrentBrickPaletteChanged += new VoidDelegate(this.UnSubscribeCurrentPaletteEvents);
		this.BuildingPalettePanelInstance.onCurrentBrickPaletteChanged += new VoidDelegate(this.HandleCurrentBrickPaletteChanged);
		this._loadedModelPartManager.OnChanged += HandleLoadedModelPartChanged;
		this._signalBus.Subscribe<Studio.Application.Signals.BuildingPaletteColorChangedSignal>(new Action<Studio.Application.Signals.BuildingPaletteColorChangedSignal>(this.HandleChangedBuildingPaletteColor));
	}

	/// <summary>
	/// Detaches the pre-change handler first, then the current palette's handlers, the preference
	/// events, the post-change handler, the model manager and the signal bus.
	/// </summary>
	private void OnDestroy()
	{
		this.BuildingPalettePanelInstance.onPreCurrentBrickPaletteChanged -= new VoidDelegate(this.UnSubscribeCurrentPaletteEvents);
		UnSubscribeCurrentPaletteEvents();
		Preferences.Instance.BelleMexConfig.onChangedCategoryMode -= new System.Action(this.HandleNeedUpdateCategories);
		Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption -= new System.Action(this.HandleNeedUpdateCategories);
		this.BuildingPalettePanelInstance.onCurrentBrickPaletteChanged -= new VoidDelegate(this.HandleCurrentBrickPaletteChanged);

		if (_loadedModelPartManager != null)
		{
			this._loadedModelPartManager.OnChanged -= HandleLoadedModelPartChanged;
		}

		this._signalBus.Unsubscribe<Studio.Application.Signals.BuildingPaletteColorChangedSignal>(new Action<Studio.Application.Signals.BuildingPaletteColorChangedSignal>(this.HandleChangedBuildingPaletteColor));
	}

	/// <summary>
	/// Marks widths dirty, so the next Update with a panel width of at least 10 re-anchors every
	/// child.
	/// </summary>
	private void OnEnable()
	{
		current = this;
		isNeedUpdateChildWidth = true;
	}

	/// <summary>
	/// Hooks parent-anchor updates to the width flag and collects the three highlight sprites by
	/// child name under the scroll view, hiding each one. Each sprite is inserted at its type's
	/// index.
	/// </summary>
	private void GetComponent()
	{
		base.GetComponent<UIPanel>().onUpdateParentAnchors += new UIRect.VoidDelegate(this.HandleNeedUpdateChildWidth);
		this.dragDropHighlightItemList.Clear();
		int highlightTypeCount = 3;
		for (int i = 0; i < highlightTypeCount; i++)
		{
			UISprite uisprite = null;
			switch (i)
			{
			case 0:
				uisprite = this.scrollView.transform.Find("HighlightBox").GetComponent<UISprite>();
				break;
			case 1:
				uisprite = this.scrollView.transform.Find("HighlightLineCategory").GetComponent<UISprite>();
				break;
			case 2:
				uisprite = this.scrollView.transform.Find("HighlightLineSubCategory").GetComponent<UISprite>();
				break;
			}
			if (!(uisprite == null))
			{
				uisprite.transform.gameObject.SetActive(false);
				this.dragDropHighlightItemList.Insert(i, uisprite);
			}
		}
	}

	/// <summary>
	/// A rebuild clears the width flag only when the panel is wider than 10. Otherwise the flag
	/// stays set, and the width pass waits each frame while the width is below 10. For example, a
	/// width of 5 defers it until the panel grows.
	/// </summary>
	private void Update()
	{
		if (this.isNeedUpdateCategories)
		{
			this.updateCategories();
			// The flag is cleared after the rebuild, so a request raised during the rebuild is
			// dropped.
			this.isNeedUpdateCategories = false;
			if ((int)base.GetComponent<UIPanel>().width > 10)
			{
				this.isNeedUpdateChildWidth = false;
			}
		}
		if (isNeedUpdateChildWidth)
		{
			if ((int)base.GetComponent<UIPanel>().width < 10)
			{
				return;
			}
			this.isNeedUpdateChildWidth = false;
			this.UpdateChildWidth();
		}
	}

	/// <summary>
	/// Order matters: the services come first for initEventHandler, then the first rebuild is
	/// queued for the next Update, then the highlight sprites are collected.
	/// </summary>
	private void Start()
	{
		this._loadedModelPartManager = LoadedModelPartManager.Instance;
		this._signalBus = ProjectContext.Instance.Container.Resolve<SignalBus>();
		initEventHandler();
		this.HandleNeedUpdateCategories();
		this.GetComponent();
	}

	/// <summary>
	/// The values after None line up with the indices of dragDropHighlightItemList, since None is
	/// -1 and Box is 0.
	/// </summary>
	public enum DragDropHighlightType
	{
		None = -1,
		Box,
		LineMainCategory,
		LineSubCategory
	}

	/// <summary>
	/// Handler type for auto-scroll listeners; it receives a single y value.
	/// </summary>
	public delegate void FloatInpuDelegate(float y);
}
