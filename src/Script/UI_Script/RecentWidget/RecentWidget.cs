/*
 * Shows recently used bricks as a draggable, resizable grid of rendered thumbnails, and stores its
 * position and size in the recent-widget preferences. Zenject supplies services through Init.
 * Awake parents and places the widget, and Start hooks events and fits it to the screen. Update
 * then works through a chain of dirty flags. A panel size change runs ReConfigTexture, which adds
 * or removes grid cells and textures. A new cell count or a palette change runs UpdateList, which
 * assigns bucket items to cells. RenderList draws the thumbnails and is repeated each frame until
 * no model is still waiting for flattening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.Supports;
using Services.LDraw;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.DataModel.Preferences.Data;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.RecentWidget
{
    public class RecentWidget : MonoBehaviour
    {
        /// <summary>
        /// Side length in pixels of each square cell and its texture. It is also the divisor that
        /// gives the number of cells per row and per column.
        /// </summary>
        private const int k_itemWidth = 80;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it refers to the live widget only while one
        /// exists.
        /// </summary>
        public static RecentWidget Current;
        private BrickTexture_Recent_Factory _brickTextureRecentFactory;


        [SerializeField] private UIEventListener _closeListener;

        [SerializeField] private UIPanel _containerPanel;

        [SerializeField] private UIDragObject _dragObject;


        [SerializeField] private UIGrid _grid;
        /// <summary>
        /// Starts true so that the first Update builds the grid.
        /// </summary>
        private bool _isNeedReConfigTexture = true;
        [SerializeField] private UIWidget _mainWidget;

        private IModelLibrary _modelLibrary;
        private bool m_isNeedRenderList = true;
        private bool m_isNeedUpdateList = true;
        private int _numberOfItemsPerColumn;
        private int _numberOfItemsPerRow;
        /// <summary>
        /// Number of grid cells, and of textures in _texture2dList, that currently exist. It starts
        /// at 0.
        /// </summary>
        private int _numOfItem;
        private PaletteDataBase _paletteDataBase;
        private Preferences _preferences;
        private IRecentWidgetPreferences _recentWidgetPreferences;
        private IBuildingPaletteService _buildingPaletteService;
        private IAsyncLDrawModelFlatteningService _flatteningService;
        [SerializeField] private UIDragResize _resizeCorner;
        [SerializeField] private UIDragResize _resizeHorizontal;
        [SerializeField] private UIDragResize _resizeVertical;
        /// <summary>
        /// One texture per grid cell, at the same index as the cell's position in the grid's child
        /// list.
        /// </summary>
        private List<Texture2D> _texture2dList;
        [SerializeField] private GameObject _texturePrefab;

        /// <summary>
        /// When set, the next RenderList pass redraws every cell that has an item, whatever its
        /// IsNeedReDraw value.
        /// </summary>
        private bool m_isNeedReRenderList;

        /// <summary>
        /// Panel size seen at the last Update, truncated to int. Only a whole-pixel change sets
        /// _isNeedReConfigTexture.
        /// </summary>
        private int m_PrevPanelWidth;
        private int m_PrevPanelHeight;

        private void Awake()
        {
            // Needs at least one UIRoot in UIRoot.list. Resetting localScale undoes any scale
            // change caused by reparenting.
            transform.SetParent(UIRoot.list[0].transform);
            transform.localScale = Vector3.one;

            // Reads _recentWidgetPreferences, so Init must have run before Awake.
            InitComponents();

            Current = this;
        }

        private void InitComponents()
        {
            // Data equal to DefaultData means no placement has been saved. In that case the widget
            // is placed at the top left, 190 pixels from the top on the Windows player and 160
            // elsewhere. Example on Windows with a 1920x1080 screen and a 300x400 widget: x = -960
            // + 150 = -810 and y = 540 - 190 - 200 = 150.
            if (_recentWidgetPreferences.Data.Equals(_recentWidgetPreferences.DefaultData))
            {
                if (Application.platform == RuntimePlatform.WindowsPlayer)
                    transform.localPosition = new Vector3(-Screen.width / 2 + _recentWidgetPreferences.Width.Value / 2,
                        Screen.height / 2 - 190 - _recentWidgetPreferences.Height.Value / 2, 0);
                else
                    transform.localPosition = new Vector3(-Screen.width / 2 + _recentWidgetPreferences.Width.Value / 2,
                        Screen.height / 2 - 160 - _recentWidgetPreferences.Height.Value / 2, 0);
            }
            else
            {
                transform.localPosition = new Vector3(_recentWidgetPreferences.PosX.Value, _recentWidgetPreferences.PosY.Value, 0);
            }

            // Clamps the size to at least 100x140, so a stored width of 50 opens as 100.
            _mainWidget.width = Mathf.Max(_recentWidgetPreferences.Width.Value, 100);
            _mainWidget.height = Mathf.Max(_recentWidgetPreferences.Height.Value, 140);
            _recentWidgetPreferences.IsHidden.Value = false;

            // Writes the clamped size and position back to preferences right away.
            SavePosition();
        }

        private void ReConfigTexture()
        {
            // Example: a panel 250 wide holds floor(250 / 80) = 3 cells per row. Each count has a
            // minimum of 1.
            _numberOfItemsPerRow = Mathf.Max(Mathf.FloorToInt(_containerPanel.width / k_itemWidth), 1);
            _grid.maxPerLine = _numberOfItemsPerRow;

            _numberOfItemsPerColumn = Mathf.Max(Mathf.FloorToInt(_containerPanel.height / k_itemWidth), 1);

            var numNewItem = _numberOfItemsPerRow * _numberOfItemsPerColumn;
            // If the cell count has not changed, nothing is rebuilt, although maxPerLine has
            // already been updated.
            if (_numOfItem == numNewItem) return;

            m_isNeedUpdateList = true;

            if (_numOfItem > numNewItem)
            {
                // Each pass removes the element at numNewItem, because every removal shifts the
                // later ones down. The loop runs _numOfItem - numNewItem times. DestroyImmediate
                // takes the child out of the grid at once, so the next GetChild(numNewItem)
                // returns the following cell.
                for (var i = numNewItem; i < _numOfItem; i++)
                {
                    Destroy(_texture2dList[numNewItem]);
                    _texture2dList.RemoveAt(numNewItem);
                    DestroyImmediate(_grid.GetChild(numNewItem).gameObject);
                }
            }
            else
            {
                for (var i = _numOfItem; i < numNewItem; i++)
                {
                    // Each new cell is named after its index and sized k_itemWidth square. Its
                    // texture is appended in the same order, which keeps the indexes of cells and
                    // textures aligned.
                    var newGameObject = _brickTextureRecentFactory.Create(_texturePrefab).gameObject;
                    newGameObject.transform.SetParent(_grid.transform);
                    newGameObject.name = i.ToString();

                    var newTexture = newGameObject.GetComponent<UITexture>();
                    // The cell stays blank until RenderList draws into it.
                    newTexture.mainTexture = null;

                    newGameObject.transform.localScale = Vector3.one;
                    newGameObject.transform.position = Vector3.zero;
                    newTexture.depth = 1;

                    var newTextureWidget = newTexture.GetComponent<UIWidget>();
                    newTextureWidget.width = k_itemWidth;
                    newTextureWidget.height = k_itemWidth;
                    newTextureWidget.BroadcastMessage("UpdateAnchors");

                    _texture2dList.Add(new Texture2D(k_itemWidth, k_itemWidth));
                }
            }

            // Lays the cells out again with the new maxPerLine. _numOfItem is updated last because
            // the loops above need the old count.
            _grid.Reposition();
            _numOfItem = numNewItem;
        }

        private void UpdateList()
        {
            // Assigns recent items to cells in list order, up to whichever is smaller: the list
            // length or the cell count.
            var bricklist = _paletteDataBase.Recent.AllBucketItemList;
            var gridChilds = _grid.GetChildList();

            for (var i = 0; i < bricklist.Count && i < _numOfItem; i++)
                gridChilds[i].GetComponent<BrickTexture_Recent>().BucketItem = bricklist[i];
        }

        /// <summary>
        ///     Rerender list
        /// </summary>
        private bool RenderList()
        {
            // Returns true only when no item had to wait for model flattening. Update calls it
            // again every frame until it does.
            GameObject _goTemp = null;
            UITexture uiTextureTemp;
            BucketItem bucketItem;
            BrickTexture_Recent brickTexture_Recent;
            DragDropBrick dragDropBrick;
            Texture2D texture2d;

            var gridChild = _grid.GetChildList();

            var isRenderedItemAll = true;
            for (var i = 0; i < _numOfItem; i++)
            {
                _goTemp = gridChild[i].gameObject;
                brickTexture_Recent = _goTemp.GetComponent<BrickTexture_Recent>();
                uiTextureTemp = _goTemp.GetComponent<UITexture>();
                bucketItem = brickTexture_Recent.BucketItem;
                dragDropBrick = _goTemp.GetComponent<DragDropBrick>();
                texture2d = _texture2dList[i];

                // A cell without an item shows no image and carries nothing to drag.
                if (bucketItem == null)
                {
                    uiTextureTemp.mainTexture = null;
                    dragDropBrick.BucketItem = null;
                }
                else if (brickTexture_Recent.IsNeedReDraw || m_isNeedReRenderList)
                {
                    // The drag item is cleared first, so the cell cannot be dragged while its
                    // thumbnail is pending.
                    dragDropBrick.BucketItem = null;

                    // If flattening is not finished, the cell is skipped and the pass is marked
                    // incomplete.
                    if (!_flatteningService.RequestAndCheckModelFlattening(bucketItem.ModelFileName))
                    {
                        isRenderedItemAll = false;
                        continue;
                    }

                    if (dragDropBrick.BucketItem == null)
                    {
                        var partInfo = new LDrawPart();
                        partInfo.PartName = bucketItem.ModelFileName;
                        // An item with ColorCode 16 is drawn in the building palette's LDraw
                        // colour. Any other code is used as it is.
                        if (bucketItem.ColorCode == 16)
                            partInfo.ColorCode = _buildingPaletteService.BuildingPaletteColor.Value.LDrawColorCode;
                        else
                            partInfo.ColorCode = bucketItem.ColorCode;

                        partInfo.Model = _modelLibrary.GetModelForFileName(bucketItem.ModelFileName);
                        // Draws into this cell's texture from _texture2dList, which the cell then
                        // shows.
                        RenderTextureWorld.Current.RenderPartToTextureInWorld(partInfo, null, texture2d, true, false, 1.2f);
                    }

                    // Once drawn, the cell shows the texture, takes the model file name as its
                    // name and becomes draggable again.
                    uiTextureTemp.mainTexture = texture2d;
                    _goTemp.name = bucketItem.ModelFileName;
                    dragDropBrick.BucketItem = bucketItem;
                    brickTexture_Recent.BucketItem = bucketItem;
                    brickTexture_Recent.IsNeedReDraw = false;
                }
            }

            // A forced redraw applies to a single pass only.
            m_isNeedReRenderList = false;

            return isRenderedItemAll;
        }

        private void Update()
        {
            if (m_PrevPanelWidth != (int)_containerPanel.width || m_PrevPanelHeight != (int) _containerPanel.height)
            {
                m_PrevPanelWidth = (int) _containerPanel.width;
                m_PrevPanelHeight = (int) _containerPanel.height;
                _isNeedReConfigTexture = true;
            }

            if (_isNeedReConfigTexture)
            {
                _isNeedReConfigTexture = false;
                // The limits keep the bottom and right edges on screen. Example: screen 1080 high,
                // widget at y = 150 and 400 high gives maxHeight = 540 + 150 + 200 = 890, the
                // distance from the widget's top edge to the bottom of the screen.
                var dragResizes = GetComponentsInChildren<UIDragResize>();
                for (var i = 0; i < dragResizes.Length; i++)
                {
                    dragResizes[i].maxHeight =
                        (int) (Screen.height / 2 + transform.localPosition.y + GetComponent<UIWidget>().height / 2);
                    dragResizes[i].maxWidth =
                        (int) (Screen.width / 2 - transform.localPosition.x + GetComponent<UIWidget>().width / 2);
                }

                // May set m_isNeedUpdateList, which the next block handles in the same frame.
                ReConfigTexture();
            }

            if (m_isNeedUpdateList)
            {
                m_isNeedUpdateList = false;
                // New item assignments always lead to a render pass.
                UpdateList();
                m_isNeedRenderList = true;
            }

            if (m_isNeedRenderList)
                if (RenderList())
                    m_isNeedRenderList = false;
        }

        private void HandleRecentPaletteChanged()
        {
            // A palette change only reassigns items. Rendering follows through the update flag.
            m_isNeedUpdateList = true;
        }

        private void HandleOutlineEdgeChanged(bool prevValue, bool newValue)
        {
            // Outline and quality changes alter how thumbnails look, so every cell is redrawn.
            m_isNeedReRenderList = true;
            m_isNeedRenderList = true;
        }

        private void HandleRenderQualityChanged(int prevValue, int newValue)
        {
            m_isNeedReRenderList = true;
            m_isNeedRenderList = true;
        }

        private void HandleScreenSizeChanged()
        {
            // First shrinks the widget to fit the screen, then shifts it back inside.
            var newWidth = Mathf.Min(Screen.width, _mainWidget.width);
            var newHeight = Mathf.Min(Screen.height, _mainWidget.height);

            _mainWidget.width = newWidth;
            _mainWidget.height = newHeight;

            var offsetX = 0;
            var offsetY = 0;

            var pos = transform.localPosition;

            // Example: screen width 1280, widget width 300 at x = -700. The left edge is at -850,
            // below -640, so offsetX = -640 - (-850) = 210 and the widget moves to x = -490.
            if (pos.x - newWidth / 2 < -Screen.width / 2)
                offsetX = -Screen.width / 2 - (int) (pos.x - newWidth / 2);

            else if (pos.x + newWidth / 2 > Screen.width / 2)
                offsetX = Screen.width / 2 - (int) (pos.x + newWidth / 2);

            if (pos.y - newHeight / 2 < -Screen.height / 2)
                offsetY = -Screen.height / 2 - (int) (pos.y - newHeight / 2);

            else if (pos.y + newHeight / 2 > Screen.height / 2)
                offsetY = Screen.height / 2 - (int) (pos.y + newHeight / 2);

            if (offsetX != 0 || offsetY != 0)
                transform.localPosition += new Vector3(offsetX, offsetY, 0);

            var dragResizes = GetComponentsInChildren<UIDragResize>();
            for (var i = 0; i < dragResizes.Length; i++)
            {
                // Here the resize limits are set to the whole screen.
                dragResizes[i].maxHeight = Screen.height;
                dragResizes[i].maxWidth = Screen.width;
            }

            // transform.Find needs a direct child named Panel.
            transform.Find("Panel").BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        }

        public void Close()
        {
            // Hidden is stored before the object is destroyed, and OnDestroy then removes the
            // preference handlers.
            _recentWidgetPreferences.IsHidden.Value = true;
            Destroy(gameObject);
        }

        private void initEventHandler()
        {
            _closeListener.onClick += delegate { Close(); };

            // Moving and resizing both end in SavePosition, so the stored placement follows every
            // drag.
            _preferences.onScreenSizeChanged += HandleScreenSizeChanged;
            _preferences.Appearance.OutlineEdge.ValueChanged += HandleOutlineEdgeChanged;
            _preferences.Appearance.RenderingQuality.ValueChanged += HandleRenderQualityChanged;

            _paletteDataBase.Recent.onChanged += HandleRecentPaletteChanged;

            _resizeCorner.GetComponent<UIEventListener>().onDragEnd += OnResizeDragEnd;
            _resizeVertical.GetComponent<UIEventListener>().onDragEnd += OnResizeDragEnd;
            _resizeHorizontal.GetComponent<UIEventListener>().onDragEnd += OnResizeDragEnd;
            _dragObject.GetComponent<UIEventListener>().onDragEnd += OnMoveDragEnd;
        }

        /// <summary>
        /// Has no C# callers. It runs when an UpdateAnchors message reaches this object, for
        /// example the broadcast in OnResizeDragEnd. It schedules a grid rebuild for the next
        /// Update.
        /// </summary>
        private void UpdateAnchors()
        {
            _isNeedReConfigTexture = true;
        }

        private void init()
        {
            // Created in Start, so it exists before the first Update calls ReConfigTexture.
            _texture2dList = new List<Texture2D>();

            // Fits the widget to the current screen once at start.
            HandleScreenSizeChanged();
        }

        private void SavePosition()
        {
            // Positions are truncated to int before storing.
            _recentWidgetPreferences.PosX.Value = (int)transform.localPosition.x;
            _recentWidgetPreferences.PosY.Value = (int)transform.localPosition.y;
            _recentWidgetPreferences.Width.Value = transform.GetComponent<UIWidget>().width;
            _recentWidgetPreferences.Height.Value = transform.GetComponent<UIWidget>().height;
        }

        private void OnDestroy()
        {
            // Removes the handlers added to the palette and preferences so they stop calling into
            // the destroyed widget.
            if (_paletteDataBase != null) _paletteDataBase.Recent.onChanged -= HandleRecentPaletteChanged;

            _preferences.onScreenSizeChanged -= HandleScreenSizeChanged;
            _preferences.Appearance.OutlineEdge.ValueChanged -= HandleOutlineEdgeChanged;
            _preferences.Appearance.RenderingQuality.ValueChanged -= HandleRenderQualityChanged;

            Current = null;
        }

        private void Start()
        {
            initEventHandler();
            init();
        }

        private void OnMoveDragEnd(GameObject go)
        {
            SavePosition();
        }

        private void OnResizeDragEnd(GameObject go)
        {
            var widget = GetComponent<UIWidget>();
            // Snaps the widget to whole cells, using the counts from the latest ReConfigTexture.
            // Example: 3 per row and 2 per column give 20 + 240 + 2 = 262 wide and 60 + 160 + 2 =
            // 222 high.
            var scrollBarWidth = 2;
            var oldWidth = widget.width;
            var oldHeight = widget.height;

            var newWidth = 20 + k_itemWidth * _numberOfItemsPerRow + scrollBarWidth;
            var newHeight = 60 + k_itemWidth * _numberOfItemsPerColumn + scrollBarWidth;

            widget.width = newWidth;
            widget.height = newHeight;

            // Shifts the position by the size change scaled by pivotOffset. Example: with pivot x
            // of 0.5 and a width change from 300 to 262, x moves by -19.
            widget.transform.localPosition += new Vector3((newWidth - oldWidth) * widget.pivotOffset.x,
                -(newHeight - oldHeight) * widget.pivotOffset.y);
            widget.BroadcastMessage("UpdateAnchors");

            SavePosition();
        }

        /// <summary>
        /// Zenject method injection. InitComponents reads these fields in Awake, so injection must
        /// come first.
        /// </summary>
        [Inject]
        public void Init(Preferences preferences, BrickTexture_Recent_Factory brickTextureRecentFactory, PaletteDataBase paletteDataBase, IModelLibrary modelLibrary, 
                         IRecentWidgetPreferences recentWidgetPreferences, IBuildingPaletteService buildingPaletteService, IAsyncLDrawModelFlatteningService flatteningService)
        {
            _preferences = preferences;
            _brickTextureRecentFactory = brickTextureRecentFactory;
            _paletteDataBase = paletteDataBase;
            _modelLibrary = modelLibrary;
            _recentWidgetPreferences = recentWidgetPreferences;
            _buildingPaletteService = buildingPaletteService;
            _flatteningService = flatteningService;
        }
    }
}
