/*
 * Drives one shape-bucket thumbnail in the building palette: a name label, a sprite named after
 * the bucket and a favorite star. The star state is refreshed whenever the bucket changes or
 * preferences report a new active insert palette. Instantiate binds the palette, Start gathers the
 * widgets and subscribes to the preference event and the favorite button, and OnDestroy removes
 * the preference subscription. Favorite toggles write back to the bucket and go to the palette
 * under Shape mode.
 */
using UnityEngine;
using System;

public class BuildingPalette_CategoryItem_EasyMode_Thumbnail : MonoBehaviour {

	public delegate void VoidDelegate();
	public VoidDelegate  onClick;

	Bucket mBucket;
	private SBButtonColor buttonColor;
	private UILabel textLabel;
	private SBButton m_favoriteButton;
	private UISprite m_favoriteSprite;
	private UISprite m_Sprite;
	private BrickPalette _brickPaletteInstance;

	bool isStarted = false;

	public static BuildingPalette_CategoryItem_EasyMode_Thumbnail Instantiate(BrickPalette brickPalette) {
		GameObject itemExist = Instantiate(Resources.Load ("BuildingPalette_CategoryItem_EasyMode_Thumbnail")) as GameObject;
		BuildingPalette_CategoryItem_EasyMode_Thumbnail item = itemExist.GetComponent<BuildingPalette_CategoryItem_EasyMode_Thumbnail>();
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
			// The sprite is named from the same text with slashes turned into colons, so
			// "Plates/Round" selects sprite "Plates:Round".
			m_Sprite.spriteName = value.Replace('/', ':');
		}
	}

	public Bucket Bucket {
		get {
			return mBucket;
		}
		set {
			mBucket = value;
			if (mBucket != null) {
				// Text is set from the bare name first, so the sprite name never carries the
				// search-result suffix that is added to the label below.
				Text = mBucket.BucketName;

                if (string.IsNullOrEmpty(this._brickPaletteInstance.LastSearchKeyword))
                    textLabel.text = this.Bucket.BucketName;
                else
                    textLabel.text = this.Bucket.BucketName + " ( " + this.Bucket.CachedBucketItemList.Count + " results )";
			}
            // Before Start, this only reaches updateState's early return.
            OnCurrentBucketChanged();
		}
	}

    void OnSubmitRenameFolder(string text) {
        // Renames only when the palette database reports the name as new, then reloads the label
        // and sprite from the bucket name.
        if( PaletteDataBase.Instance.IsNewPaletteName( text ) ) {
            PaletteDataBase.Instance.RenamePalette( this._brickPaletteInstance, text );
            Text = mBucket.BucketName;
        }
    }

	// event
	void OnClick() {
		if (onClick != null)
			onClick();
	}

	// hover
	void OnHover (bool isOver) {
		if (isOver) {
			buttonColor.SetState(SBButtonColor.State.Hover, false);
		} else {
			buttonColor.SetState(SBButtonColor.State.Normal, false);
		}
	}

    void OnCurrentBucketChanged() {
        updateState();
    }

	void updateState() {
		if (!isStarted)
			return;
		
		if (Bucket == null)
			return;
		
		if( !Bucket.IsMetaCategory
		   && Bucket.IsFavoriteBucket ) {
			if (m_favoriteSprite != null)
				m_favoriteSprite.enabled = true;
		} else {
			if (m_favoriteSprite != null)
				m_favoriteSprite.enabled = false;
		}
		
		buttonColor.SetState(SBButtonColor.State.Normal, false);

        if (m_favoriteSprite != null) {
            // With its collider off, the star cannot take pointer events, so it only shows the
            // favorite state.
            var c = m_favoriteSprite.GetComponent<BoxCollider>();
            c.enabled = false;
        }
		if( Bucket.IsFavoriteBucket )
			m_favoriteButton.disabledColor = m_favoriteButton.pressed;
		else
			m_favoriteButton.disabledColor = m_favoriteButton.defaultColor;
	}

    void OnDestroy() {
        // Pairs with the subscription in initEventHandler so that a destroyed item is not called
        // back by the preferences object.
        Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert -= this.OnCurrentBucketChanged;
    }

	void getComponents() {
		buttonColor = GetComponent<SBButtonColor>();
		textLabel = transform.Find("Label").GetComponent<UILabel>();

		m_favoriteButton = transform.Find("FavoriteSprite").GetComponent<SBButton>();
		m_favoriteSprite = m_favoriteButton.GetComponent<UISprite>();
		m_Sprite = transform.Find("Sprite").GetComponent<UISprite>();
	}

	void initEventHandler() {
        Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert += OnCurrentBucketChanged;

		EventDelegate.Add(m_favoriteButton.onClick, delegate(){
			m_favoriteButton.IsChecked = !m_favoriteButton.IsChecked;
			this.Bucket.IsFavoriteBucket = m_favoriteButton.IsChecked;

			if( this.Bucket.IsFavoriteBucket ) {
				_brickPaletteInstance.AddToFavorite( mBucket, BuildingPaletteMode.Shape );
			} else {
				_brickPaletteInstance.RemoveFromFavorite( mBucket, BuildingPaletteMode.Shape );
			}
		});
	}
	
	void Start () {
		isStarted = true;
		getComponents();
		initEventHandler();
		// The checkbox is synced from the bucket before the first state refresh, so the toggle
		// handler flips from the stored value.
		if( Bucket != null )
			m_favoriteButton.IsChecked = Bucket.IsFavoriteBucket;
        OnCurrentBucketChanged();
	}
}
