/*
 * Shows the suggested replacement parts as a scrolling thumbnail grid that reuses a fixed pool of
 * tiles, one per visible cell plus two spare rows. Event handlers only set dirty flags, and Update
 * acts on them in a fixed order: a rebuild at a new tile size, then a palette-resize refresh, then
 * a relayout that maps items to grid indices, sizes the pool and assigns items to tiles for the
 * current scroll position. Every frame UpdateBrickTextures then renders any tile whose item has no
 * cached camera info, has changed camera info or asks for a redraw. A background thread waits for
 * keyword changes to settle for 200 ms and then reloads the candidate bucket. Camera info for each
 * item is cached in cameraTransformMap, and right-button drags on a tile update it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using LXFml;
using Studio.Application.Services;
using Studio.DataModel;
using Studio.DataModel.BackendData;
using Studio.DataModel.Camera;
using Studio.Presentation.Utility;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Application = UnityEngine.Application;
using Mathf = UnityEngine.Mathf;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Zenject;

public class GalleryPanel_Replace_Suggested : MonoBehaviour
{
    #region --- Private methods ---
    private int ItemWidth => mItemWidth;


    public Bucket Bucket => candidatesBucket;

    /// <summary>
    /// Grid children are cached here and re-read when the cache is null or after prepareTextures
    /// has added or destroyed tiles, so element j always matches tile slot j.
    /// </summary>
    private List<Transform> ChildListOfGridForBrickTexture
    {
        get
        {
            if ((m_childListForBrickTexture == null) || isNeedToUpdateChildOfGridForBrickTexture)
            {
                m_childListForBrickTexture = uiGridForBrickTexture.GetChildList();
                isNeedToUpdateChildOfGridForBrickTexture = false;
            }
            return m_childListForBrickTexture;
        }
    }
    
    // build the indexToBucketItemMap
    // store the offset of the rows in indexToYOffsetMap
    private void prepareBucketItemMap()
    {
        if (uiPanel == null)
        {
            return;
        }
        indexToBucketItemMap.Clear();
        indexToYOffsetMap.Clear();
        m_LastOffset = 0;
        int numOfColumn = getNumOfColumn();
        int index = 0;
        int offset = 0;
        // Each cached item gets grid index i and a row offset of 0; offset is not changed inside
        // the loop.
        for (int i = 0; i < Bucket.CachedBucketItemList.Count; i++)
        {
            indexToBucketItemMap.Add(index+i,Bucket.CachedBucketItemList[i]);
            indexToYOffsetMap.Add(index+i, offset);
        }
        // The count is padded up to a full last row, for example 10 items in 4 columns gives
        // ceil(2.5) = 3 rows, so numOfItem is 12; indices 10 and 11 have no map entry, and their
        // tiles are hidden during layout.
        index += Mathf.CeilToInt(Bucket.CachedBucketItemList.Count*1.0f / numOfColumn) * numOfColumn;
        m_LastOffset = offset;
        numOfItem = index;
    }
    /// <summary>
    /// Grows or shrinks the tile pool to (visible rows + 2) * columns, capped at numOfItem. For
    /// example, a 300 px viewport with 64 px tiles gives ceil(4.69) = 5 rows, and with 4 columns
    /// that is 28 tiles, or 12 when only 12 padded items exist.
    /// </summary>
    private void prepareTextures()
    {
        if ((uiPanel == null)||(uiGridForBrickTexture ==null))
        {
            return;
        }
        int numOfColumn = getNumOfColumn();
        int rowOfScrollView = Mathf.CeilToInt(scrollViewWidget.height*1.0f/ItemWidth);
        if (rowOfScrollView < 1)
        {
            rowOfScrollView = 1;
        }
        int prevNumOfImage = (rowOfScrollView + 2) * numOfColumn ;
        prevNumOfImage = Mathf.Min(prevNumOfImage, numOfItem);
        // The range is reset before the early return, so every call makes the next
        // repositionTextures lay out again, even when the pool size is unchanged.
        prevStartIndex = -1;
        prevEndIndex = -1;
        if (numOfImage == prevNumOfImage)
        {
            return;
        }
        isNeedToUpdateChildOfGridForBrickTexture = true;

        if (numOfImage > prevNumOfImage)
        {
            for (int i = prevNumOfImage; i < numOfImage; i++)
            {
                // Removing at index prevNumOfImage on every pass strips trailing entries one by
                // one, keeping texture2dList[i] paired with grid child i.
                Destroy(texture2dList[prevNumOfImage]);
                texture2dList.RemoveAt(prevNumOfImage);
        
                // DestroyImmediate detaches the child at once, so the next
                // GetChild(prevNumOfImage) returns the following surplus tile rather than the same
                // one.
                DestroyImmediate(uiGridForBrickTexture.GetChild(prevNumOfImage).gameObject);
            }
        }
        else
        {
            for (int i = numOfImage; i < prevNumOfImage; i++)
            {
                var texturePrefab = _brickTextureReplaceFactory.Create(_texturePrefab).gameObject;
                texturePrefab.transform.SetParent(uiGridForBrickTexture.transform);
                texturePrefab.name = i + "";
                var prevUITexture = texturePrefab.GetComponent<UITexture>();
                if (prevUITexture != null)
                {
                    prevUITexture.mainTexture = null;
                    texturePrefab.transform.localScale = Vector3.one;
                    texturePrefab.transform.position = Vector3.zero;
                    prevUITexture.depth = 1;
                    // Tiles narrower than 96 px hide their Desc child; resizeTexture applies the
                    // same threshold.
                    if (ItemWidth < 96)
                    {
                        texturePrefab.transform.Find("Desc").gameObject.SetActive(false);
                    }
                    else
                    {
                        texturePrefab.transform.Find("Desc").gameObject.SetActive(true);
                    }
                }
                else
                {
                    Debug.LogError(gameObject.name + " is missing a UITexture component");
                }
                var prevUIWidget = texturePrefab.GetComponent<UIWidget>();
                if (prevUIWidget != null)
                {
                    prevUIWidget.width = ItemWidth;
                    prevUIWidget.height = ItemWidth;
                    prevUIWidget.UpdateAnchors();
                    // Each new tile gets its own blank render target at the tile size, appended so
                    // that its index matches the tile's child index.
                    texture2dList.Add(new Texture2D(ItemWidth, ItemWidth));
                }
                else
                {
                    Debug.LogError(gameObject.name + " is missing a UIWidget component");
                }
            }
        }

        numOfImage = prevNumOfImage;
    }

    // based on the current scroll bar value, reposition textures to show correct Bucket Items
    private void repositionTextures()
    {
        if ((uiPanel == null) || (uiGridForBrickTexture == null))
        {
            return;
        }
        int numOfColumn = getNumOfColumn();
        int totalRowOfScrollView = Mathf.CeilToInt(scrollViewWidget.height*1.0f/ItemWidth);
        if (numOfColumn < 1)
        {
            numOfColumn = 1;
        }
        int offset = 0;
        if (!indexToYOffsetMap.TryGetValue(numOfItem-1, out offset))
        {
            offset = m_LastOffset;
        }
        // For example, 12 items in 4 columns at 64 px give (12 / 4) * 64 = 192 px, plus the offset
        // stored for the last index, or m_LastOffset when that index has no entry.
        mTotalHeight = (((numOfItem * 1.0f / numOfColumn) * ItemWidth)) + (offset);
        // The bar's size is the visible fraction of the content, kept at 0.05 or more so a long
        // list still has a grabbable thumb.
        verticalScrollBar.barSize =  Mathf.Max(scrollViewWidget.height /mTotalHeight,0.05f); 

        // This is the inverse of UpdateUIPanelTransformBasedOnScrollBarPosition; for example,
        // content 640 px tall in a 300 px view with clipOffset.y = -170 gives a value of 170 / 340
        // = 0.5.
        verticalScrollBar.value = (-uiPanel.clipOffset.y)/(mTotalHeight - (scrollViewWidget.height));

        if (verticalScrollBar.barSize > 0.9999999f)
        {
            verticalScrollBar.gameObject.SetActive(false);
        }
        else
        {
            verticalScrollBar.gameObject.SetActive(true);
        }

        //Position of Topleft
        Vector2 startPosition = uiGridForBrickTexture.transform.localPosition;
        // Sets the grid's origin to half the viewport height, the point from which the tile rects
        // below are measured downward.
        startPosition.y =  scrollViewWidget.height/2;
        uiGridForBrickTexture.transform.localPosition = startPosition;

        int index = 0;
        int endIndex = 0;
        
        // return if numOfItem is zero
        if (numOfItem == 0)
        {
            return;
        }
        offset = 0;
        
        // Each pass estimates the first visible index using the current offset and then reads that
        // index's offset, so the estimate below uses an offset refined twice; when every stored
        // offset is 0, all passes give the same index.
        for (int i = 0; i < 2; i++)
        {
            index = ((int)(-uiPanel.clipOffset.y-offset) / ItemWidth) * numOfColumn;
            index = Mathf.Max(index, 0);
            if (!indexToYOffsetMap.TryGetValue(index, out offset))
            {
                offset = m_LastOffset;
            }
        }
        
        // For example, clipOffset.y = -150 with 64 px tiles gives 2 whole rows scrolled, so with 4
        // columns index = 8; with 5 visible rows, endIndex = 8 + 20 - 1 = 27, then it is capped by
        // the last item and by the pool's reach.
        index = ((int)(-uiPanel.clipOffset.y-offset) / ItemWidth) * numOfColumn;
        index = Mathf.Max(index, 0);
        endIndex = index + totalRowOfScrollView * numOfColumn - 1;
        endIndex = Mathf.Min(new int[] {endIndex, (numOfItem - 1), index+numOfImage-1});
        
        // return if the current range remains unchanged.
        if ((prevStartIndex == index) && (prevEndIndex == endIndex))
        {
            return;
        }

        prevStartIndex = index;
        prevEndIndex = endIndex;
        // Slot j holds item firstIndexInsideScrollView + j, which makes item k always shown by
        // slot k % numOfImage, so tiles keep their items while the list scrolls within a pool
        // length. For example, with 28 tiles and index 40, the base is 28.
        int firstIndexInsideScrollView = (index / numOfImage) * numOfImage;

        int rightPositionInWindow = 4;
        int topPositionInWindow = -4;
        
        List<Transform> prevChildListOfGrid = ChildListOfGridForBrickTexture;
        for (int j = numOfImage - 1; j >= 0; j--)
        {
            UITexture prevTrans = prevChildListOfGrid[j].GetComponent<UITexture>();
            IBrickTexture brickTexture = prevTrans.GetComponent<IBrickTexture>();
            int row = 0;
            int column = 0;
            int indexInDic = firstIndexInsideScrollView + j;
            // Items more than a row outside the window are moved one pool length toward it, if
            // that item exists. With index 40 and 4 columns, slot 0's item 28 lies below 36 and
            // becomes item 56 when 56 < numOfItem.
            if ((indexInDic < (index-numOfColumn))&&(indexInDic+numOfImage<numOfItem))
            {
                indexInDic += numOfImage;
            }
            else if ((indexInDic> (endIndex+ numOfColumn))&&(indexInDic-numOfImage>=0) )
            {
                indexInDic -= numOfImage;
            }
            row = indexInDic/numOfColumn; 
            column = indexInDic%numOfColumn;
            if (indexToYOffsetMap.TryGetValue(indexInDic,out offset))
            {
                topPositionInWindow = -offset - 4;
            }
            else
            {
                topPositionInWindow = -m_LastOffset - 4;
            }
            BucketItem bucketItem;
            if (indexToBucketItemMap.TryGetValue(indexInDic, out bucketItem))
            {
                prevTrans.gameObject.SetActive(true);
                brickTexture.CurrentPalette = _buildingPalettePanel.BrickPaletteInstance;
                brickTexture.BucketItem = bucketItem;              
            }
            else
            {
                brickTexture.BucketItem = null;
                prevTrans.gameObject.SetActive(false);
            }
            // x = column * W + 4 and y = -(row + 1) * W + top. For example, item 9 in 4 columns at
            // W = 64 is row 2, column 1, giving x = 68 and y = -192 - 4 = -196 when its offset is
            // 0.
            prevTrans.SetRect(column * ItemWidth + rightPositionInWindow, -row * ItemWidth-ItemWidth + topPositionInWindow,
                ItemWidth, ItemWidth);
            if (brickTexture.BucketItem != null)
            {
                // Starts flattening for each shown item's model ahead of rendering;
                // UpdateBrickTextures makes the same call and only renders once it returns true.
                _flatteningService.RequestAndCheckModelFlattening(brickTexture.BucketItem.ModelFileName);
            }
        }
        // Content shorter than the viewport cannot scroll, so the panel is moved back to the top
        // and the bar is shown as full.
        if (mTotalHeight < scrollViewWidget.height)
        {
            uiPanel.clipOffset = Vector2.zero;
            uiPanel.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            verticalScrollBar.barSize = 1.0f;
            verticalScrollBar.value = 0.0f;
        }
        // The scroll view's bounds are recomputed after the tiles have moved.
        uiScrollView.InvalidateBounds();
    }
    
    // delegation. called when mouse haves over this panel
    private void OnScrollViewMove()
    {
        isNeedReposition = true;
    }

    // delegation. called when the side menu was opened/close
    private void UpdateAnchors()
    {
        if ((BuildingPalettePanel.Current == null) || (uiGridForBrickTexture == null))
        {
            return;
        }
        // Moves the grid's origin to the panel's top-left corner, measured from the panel's
        // centre.
        uiGridForBrickTexture.transform.localPosition = new Vector2(-uiPanel.width / 2.0f, uiPanel.height / 2.0f);

        isNeedReposition = true;
    }

    // delegation for mouse move
    private void OnMouseMove(Vector2 delta)
    {
        // Continues only while the right button is held without the left or middle button and no
        // tag filter is set on UICamera.
        if (Input.GetMouseButton(0))
        {
            return;
        }
        if (Input.GetMouseButton(2))
        {
            return;
        }
        if (!Input.GetMouseButton(1))
        {
            return;
        }
        if (UICamera.filterEventNotifyByTag.Count != 0)
        {
            return;
        }
        Collider hitCollider = UICamera.lastHit.collider;
        // Only a pressed tile with an item and existing cached camera info is affected; the drag
        // delta is applied to that info, which later renders reuse.
        if (hitCollider != null && hitCollider.gameObject.GetComponent<UITexture>() != null)
        {
            if (!UICamera.IsPressed(hitCollider.gameObject))
            {
                return;
            }
            BucketItem bucketItem = hitCollider.gameObject.GetComponent<IBrickTexture>().BucketItem;
            
            if (bucketItem == null)
            {
                return;
            }
            CameraControlInfo ccControlInfo;
            if (cameraTransformMap.TryGetValue(bucketItem, out ccControlInfo))
            {
                CameraInfoUtility.UpdateFromMouseDrag(ccControlInfo, delta);
            }
        }
    }
    
    private void getComponents()
    {
        // Every lookup is by a fixed child name, and the scroll bar is found under the parent's
        // overlay panel; GetComponentInParent also checks the panel's own object for the viewport
        // widget.
        uiGridForBrickTexture = transform.Find("Grid").GetComponent<UIGrid>();
        uiPanel = this.transform.GetComponent<UIPanel>();
        scrollViewWidget = uiPanel.GetComponentInParent<UIWidget>();
        uiScrollView = this.transform.GetComponent<UIScrollView>();
        verticalScrollBar = this.transform.parent.Find("OverlayPanelForScrollBar").Find("Scrollbar").GetComponent<UIScrollBar>();
        uiDescriptionArea = transform.Find("DescriptionArea").GetComponent<UIWidget>();
        uiDescription = uiDescriptionArea.transform.Find("Description").GetComponent<UILabel>();
        uiDescription_title = uiDescriptionArea.transform.Find("Title").GetComponent<UILabel>();
        uiDescription_icon = uiDescriptionArea.transform.Find("Icon").GetComponent<UISprite>();
        // Only the standalone Windows player halves the scroll wheel step.
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            uiScrollView.scrollWheelFactor = 0.5f;
        }
    }
    private void initEventHanlder()
    {
        UICamera.onMouseMove += OnMouseMove;
        this.GetComponent<UIScrollView>().onMomentumMove += OnScrollViewMove;
        _buildingPalettePanel.onSearchKeywordChanged += OnSearchKeywordChanged;
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteTextureWidth += OnItemSizeChanged;
        Preferences.Instance.Appearance.OutlineEdge.ValueChanged += HandleOutlineEdgeChanged;
        Preferences.Instance.Appearance.RenderingQuality.ValueChanged += HandleRenderingQualityChanged;
        Preferences.Instance.LayoutInfo.onBuildingPalettePanelExpandingStateChanged +=
            OnBuildingPaletteSizeChanged;
        BuildingPalettePanel.onChangedPanelSize += OnBuildingPaletteSizeChanged;
        EventDelegate.Add(verticalScrollBar.onChange, UpdateUIPanelTransformBasedOnScrollBarPosition);
    
        // noSearchResult contains a [url] tag; a click acts only when it lands on link text,
        // collapsing the suggested widget when that is assigned or otherwise selecting tab 1.
        uiDescription.GetComponent<UIEventListener>().onClick += (GameObject obj) => {
            if (!string.IsNullOrEmpty(uiDescription.GetUrlAtPosition(UICamera.lastWorldPosition)))
            {
                if (Suggested_CollabsableWidget != null)
                {
                    Suggested_CollabsableWidget.OnClickCollapseButton(null);
                }
                else if (Suggested_TabControl != null)
                {
                    Suggested_TabControl.SetActiveTab(1, true);
                }
            }
        };
    }
    /// <summary>
    /// Uses integer division: a 300 px wide viewport with 64 px tiles gives 4 columns, and a
    /// viewport narrower than one tile still gives 1.
    /// </summary>
    private int getNumOfColumn()
    {
        int numOfColumn = (scrollViewWidget.width)/ItemWidth;
        if (numOfColumn < 1)
        {
            numOfColumn = 1;
        }
        return numOfColumn;
    }
    #endregion
    void Start()
    {
        // _buildingPalettePanel must be resolved, and getComponents must run, before
        // initEventHanlder, which subscribes to the panel's keyword event and uses the scroll bar
        // and description label.
        _buildingPalettePanel = BuildingPalettePanel_Mono.GetComponent<IBuildingPalettePanel>();
       
        
        cameraTransformMap = new Dictionary<BucketItem, CameraControlInfo>();
        texture2dList = new List<Texture2D>();
        getComponents();
        initEventHanlder();
        mItemWidth = Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth;
        // Unity calls OnEnable before Start, so the thread normally exists by now; the null check
        // keeps a single search thread.
        if (threadForSearch == null)
        {
            threadForSearch = new Thread(threadWorkForSearch);
            threadForSearch.Start();
        }
    }

    void OnEnable()
    {
        if (threadForSearch == null)
        {
            threadForSearch = new Thread(threadWorkForSearch);
            threadForSearch.Start();
        }
        mItemWidth = Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth;
    }

    void OnDisable()
    {
        try
        {
            if (threadForSearch != null)
            {
                // The search loop never exits on its own, so disabling the panel stops it and
                // OnEnable starts a new one.
                threadForSearch.Abort();
            }
            threadForSearch = null;
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// The next Update re-syncs the panel to the scroll bar, refreshes the description and grid
    /// anchors, and then lays out again.
    /// </summary>
    public void OnBuildingPaletteSizeChanged()
    {
        m_isNeedUpdateBuildingPaletteSizeChanged = true;
        isNeedReposition = true;
    }

    private void HandleOutlineEdgeChanged(bool prevValue, bool newValue)
    {
        ResetThumbnailsCameraInfo();
    }

    private void HandleRenderingQualityChanged(int prevValue, int newValue)
    {
        ResetThumbnailsCameraInfo();
    }

    /// <summary>
    /// Marks each cached camera info as changed so that UpdateBrickTextures re-renders those
    /// thumbnails under the new setting while keeping their camera state.
    /// </summary>
    private void ResetThumbnailsCameraInfo()
    {
        var cameraControlInfoList = cameraTransformMap.Values;
        foreach (var item in cameraControlInfoList)
        {
            item.IsChanged = true;
        }
    }
    // delegation
    private void OnItemSizeChanged()
    {
        // A new width needs the tiles and textures rebuilt, so the next Update takes the reinit
        // path, which also requests a relayout.
        mItemWidth = Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth;
        isNeedReInit = true;
    }

    // delegation
    private void OnBucketUpdated()
    {
        isNeedReposition = true;
    }

    // delegation
    void OnSearchKeywordChanged()
    {
        // Records the time of the change for the search thread's 200 ms wait; each further change
        // restarts that wait.
        prevSearchTime = sw.ElapsedMilliseconds;
        mIsNeedtoUpdateSearch = true;
    }
    /// <summary>
    /// While no search is pending it sleeps 50 ms per check; once a search is pending and 200 ms
    /// have passed since the last keyword change, it reloads the candidate bucket for the current
    /// keyword and calls NotifyOnChanged on it.
    /// </summary>
    void threadWorkForSearch()
    {
        while (true)
        {
            if (!mIsNeedtoUpdateSearch)
            {
                Thread.Sleep(50);
            }
            else
            {
                if (sw.ElapsedMilliseconds - prevSearchTime >= 200)
                {
                    // Until Update binds candidatesBucket, the request stays pending.
                    if (candidatesBucket != null)
                    {
                        try
                        {
                            // The flag is cleared before the query, so a keyword change during the
                            // query schedules another pass.
                            mIsNeedtoUpdateSearch = false;
                            candidatesBucket.getBucketItemList(_buildingPalettePanel.SearchKeyword);
                            candidatesBucket.NotifyOnChanged();
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
            }
        }

    }
    // delegation
    void OnSearchResultChanged()
    {
        // Sets flags only; the next Update lays out again and then moves the scroll bar back to
        // the top.
        isNeedReposition = true;
        isNeedResetScrollPos = true;
    }
    // Resize every textures
    void resizeTexture()
    {
        // Rebuilds every pool tile at the current ItemWidth without changing the pool size: old
        // textures are destroyed, and each tile gets updated widget size, collider and Desc
        // visibility plus a new blank texture, so texture2dList[i] stays paired with child i.
        foreach (var prevTexture in texture2dList)
        {
            Destroy(prevTexture);
        }
        texture2dList.Clear();
        List<Transform> prevChildList = ChildListOfGridForBrickTexture;
        for (int i = 0; i < numOfImage; i++)
        {
            var prevUITexture = prevChildList[i].GetComponent<UITexture>();
            if (ItemWidth < 96)
            {
                prevUITexture.transform.Find("Desc").gameObject.SetActive(false);
            }
            else
            {
                prevUITexture.transform.Find("Desc").gameObject.SetActive(true);
            }
            UIWidget prevUIWidget = prevUITexture.GetComponent<UIWidget>();
            prevUIWidget.width = ItemWidth;
            prevUIWidget.height = ItemWidth;
            prevUITexture.GetComponent<IBrickTexture>().UpdateSize();
            prevUIWidget.ResizeCollider();
            // Clearing mainTexture keeps an image of the old size from showing until the tile
            // renders again.
            prevUITexture.mainTexture = null;
            texture2dList.Add(new Texture2D(ItemWidth, ItemWidth));
        }
    }

    
    void UpdateDescriptionAndLayout()
    {

        bool isDescActive = false;
        // if numOfItem is 0, show noSearchResult text
        if (numOfItem == 0)
        {
            uiDescription_title.text = "";
            uiDescription.text = noSearchResult;
            uiDescription_icon.spriteName = "transparent";
            uiDescriptionArea.UpdateAnchors();
            isDescActive = true;
        }

        // disable or not
        uiDescriptionArea.gameObject.SetActive(isDescActive);
    }
    void Update()
    {
        // Nothing runs, rendering included, until the color library reports it has loaded.
        if (!_colorLibrary.IsLoaded)
            return;
        
        // The candidate bucket is bound on the first frame after loading, and its change event
        // then requests relayouts.
        if (candidatesBucket == null)
        {
            candidatesBucket = _replaceManager.Suggested.RootBucket;
            candidatesBucket.onChange += OnBucketUpdated;
        }

        // When PrepareSuggestedForSelectedParts returns true, an empty search is run on the search
        // box.
        if (_replaceManager.PrepareSuggestedForSelectedParts())
        {
            SearchBox.Current.Search("");
        }

        // reinitialize
        if (isNeedReInit)
        {
            // Reinit runs before the relayout block because it resizes the tiles and sets
            // isNeedReposition, so both happen in the same frame; scroll goes to the top and
            // camera infos are flagged so every thumbnail re-renders at the new size.
            isNeedReInit = false;
            resizeTexture();
            uiPanel.clipOffset = Vector2.zero;
            uiPanel.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            verticalScrollBar.barSize = 1.0f;
            verticalScrollBar.value = 0.0f;

            var ccControlInfoList = cameraTransformMap.Values;
            foreach (var item in ccControlInfoList)
            {
                if (item != null)
                {
                    item.IsChanged = true;
                }
            }

            if ((candidatesBucket != null) && candidatesBucket.IsLoaded)
            {
                candidatesBucket.onChange += OnBucketUpdated;
                uiPanel.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                uiPanel.clipOffset = new Vector2(0, 0);
            }
            isNeedReposition = true;
        }

        // This refresh also sets isNeedReposition, so the relayout below runs in the same frame.
        if (m_isNeedUpdateBuildingPaletteSizeChanged)
        {
            m_isNeedUpdateBuildingPaletteSizeChanged = false;
            UpdateUIPanelTransformBasedOnScrollBarPosition();
            UpdateDescriptionAndLayout();
            uiGridForBrickTexture.GetComponent<UIWidget>().UpdateAnchors();
        }
        
        // reposition
        if (isNeedReposition)
        {
            isNeedReposition = false;
            // The order matters: the item map sets numOfItem, prepareTextures sizes the pool from
            // it, and repositionTextures needs both.
            prepareBucketItemMap();
            prepareTextures();
            repositionTextures();
                   // check description text
            UpdateDescriptionAndLayout();
        }

        // This runs after the relayout so the top position applies to the new content; the flag
        // starts true, so the first frame also opens at the top.
        if (isNeedResetScrollPos)
        {
            isNeedResetScrollPos = false;
            verticalScrollBar.value = 0.0f;
        }
        // Called every frame, but a tile renders only when its state calls for it.
        UpdateBrickTextures();
    }

    void UpdateBrickTextures()
    {
        GameObject prevChild = null;
        UITexture prevTexture;
        BucketItem bucketItem;
        CameraControlInfo ccControlInfo = null;
        IBrickTexture prevBrickTexture;
        // for each GridChildren
        Texture2D newTexture;
        var prevChildList = ChildListOfGridForBrickTexture;
        var doInvalidateLayerMask = true;
        for (int i = 0; i < numOfImage; i++)
        {
            ccControlInfo = null;
            prevChild = prevChildList[i].gameObject;
            prevBrickTexture = prevChild.GetComponent<IBrickTexture>();
            prevTexture = prevChild.GetComponent<UITexture>();
            bucketItem = prevBrickTexture.BucketItem;
            if (bucketItem == null)
            {
                prevTexture.mainTexture = null;
                continue;
            }

            cameraTransformMap.TryGetValue(bucketItem, out ccControlInfo);
            // A tile renders when its item has no cached camera info, its info is flagged as
            // changed, or the tile asks for a redraw.
            if ((ccControlInfo == null) || ccControlInfo.IsChanged || prevBrickTexture.IsNeedReDraw)
            {
                // Until the model is flattened the tile shows the loading texture; nothing is
                // cached, so the same condition retries on the next frame.
                if(!_flatteningService.RequestAndCheckModelFlattening(bucketItem.ModelFileName))
                {
                    prevTexture.mainTexture = defaultTextureForLoading;
                    continue;
                }
                newTexture = texture2dList[i];
                var part = new LDrawPart();
                part.PartName = bucketItem.ModelFileName;
                // Items carrying the main color code are drawn in the building palette's current
                // color.
                if (bucketItem.ColorCode == (int) LDrawColorCode.MainColor)
                {
                    part.ColorCode = _buildingPaletteService.BuildingPaletteColor.Value.LDrawColorCode;
                }
                else
                {
                    part.ColorCode = bucketItem.ColorCode;
                }
                part.Model = ModelLibrary.Instance.GetModelForFileName(bucketItem.ModelFileName);
                
                // A first render stores the camera info it returns, and later renders reuse the
                // cached instance so drag and camera state persist.
                if (ccControlInfo == null)
                {
                    cameraTransformMap[bucketItem] =  RenderTextureWorld.Current.RenderPartToTextureInWorld(part, ccControlInfo, newTexture,doInvalidateLayerMask);
                }
                else
                {
                    // do not create a new instance of camera info.
                    RenderTextureWorld.Current.RenderPartToTextureInWorld(part, ccControlInfo, newTexture,doInvalidateLayerMask);
                }
                
                
                prevTexture.mainTexture = newTexture;
                prevChild.name = bucketItem.ModelFileName;
                prevBrickTexture.CurrentPalette = _buildingPalettePanel.BrickPaletteInstance;
                prevBrickTexture.BucketItem = bucketItem;
                prevBrickTexture.IsNeedReDraw = false;
                // Only the first render in a frame passes true for doInvalidateLayerMask.
                doInvalidateLayerMask = false;
            }
        }
    }

    void UpdateUIPanelTransformBasedOnScrollBarPosition()
    {
        // For example, content 640 px tall in a 300 px view at a value of 0.5 gives clipOffset.y =
        // -170, and the panel moves up by 170 so that clip region and content shift together.
        uiPanel.clipOffset = new Vector2(0, -verticalScrollBar.value * (mTotalHeight - (scrollViewWidget.height)));
        uiPanel.transform.localPosition = new Vector3(0.0f, -uiPanel.clipOffset.y, 0.0f);
        isNeedReposition = true;
    }

    // public methods
    public void ReDraw()
    {
        // Dropping every cached camera info makes each shown tile render again with new camera
        // info, discarding earlier drags.
        cameraTransformMap.Clear();
    }

    public void OnDestroy()
    {
        if (_buildingPalettePanel != null)
        {
            _buildingPalettePanel.onSearchKeywordChanged -= OnSearchKeywordChanged;
        }
        UICamera.onMouseMove -= OnMouseMove;
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteTextureWidth -= OnItemSizeChanged;
        Preferences.Instance.Appearance.OutlineEdge.ValueChanged -= HandleOutlineEdgeChanged;
        Preferences.Instance.Appearance.RenderingQuality.ValueChanged -= HandleRenderingQualityChanged;
        Preferences.Instance.LayoutInfo.onBuildingPalettePanelExpandingStateChanged -=
            OnBuildingPaletteSizeChanged;
        BuildingPalettePanel.onChangedPanelSize -= OnBuildingPaletteSizeChanged;
        if (candidatesBucket != null)
        {
            candidatesBucket.onChange -= OnBucketUpdated;
        }
        if (threadForSearch != null)
        {
            threadForSearch.Abort();
            threadForSearch = null;
        }
    }

    /// <summary>
    /// Zenject supplies these services; Update, rendering and the search thread read the fields set
    /// here.
    /// </summary>
    [Inject]
    public void Init(ReplaceManager replaceManager, IBuildingPaletteService buildingPaletteService, BrickTexture_Replace_Factory brickTextureReplaceFactory, IColorLibrary colorLibrary, Services.LDraw.IAsyncLDrawModelFlatteningService flatteningService)
    {
        _replaceManager = replaceManager;
        _buildingPaletteService = buildingPaletteService;
        _brickTextureReplaceFactory = brickTextureReplaceFactory;
        _colorLibrary = colorLibrary;
        _flatteningService = flatteningService;
    }
    #region --- Private variables ---
    private int mItemWidth = 64;
    /// <summary>
    /// Maps a padded grid index to its candidate; indices past the last item have no entry, which
    /// hides their tiles.
    /// </summary>
    private Dictionary<int,BucketItem> indexToBucketItemMap = new Dictionary<int, BucketItem>();
    /// <summary>
    /// Maps a grid index to an extra vertical offset in pixels for that tile's row;
    /// prepareBucketItemMap writes 0 for each item.
    /// </summary>
    private Dictionary<int, int> indexToYOffsetMap = new Dictionary<int, int>();

    private BrickPalette _brickPaletteInstance;
    private List<Transform> m_childListForBrickTexture;
    private List<Texture2D> texture2dList;
    private bool isNeedReposition = true;
    private bool isNeedReInit = true;
    private bool isNeedResetScrollPos = true;
    private IBuildingPalettePanel _buildingPalettePanel;
    /// <summary>
    /// Set when tiles are added or destroyed, so that ChildListOfGridForBrickTexture re-reads the
    /// grid's children.
    /// </summary>
    private bool isNeedToUpdateChildOfGridForBrickTexture = false;
// Save bucketItem and Ccontrol infomation Map Here.
    private Dictionary<BucketItem, CameraControlInfo> cameraTransformMap;
    [SerializeField] [Tooltip("Prefab for Texture Brick Replace")]
    private GameObject _texturePrefab;
    public Texture2D defaultTextureForLoading;
    private Bucket candidatesBucket;
    /// <summary>
    /// Shared with the search thread, which compares its elapsed time with prevSearchTime.
    /// </summary>
    private readonly Stopwatch sw = Stopwatch.StartNew();
    private long prevSearchTime = 0;
    private Thread threadForSearch;
    
    private int m_LastOffset = 0;

    /// <summary>
    /// Item count padded up to a full last row.
    /// </summary>
    private int numOfItem = 0;
    /// <summary>
    /// Tile pool size, at most numOfItem.
    /// </summary>
    private int numOfImage = 0;
    /// <summary>
    /// The range of the last layout; -1 forces the next layout to run.
    /// </summary>
    private int prevStartIndex = -1;
    private int prevEndIndex = -1;


    /// <summary>
    /// Set on the main thread when the keyword changes and cleared by the search thread.
    /// </summary>
    private bool mIsNeedtoUpdateSearch;
    private float mTotalHeight;

    private bool m_isNeedUpdateBuildingPaletteSizeChanged = false;

    public UnityEngine.MonoBehaviour BuildingPalettePanel_Mono;

    /// <summary>
    /// The [url] tag marks the link text that the description label's click handler checks for.
    /// </summary>
    private string noSearchResult = "There are no candidates that match your search. " +
                                    "Want to [url=1][42C0FB]find a replacement from the all parts palette?[-][/url]";
    public CollapsableWidget Suggested_CollabsableWidget;
    public SBTabControl Suggested_TabControl;

    private UILabel uiDescription;
    private UISprite uiDescription_icon;
    private UILabel uiDescription_title;
    private UIWidget uiDescriptionArea;
    private UIGrid uiGridForBrickTexture;
    private UIPanel uiPanel;
    private UIScrollView uiScrollView;
    private UIScrollBar verticalScrollBar;
    private ReplaceManager _replaceManager;
    private UIWidget scrollViewWidget;
    private IBuildingPaletteService _buildingPaletteService;
    private BrickTexture_Replace_Factory _brickTextureReplaceFactory;
    private IColorLibrary _colorLibrary;
    private Services.LDraw.IAsyncLDrawModelFlatteningService _flatteningService;
    #endregion

}
