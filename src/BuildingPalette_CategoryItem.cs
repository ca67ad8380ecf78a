/*
 * Drives one row of a building-palette tree: a titled, collapsable category whose Flow container
 * holds child rows added through addSubCategory. Instantiate loads the prefab and binds the
 * BrickPalette. The Bucket setter fills the label, with a result count while a search keyword is
 * active, and picks the thumbnail. Start caches the child components, wires the title,
 * favorite-button and popup-list events, then syncs the collapse icon and favorite state. Title
 * clicks go to onClick subscribers, favorite toggles and the popup's delete, hide and restore
 * entries call into the palette, and collapse toggles update the bucket's IsExpanding and ask the
 * parent to re-layout through onUpdateSize.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Script.UI_Script.BuildingPalette;

/// <summary>
/// The BrickPalette must be assigned before Bucket, because the Bucket setter reads
/// LastSearchKeyword and GetSubCategories from it; Instantiate and CopyFrom both keep that order.
/// </summary>
public class BuildingPalette_CategoryItem : MonoBehaviour
{
	
	#region Unity Functions
	void Start()
	{
		// getComponents has to run before the rest of Start, since every later step reads the
		// cached label, icon, flow layout or favorite button. It may already have run once through
		// the Text property if Bucket was set earlier.
		getComponents();
		initEventHandler();
		updateIndicatorSprite();

		// Bucket can still be null here when no caller assigned one, so the favorite check state
		// is synced only when a bucket exists; updateState has its own null check.
		if (Bucket != null) {
			m_favoriteButton.IsChecked = Bucket.IsFavoriteBucket;
		}

		updateState();
	}
	#endregion

	#region Public functions
	public static BuildingPalette_CategoryItem Instantiate(BrickPalette brickPalette)
	{
		// The prefab is loaded by name from a Resources folder. Start has not run yet when this
		// returns, so the caller can still set Bucket, Depth and the handlers first.
		GameObject go = UnityEngine.Object.Instantiate(Resources.Load("BuildingPalette_CategoryItem")) as GameObject;
		BuildingPalette_CategoryItem item = go.GetComponent<BuildingPalette_CategoryItem>();
		item._brickPaletteInstance = brickPalette;
		// The scale and local offset are reset here, and addSubCategory resets them again after
		// re-parenting the row under a Flow.
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		return item;
	}

	/// <summary>
	/// Copies only the palette and the bucket, the palette first because the Bucket setter reads it
	/// to build the label. Depth, sub-category count and handlers are not copied.
	/// </summary>
	public void CopyFrom(BuildingPalette_CategoryItem original)
	{
		_brickPaletteInstance = original._brickPaletteInstance;
		Bucket = original.Bucket;
	}
	#endregion

	#region Private functions
	/// <summary>
	/// Looks up children by fixed paths (Title, Title/Label, Title/CollapseIcon, Container/Flow),
	/// so renaming them in the prefab breaks these lookups. collapsableWidget and flowLayout are
	/// overwritten here even if set in the inspector. m_favoriteGo must already be assigned,
	/// because the favorite button is read from it.
	/// </summary>
	void getComponents()
	{
		_widget = GetComponent<UIWidget>();
		titleTr = transform.Find("Title");
		_titleWidget = titleTr.GetComponent<UIWidget>();
		buttonColor = GetComponent<SBButtonColor>();
		textLabel = titleTr.Find("Label").GetComponent<UILabel>();
		collapseIcon = titleTr.Find("CollapseIcon").GetComponent<UISprite>();
		collapsableWidget = GetComponent<CollapsableWidget>();
		flowLayout = transform.Find("Container").Find("Flow").GetComponent<UIFlow>();
		m_favoriteButton = m_favoriteGo.GetComponent<SBButton>();
	}

	/// <summary>
	/// Handlers assigned with = replace whatever that listener held before: collapse-icon click,
	/// drag start and press. Those added with += keep existing ones: title click and hover,
	/// favorite hover, and the popup events.
	/// </summary>
	void initEventHandler()
	{
		collapseIcon.GetComponent<UIEventListener>().onClick = new UIEventListener.VoidDelegate(OnToggleCollapse);

		UIEventListener listener = titleTr.GetComponent<UIEventListener>();
		listener.onClick += new UIEventListener.VoidDelegate(OnClick);
		// The title and the favorite button both report hover to OnHover. When the pointer moves
		// from one to the other, the row keeps its hover look, because the leave branch ignores a
		// touch that is still on either object.
		listener.onHover += new UIEventListener.BoolDelegate((GameObject obj, bool isOver) => {

			OnHover(isOver);

		});

		// onPress binds to the two-argument OnPress overload, which enables the drag-drop item
		// only while the title is held down.
		listener.onDragStart = new UIEventListener.VoidDelegate(OnDragStart);
		listener.onPress = new UIEventListener.BoolDelegate(OnPress);


		// The favorite button flips its own check state and writes it to the bucket. It then adds
		// the bucket to, or removes it from, the palette's favorites for the current
		// BuildingPaletteMode. mBucket and Bucket refer to the same field.
		EventDelegate.Add(m_favoriteButton.onClick, () => {
			m_favoriteButton.IsChecked = !m_favoriteButton.IsChecked;
			Bucket.IsFavoriteBucket = m_favoriteButton.IsChecked;
			if (Bucket.IsFavoriteBucket) {
				_brickPaletteInstance.AddToFavorite(mBucket,  Preferences.Instance.BelleMexConfig.BuildingPaletteMode);
			} else {
				_brickPaletteInstance.RemoveFromFavorite(mBucket, Preferences.Instance.BelleMexConfig.BuildingPaletteMode);
			}
		});

		m_favoriteGo.GetComponent<UIEventListener>().onHover += new UIEventListener.BoolDelegate((GameObject obj, bool isOver) => {

			OnHover(isOver);

		});

		// When the popup list is cancelled, the row returns to its normal color unless the pointer
		// is still over the title or the favorite button. && binds tighter than ||, so a null
		// currentTouch always resets. The favorite button stays visible for favorite buckets.
		popupListRoot.onCancel += () => {

			if (UICamera.currentTouch == null || UICamera.currentTouch.current != titleTr.gameObject && UICamera.currentTouch.current != m_favoriteGo) {
				buttonColor.SetState(SBButtonColor.State.Normal, false);
				if (!mBucket.IsFavoriteBucket) {
					m_favoriteGo.SetActive(false);
				}
			}
		};

		popupListRoot.onSelectMenuItem += (SBMenuItem item) => {

			OnHover(false);
			// The three menu labels share one handler. What OnClickDeleleteAll does depends on the
			// kind of palette, not on which of the labels was chosen.
			if (item.OriginalText == "Delete all" || item.OriginalText == "Hide all" || item.OriginalText == "Restore all") {
				OnClickDeleleteAll();
			}
		};
	}

	void OnClickDeleleteAll() {
		Debug.Log("OnClickDeleleteAll");
		// On the main palette the bucket is hidden, and an alert follows unless the user ticked
		// its checkbox before. Whichever way the alert closes, its checkbox value is stored as the
		// new preference.
		if (_brickPaletteInstance.IsTheMainPalette) {
			PaletteDataBase.Instance.HidePartFromMainPalette(_brickPaletteInstance, this.Bucket);

			if (!Preferences.Instance.BelleMexConfig.DontShowAlertOnHidePartFromMainPalette) {
				AlertWindowWithCheckBox alertWindow = AlertWindowWithCheckBox.Instantiate("The selected part has been hidden successfully. \nYou can browse all hidden parts in \"Hidden Parts\" palette and restore", "Alert", "Don't show this again", false);
				alertWindow.onSubmit += (isYes, isChecked) => {
					Preferences.Instance.BelleMexConfig.DontShowAlertOnHidePartFromMainPalette = isChecked;
				};
			}

		} else if(_brickPaletteInstance == PaletteDataBase.Instance.HiddenParts) {
			PaletteDataBase.Instance.RemovePartFromHiddenPalette(_brickPaletteInstance, this.Bucket);
		} 

		// Category palettes stop here. For any other palette, the item removal below follows the
		// hide or restore step above, either at once or after confirmation.
		if (_brickPaletteInstance.IsCategory) 
			return;

		// Holding Shift or Command skips the confirmation dialog and removes at once, the same as
		// confirming with true.
		if (KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCommand) {
			OnSubmit(true, null);
		} else {

			DeleteCancelMessageDialog messageDialog = DeleteCancelMessageDialog.Instantiate();
			messageDialog.Text = "Are you sure you want to remove this part from the palette?";
			messageDialog.GetComponent<UIWidget>().width = messageDialog.GetComponent<UIWidget>().width + 40;
			messageDialog.onSubmit += new DeleteCancelMessageDialog.BoolStringDelegate(OnSubmit);
			// The dialog goes under the object named PanelForOverlay when one exists. Scale and
			// position are reset afterwards because SetParent keeps the world transform by
			// default. The width is widened by 40 over the prefab's width.
			GameObject pnlOverlayObj = GameObject.Find("PanelForOverlay");
			if (pnlOverlayObj != null) {
				messageDialog.transform.SetParent(pnlOverlayObj.transform);
			}
			messageDialog.transform.localScale = Vector3.one;
			messageDialog.transform.localPosition = Vector3.zero;
		}
	}

	/// <summary>
	/// Does nothing when the answer is false. strValue is not read.
	/// </summary>
	void OnSubmit(bool result, string strValue) {
		if (result) {
			// The bucket's items are copied first, so the loop is not affected if RemoveItem
			// changes AllBucketItemList while it runs.
			List<BucketItem> _deletingListToRemove = new List<BucketItem>();
			_deletingListToRemove.AddRange(this.Bucket.AllBucketItemList);
			foreach (BucketItem brickInCategory in _deletingListToRemove) {
				_brickPaletteInstance.RemoveItem(brickInCategory, false, false);
			}
			// Both change notifications are sent once, after every item has been removed.
			_brickPaletteInstance.NotifyChanged();
			_brickPaletteInstance.NotifyCategoryChanged();
		}
	}

	/// <summary>
	/// Passes the bound bucket, which may be null, to the onClick subscribers. With no subscribers
	/// nothing happens.
	/// </summary>
	void OnClick(GameObject obj)
	{
		onClick?.Invoke(Bucket);

	}

	/// <summary>
	/// Entering shows the hover color and, for buckets that are not meta categories, the favorite
	/// button. Leaving is ignored while the popup list is open, so the row stays highlighted under
	/// its menu. Otherwise the normal color returns unless the pointer is on the title or the
	/// favorite button, and the favorite button hides unless the bucket is a favorite.
	/// </summary>
	void OnHover(bool isOver)
	{
		if (isOver) {
			buttonColor.SetState(SBButtonColor.State.Hover, false);
			if (!this.Bucket.IsMetaCategory) {
				m_favoriteGo.SetActive(true);
			}
		} else {
			if (popupListRoot.isOpen) {
				return;
			}
			if (UICamera.currentTouch == null || UICamera.currentTouch.current != titleTr.gameObject && UICamera.currentTouch.current != m_favoriteGo) {
				buttonColor.SetState(SBButtonColor.State.Normal, false);

				if (!mBucket.IsFavoriteBucket) {
					m_favoriteGo.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Makes no change while no bucket is bound. The favorite button is shown only for a favorite
	/// that is not a meta category. Its disabled color copies the pressed color for favorites and
	/// the default color for the rest.
	/// </summary>
	void updateState()
	{
		if (this.Bucket == null) {
			return;
		}
		
		if (!this.Bucket.IsMetaCategory && this.Bucket.IsFavoriteBucket) {
			m_favoriteGo.SetActive(true);
		} else {
			m_favoriteGo.SetActive(false);
		}
		
		buttonColor.SetState(SBButtonColor.State.Normal, false);
		if (this.Bucket.IsFavoriteBucket) {
			m_favoriteButton.disabledColor = m_favoriteButton.pressed;
		} else {
			m_favoriteButton.disabledColor = m_favoriteButton.defaultColor;
		}
	}

	/// <summary>
	/// Both OnPress overloads return quietly when no drag-drop item is assigned.
	/// </summary>
	void OnPress(bool isPressed)
	{
		if (dragDropItem == null) {
			return;
		}

		dragDropItem.OnPress(isPressed);
	}

	/// <summary>
	/// This is the title's onPress handler. The drag-drop component is enabled on press and
	/// disabled on release before the press is forwarded, so it is active only during a press on
	/// the title.
	/// </summary>
	void OnPress(GameObject obj, bool isPressed)
	{
		if (dragDropItem == null) {
			return ;
		}
		dragDropItem.enabled = isPressed;

		dragDropItem.OnPress(isPressed);
	}

	
	/// <summary>
	/// The drag overloads only forward to dragDropItem. The one taking a GameObject is bound as the
	/// title's onDragStart handler.
	/// </summary>
	void OnDragStart()
	{
		if (dragDropItem == null) {
			return ;
		}

		dragDropItem.OnDragStart();
	}

	void OnDragStart(GameObject obj)
	{
		if (dragDropItem == null) {
			return ;
		}

		dragDropItem.OnDragStart();
	}


	void OnDragEnd()
	{
		if (dragDropItem == null) {
			return ;
		}

		dragDropItem.OnDragEnd();
	}

	void OnDragEnd(GameObject obj)
	{
		if (dragDropItem == null) {
			return ;
		}

		dragDropItem.OnDragEnd();
	}

	/// <summary>
	/// newState is the collapsed state after the toggle, and the bucket's IsExpanding stores its
	/// inverse. The icon is then refreshed and the layout recomputed with propagation, so the
	/// parent can resize through onUpdateSize.
	/// </summary>
	void OnToggleCollapse(GameObject obj)
	{
		bool newState = !collapsableWidget.isCollapsed;

		if (newState) {
			collapsableWidget.collapse();
		} else {
			collapsableWidget.expand();
		}

		mBucket.IsExpanding = !newState;

		updateIndicatorSprite();
		updateLayout(true);
	}

	/// <summary>
	/// The collapse icon is hidden while Flow has no children. Its sprite is still set from the
	/// collapse state either way, so it is correct once children appear.
	/// </summary>
	void updateIndicatorSprite()
	{
		if (flowLayout.transform.childCount == 0) {
			collapseIcon.gameObject.SetActive(false);
		} else {
			collapseIcon.gameObject.SetActive(true);
		}

		if (collapsableWidget.isCollapsed) {
			collapseIcon.spriteName = "expand-collapsed";
		} else {
			collapseIcon.spriteName = "expand-down";
		}
	}

	/// <summary>
	/// Order matters: the flow is repositioned before the collapsable widget measures its height,
	/// and the parent is told last so it sees the new height. Passing false updates only this row.
	/// </summary>
	public void updateLayout(bool propagateToParent)
	{
		flowLayout.Reposition();
		collapsableWidget.updateOriginalHeight();

		if (propagateToParent && onUpdateSize != null) {
			onUpdateSize();
		}
	}

	/// <summary>
	/// The sub-category's Bucket must already be set, because its name becomes the GameObject name.
	/// The row is moved under Flow, and setting its Depth one above this row's applies indentation
	/// through the Depth setter. Layout is not refreshed here; updateLayout has to be called
	/// afterwards.
	/// </summary>
	public void addSubCategory(BuildingPalette_CategoryItem subCategory)
	{
		GameObject cell = subCategory.gameObject;
		cell.name = subCategory.Bucket.BucketName;
		cell.transform.SetParent(flowLayout.transform);
		cell.transform.localScale = Vector3.one;
		cell.transform.localPosition = Vector3.zero;
		
		subCategory.Depth = Depth + 1;

		SubCategoryCount++;
	}
	#endregion

	#region public Properties
	/// <summary>
	/// onUpdateSize is raised by updateLayout(true), so a parent row can re-layout around this
	/// row's new height.
	/// </summary>
	public delegate void VoidDelegate();
	public VoidDelegate onUpdateSize;
	
	/// <summary>
	/// onClick receives the bound bucket when the title is clicked.
	/// </summary>
	public delegate void BucketDelegate(Bucket bucket);
	public BucketDelegate onClick;

	/// <summary>
	/// The setter skips equal values, so setting Depth 0 on a fresh row does not run
	/// UpdateIndentation. Writing the public _depth field directly also bypasses it.
	/// </summary>
	public int Depth {
		get {
			return _depth;
		}
		set {
			if (_depth == value) {
				return;
			}
			_depth = value;
			UpdateIndentation();
		}
	}

	/// <summary>
	/// Both accessors call getComponents when the label is not cached yet, so Text and the Bucket
	/// setter work before Start.
	/// </summary>
	public string Text {
		get {
			if (textLabel == null) {
				getComponents();
			}
			return textLabel.text;
		}
		set {
			if (textLabel == null) {
				getComponents();
			}
			textLabel.text = value;
		}
	}
	
	Bucket mBucket;
	/// <summary>
	/// Setting null leaves the label and thumbnail as they were. Otherwise the label shows the
	/// bucket name, or, while the palette holds a search keyword, the name followed by a count of
	/// cached matches.
	/// </summary>
	public Bucket Bucket {
		get {
			return mBucket;
		}
		set {
			mBucket = value;

			if (mBucket != null) {
			
				// Going through Text caches textLabel if Start has not run yet. The text is then
				// overwritten in both branches below.
				Text = mBucket.BucketName;
				if (string.IsNullOrEmpty( _brickPaletteInstance.LastSearchKeyword)) {
					textLabel.text = Bucket.BucketName;
				} else {
					// For a meta category the count adds the cached items of each sub-category
					// reported by the palette. For example, 3 own items plus sub-categories with 2
					// and 5 gives "Name ( 10 results )". A null sub-category collection adds
					// nothing.
					int bucketItemCount = Bucket.CachedBucketItemList.Count;
					if (mBucket.IsMetaCategory) {
						ICollection<Bucket> subCategories = _brickPaletteInstance.GetSubCategories(mBucket.Index);
						if (subCategories != null) {
							foreach (Bucket subCategory in subCategories) {
								bucketItemCount += subCategory.CachedBucketItemList.Count;
							}
						}
					}
					
					textLabel.text = Bucket.BucketName + " ( " + bucketItemCount + " results )";
				}

				// The thumbnail depends on the current palette mode, so it is recomputed each time
				// a bucket is bound.
				UpdateThumbnail();
			}
		}
	}

	public int SubCategoryCount { get; set; }
	#endregion

	#region Private properties
	Transform titleTr;
	UIWidget _titleWidget;

	UIWidget _widget;
	SBButtonColor buttonColor;

	SBPopupListRoot popUpListRoot;

	UILabel textLabel;
	UISprite collapseIcon;
	
	
	/// <summary>
	/// Unity serializes these public fields. collapsableWidget and flowLayout are replaced in
	/// getComponents; popupListRoot, the thumbnail asset, m_favoriteGo, m_Texture_Thumbnail and
	/// dragDropItem have to be assigned in the prefab.
	/// </summary>
	public CollapsableWidget collapsableWidget;
	public UIFlow flowLayout;
	public SBPopupListRoot popupListRoot;

	public CategoryThumbnailsManagerScriptableObject categoryThumbnailsManagerScriptableObject;

	SBButton m_favoriteButton;
	public GameObject m_favoriteGo;
	public UITexture m_Texture_Thumbnail;
	/// <summary>
	/// This is the horizontal step per Depth level. UpdateIndentation and UpdateThumbnail add it to
	/// the label and thumbnail anchors.
	/// </summary>
	const int Indentation = 8;

	public UIDragDropItem_BuildingPalette_Category_Item dragDropItem;
	public int _depth = 0;

	BrickPalette _brickPaletteInstance;
	#endregion
	#region Private functions
	/// <summary>
	/// The label's left anchor sits at 42 when the thumbnail is active, leaving room for it, and at
	/// 16 otherwise. The thumbnail spans 14 to 38. At Depth 2 every offset grows by 16: the label
	/// sits at 58 or 32 and the thumbnail spans 30 to 54, so it stays 24 wide at every depth.
	/// </summary>
	void UpdateIndentation()
	{
		if (m_Texture_Thumbnail.gameObject.activeSelf) {
			textLabel.leftAnchor.absolute = 42 + Depth * Indentation;
		} else {
			textLabel.leftAnchor.absolute = 16 + Depth * Indentation;
		}
		m_Texture_Thumbnail.leftAnchor.absolute = 14 + Depth * Indentation;
		m_Texture_Thumbnail.rightAnchor.absolute = 38 + Depth * Indentation;
	}

	/// <summary>
	/// Thumbnails appear only in Shape mode. In any other mode the texture is hidden and the label
	/// uses the 16 offset.
	/// </summary>
	void UpdateThumbnail()
	{
		if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode != BuildingPaletteMode.Shape) {
			m_Texture_Thumbnail.gameObject.SetActive (false);
			textLabel.leftAnchor.absolute = 16 + Depth * Indentation;
			return;
		}
		textLabel.leftAnchor.absolute = 42 + Depth * Indentation;
		m_Texture_Thumbnail.gameObject.SetActive(true);
		// The bucket name must match exactly, case and punctuation included, to pick a texture
		// field of the scriptable object. A name not listed falls to the default case, which hides
		// the thumbnail while the label keeps the 42 offset until UpdateIndentation runs again.
		switch (this.Bucket.BucketName) {
			case "Brick": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Brick;
			}
			break;
			case "Brick, Round": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Brick_Round;
			}
			break;
			case "Cone": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Cone;
			}
			break;
			case "Brick, Modified": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Brick_Modified;
			}
			break;
			case "Arch": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Arch;
			}
			break;
			case "Slope": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Slope;
			}
			break;
			case "Slope, Inverted": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Slope_Inverted;
			}
			break;
			case "Wedge": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Wedge;
			}
			break;
			case "Slope, Curved": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Slope_Curved;
			}
			break;
			case "Plate": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Plate;
			}
			break;
			case "Plate, Round": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Plate_Round;
			}
			break;
			case "Plate, Modified": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Plate_Modified;
			}
			break;
			case "Bracket": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Bracket;
			}
			break;
			case "Wedge, Plate": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Wedge_Plate;
			}
			break;
			case "Tile": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Tile;
			}
			break;
			case "Tile, Round": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Tile_Round;
			}
			break;
			case "Tile, Modified": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Tile_Modified;
			}
			break;
			case "Panel": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Panel;
			}
			break;
			case "Cylinder": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Cylinder;
			}
			break;
			case "Technic": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic;
			}
			break;
			case "Technic, Brick": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic_Brick;
			}
			break;
			case "Technic, Plate": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic_Plate;
			}
			break;
			case "Technic, Liftarm": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic_Liftarm;
			}
			break;
			case "Technic, Panel": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic_Panel;
			}
			break;
			case "Technic, Disk": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic_Disk;
			}
			break;
			case "Technic, Linker": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic_Linker;
			}
			break;
			case "Technic, Pin": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic_Pin;
			}
			break;
			case "Technic, Axle": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic_Axle;
			}
			break;
			case "Technic, Connector": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic_Connector;
			}
			break;
			case "Technic, Link": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic_Link;
			}
			break;
			case "Technic, Steering": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic_Steering;
			}
			break;
			case "Technic, Functional": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic_Functional;
			}
			break;
			case "Technic, Gear": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic_Gear;
			}
			break;
			case "Technic, Shock Absorber": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic_ShockAbsorber;
			}
			break;
			case "Technic, Flex Cable": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic_FlexCable;
			}
			break;
			case "Bar": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Bar;
			}
			break;
			case "Antenna": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Antenna;
			}
			break;
			case "Dish": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Dish;
			}
			break;
			case "Hinge": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Hinge;
			}
			break;
			case "Door & Window": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.DoorAndWindow;
			}
			break;
			case "Door": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Door;
			}
			break;
			case "Door Frame": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Door_Frame;
			}
			break;
			case "Window": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Window;
			}
			break;
			case "Window, Glass & Shutter": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Window_GlassAndShutter;
			}
			break;
			case "Building": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Building;
			}
			break;
			case "Fence": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Fence;
			}
			break;
			case "Stairs": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Stairs;
			}
			break;
			case "Support": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Support;
			}
			break;
			case "Roof": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Roof;
			}
			break;
			case "Ladder": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Ladder;
			}
			break;
			case "Crane": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Crane;
			}
			break;
			case "Object": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Object;
			}
			break;
			case "Container": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Container;
			}
			break;
			case "Energy Effect": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.EnergyEffect;
			}
			break;
			case "Flag": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Flag;
			}
			break;
			case "Food & Drink": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.FoodAndDrink;
			}
			break;
			case "Tap": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Tap;
			}
			break;
			case "Rock": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Rock;
			}
			break;
			case "Ball": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Ball;
			}
			break;
			case "Ring": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Ring;
			}
			break;
			case "Hook": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Hook;
			}
			break;
			case "Slide": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Slide;
			}
			break;
			case "Projectile Launcher": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.ProjectileLauncher;
			}
			break;
			case "Sports": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Sports;
			}
			break;
			case "Accessory, Human Tool": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Accessory_HumanTool;
			}
			break;
			case "Flexible": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Flexible;
			}
			break;
			case "Chain": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Chain;
			}
			break;
			case "Hose": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Hose;
			}
			break;
			case "Hose, Ribbed 7mm D.": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Hose_Ribbed7mm;
			}
			break;
			case "Hose, Rigid 3mm D.": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Hose_Rigid3mm;
			}
			break;
			case "Hose, Soft Axle": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Hose_SoftAxle;
			}
			break;
			case "String & Net": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.StringAndNet;
			}
			break;
			case "Functional": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Functional;
			}
			break;
			case "Turntable": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Turntable;
			}
			break;
			case "Pneumatic": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Pneumatic;
			}
			break;
			case "String Reel / Winch": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.StringReelOrWinch;
			}
			break;
			case "Motor, Non-Electric": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Motor_NonElectric;
			}
			break;
			case "Vehicle - Air & Sea": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Vehicle_AirAndSea;
			}
			break;
			case "Aircraft": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Aircraft;
			}
			break;
			case "Cockpit": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Cockpit;
			}
			break;
			case "Propeller": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Propeller;
			}
			break;
			case "Tail": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Tail;
			}
			break;
			case "Wing": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Wing;
			}
			break;
			case "Boat": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Boat;
			}
			break;
			case "Vehicle - Land": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Vehicle_Land;
			}
			break;
			case "Vehicle, Base": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Vehicle_Base;
			}
			break;
			case "Vehicle": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Vehicle;
			}
			break;
			case "Vehicle, Mudguard": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Vehicle_Mudguard;
			}
			break;
			case "Wheel": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Wheel;
			}
			break;
			case "Wheel, Accessory": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Wheel_Accessory;
			}
			break;
			case "Tire & Tread": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.TireAndTread;
			}
			break;
			case "Wheel & Tire Assembly": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.WheelAndTireAssembly;
			}
			break;
			case "Train": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Train;
			}
			break;
			case "Train, Track": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Train_Track;
			}
			break;
			case "Riding Cycle": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.RidingCycle;
			}
			break;
			case "Road Sign": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.RoadSign;
			}
			break;
			case "Windscreen": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.WindScreen;
			}
			break;
			case "Baseplate": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Baseplate;
			}
			break;
			case "Baseplate, Road": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Baseplate_Road;
			}
			break;
			case "Baseplate, Raised": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Baseplate_Raised;
			}
			break;
			case "Animal": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Animal;
			}
			break;
			case "Animal, Accessory": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Animal_Accessory;
			}
			break;
			case "Animal, Air": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Animal_Air;
			}
			break;
			case "Animal, Body Part": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Animal_BodyPart;
			}
			break;
			case "Animal, Dinosaur": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Animal_Dinosaur;
			}
			break;
			case "Animal, Land": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Animal_Land;
			}
			break;
			case "Animal, Water": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Animal_Water;
			}
			break;
			case "Plant": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Plant;
			}
			break;
			case "Plant, Tree": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Plant_Tree;
			}
			break;
			case "Minifigure, Head": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Minifigure_Head;
			}
			break;
			case "Minifigure, Hair": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Minifigure_Hair;
			}
			break;
			case "Minifigure, Head, Modified": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Minifigure_Head_Modified;
			}
			break;
			case "Minifigure, Headgear": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Minifigure_Headgear;
			}
			break;
			case "Minifigure, Headgear Accessory": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Minifigure_HeadgearAccessory;
			}
			break;
			case "Mini Doll, Head": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.MiniDoll_Head;
			}
			break;
			case "Mini Doll, Hair": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.MiniDoll_Hair;
			}
			break;
			case "Minifigure, Body": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Minifigure_Body;
			}
			break;
			case "Minifigure, Torso": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Minifigure_Torso;
			}
			break;
			case "Minifigure, Torso Assembly": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Minifigure_TorsoAssembly;
			}
			break;
			case "Minifigure, Body Part": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Minifigure_BodyPart;
			}
			break;
			case "Minifigure, Body Wear": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Minifigure_BodyWear;
			}
			break;

			case "Mini Doll, Torso Assembly": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.MiniDoll_TorsoAssembly;
			}
			break;
			case "Mini Doll, Body Part": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.MiniDoll_BodyPart;
			}
			break;
			case "Minifigure, Legs": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Minifigure_Legs;
			}
			break;
			case "Minifigure, Legs, Modified": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Minifigure_Legs_Modified;
			}
			break;
			case "Mini Doll, Legs Assembly": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.MiniDoll_LegAssembly;
			}
			break;
			case "Minifigure Accessories": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.MinifigureAccessories;
			}
			break;
			case "Minifigure, Utensil": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Minifigure_Utensil;
			}
			break;
			case "Minifigure, Weapon": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Minifigure_Weapon;
			}
			break;
			case "Minifigure, Shield": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Minifigure_Shield;
			}
			break;
			case "Friends": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Friends;
			}
			break;
			case "Buildable Figure": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.BuildableFigure;
			}
			break;
			case "Bionicle": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Bionicle;
			}
			break;
			case "Bionicle, Kanohi Mask": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Bionicle_Mask;
			}
			break;
			case "Hero Factory": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.HeroFactory;
			}
			break;
			case "Large Figure Part": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.LargeFigurePart;
			}
			break;
			case "Technic, Figure Accessory": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Technic_FigureAccessory;
			}
			break;
			case "Electric": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Electric;
			}
			break;
			case "Electric, Battery Box": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Electric_BatteryBox;
			}
			break;
			case "Electric, Light & Sound": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Electric_LightAndSound;
			}
			break;
			case "Electric, Motor": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Electric_Motor;
			}
			break;
			case "Electric, Programmable": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Electric_Programmable;
			}
			break;
			case "Electric, Train": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Electric_Train;
			}
			break;
			case "Retired & Miscellaneous": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.RetiredAndMiscellaneous;
			}
			break;
			case "Arm": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Arm;
			}
			break;
			case "Belville": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Belville;
			}
			break;
			case "Conveyor": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Conveyor;
			}
			break;
			case "Electronics": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Electronics;
			}
			break;
			case "Fabuland": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Fabuland;
			}
			break;
			case "Garage": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Garage;
			}
			break;
			case "Homemaker": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Homemaker;
			}
			break;
			case "Magnet": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Magnet;
			}
			break;
			case "Monorail": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Monorail;
			}
			break;
			case "Scala": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.Scala;
			}
			break;
			case "Track System": {
				m_Texture_Thumbnail.mainTexture = categoryThumbnailsManagerScriptableObject.TrackSystem;						
			}
			break;
			default:{
				m_Texture_Thumbnail.gameObject.SetActive (false);
			}
			break;
		}
	}

	#endregion
}
