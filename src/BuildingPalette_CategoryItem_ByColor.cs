/*
 * Drives one color-bucket entry in the building palette. Instantiate loads the prefab and binds it
 * to a BrickPalette, the Bucket setter fills its label, and Start gathers the child widgets, wires
 * the favorite toggle and hover forwarding, then draws the star and material tile. Text and Color
 * look up their widgets lazily, so they work before Start runs. A click raises onClick with the
 * bucket, while the favorite button flips the bucket's flag and asks the palette to add or remove
 * it under Color mode.
 */
using UnityEngine;

public class BuildingPalette_CategoryItem_ByColor : MonoBehaviour {

	public delegate void BucketDelegate(Bucket bucket);
	public BucketDelegate  onClick;

	Bucket mBucket;
	SBButtonColor buttonColor;

	UILabel textLabel;
	UISprite colorTile;

	SBButton m_favoriteButton;
	public GameObject m_favoriteGo;

	GameObject material_GO; 

	BrickPalette _brickPaletteInstance;

	bool isStarted = false;

	/// <summary>
	/// Loads the prefab from Resources and resets its scale and position so it sits at its parent's
	/// origin. The palette is bound here because the Bucket setter reads its search keyword.
	/// </summary>
	public static BuildingPalette_CategoryItem_ByColor Instantiate(BrickPalette brickPalette) {
		GameObject itemExist = Instantiate(Resources.Load ("BuildingPalette_CategoryItem_ByColor")) as GameObject;
		BuildingPalette_CategoryItem_ByColor item = itemExist.GetComponent<BuildingPalette_CategoryItem_ByColor>();
		item._brickPaletteInstance = brickPalette;
		itemExist.transform.localScale = Vector3.one;
		itemExist.transform.localPosition = Vector3.zero;
		return item;
	}

	public string Text
	{
		get {
			if (textLabel == null) {
				getComponents ();
			}
			return textLabel.text;
		}

		set {
			if (textLabel == null) {
				getComponents ();
			}
			textLabel.text = value;
		}
	}

	public Color Color
	{
		set {
			if (colorTile == null) {
				getComponents ();
			}
			colorTile.color = value;
		}
	}

	public Bucket Bucket {
		get {
			return mBucket;
		}
		set {
			mBucket = value;
			if (mBucket != null) {
				// The label first gets the plain name and then, while a search keyword is active,
				// a count suffix: name Red with 12 cached items shows "Red ( 12 results )".
				// Setting the bucket does not refresh the star or the tile; Start does that.
				Text = mBucket.BucketName;
				if( string.IsNullOrEmpty( this._brickPaletteInstance.LastSearchKeyword) )
				    textLabel.text = this.Bucket.BucketName;
                else
                    textLabel.text = this.Bucket.BucketName + " ( " + this.Bucket.CachedBucketItemList.Count + " results )";
			}
		}
	}

	// event
	void OnClick() {
		if (onClick != null)
			onClick (this.Bucket);
	}

	// hover
	void OnHover (bool isOver) {
		if (isOver) {
			buttonColor.SetState(SBButtonColor.State.Hover, false);
			m_favoriteGo.SetActive(true);
		} else {
			// The favorite object's own hover is forwarded here, so moving from the item onto that
			// button also arrives as a hover-out. This check keeps the highlight while the touch
			// is still on the button, and the star stays visible for favorite buckets.
			if( UICamera.currentTouch == null
			   || ( ( UICamera.currentTouch.current != this )
			        && ( UICamera.currentTouch.current != m_favoriteGo ) ) ) {
				buttonColor.SetState(SBButtonColor.State.Normal, false);
				if(!mBucket.IsFavoriteBucket)
					m_favoriteGo.SetActive(false);
			}
		}
	}

	void updateState() {
		// Returns until Start has run, since buttonColor and m_favoriteButton are gathered there.
		if (!isStarted)
			return;

		if (Bucket == null)
			return;

		if( !Bucket.IsMetaCategory
		   && Bucket.IsFavoriteBucket ) {
			m_favoriteGo.SetActive(true);
		} else {
			m_favoriteGo.SetActive(false);
		}
		
		buttonColor.SetState(SBButtonColor.State.Normal, false);

		// A favorite bucket's star keeps the pressed color even in the disabled state.
		if( Bucket.IsFavoriteBucket )
			m_favoriteButton.disabledColor = m_favoriteButton.pressed;
		else
			m_favoriteButton.disabledColor = m_favoriteButton.defaultColor;
			
	}

	void updateTile() {
		if( material_GO == null )
			getComponents ();

		if (Bucket == null)
			return;


		Studio.DataModel.Info.StudioColor sColor = Bucket.StudioColor;

		if (sColor == null)
			return;

		if( material_GO != null )
		{
			string material_str = ColorTile.MaterialSpriteName(sColor);
			// A null material sprite name hides the overlay; otherwise the overlay shows that
			// sprite over the color tile.
			if( material_str == null ) {
				material_GO.SetActive(false);
			}
			else {
				material_GO.SetActive(true);
				material_GO.GetComponent<UISprite>().spriteName = material_str;
			}
		}
	}

	void getComponents() {
		buttonColor = GetComponent<SBButtonColor>();
		textLabel = transform.Find("Label").GetComponent<UILabel>();
		colorTile = transform.Find("Sprite").GetComponent<UISprite>();
		material_GO = transform.Find("Material").gameObject;

		m_favoriteButton = m_favoriteGo.GetComponent<SBButton>();
	}

	void initEventHandler() {

		EventDelegate.Add(m_favoriteButton.onClick, delegate(){
			m_favoriteButton.IsChecked = !m_favoriteButton.IsChecked;
			this.Bucket.IsFavoriteBucket = m_favoriteButton.IsChecked;

			if( this.Bucket.IsFavoriteBucket ) {
				_brickPaletteInstance.AddToFavorite( mBucket, BuildingPaletteMode.Color );
			} else {
				_brickPaletteInstance.RemoveFromFavorite( mBucket, BuildingPaletteMode.Color );
			}
		});
		m_favoriteGo.GetComponent<UIEventListener>().onHover += delegate(GameObject obj, bool isOver) {				
			OnHover( isOver );
		};
	}
	
	void Start () {
		isStarted = true;
		getComponents();
		initEventHandler();
		if( Bucket != null )
			m_favoriteButton.IsChecked = Bucket.IsFavoriteBucket;
		updateState();
		updateTile();
	}
}
