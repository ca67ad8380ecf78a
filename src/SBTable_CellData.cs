/*
 * Holds one table cell's content and display settings: text, a sprite, a texture or part for
 * images, checked state, a numeric sort key and a button callback. It also holds width, height and
 * alignment, which SBTable writes from the column header when drawing. Each public constructor
 * picks the cell type from its argument, and the private parameterless constructor is used through
 * CreateButton.
 */
using UnityEngine;

public class SBTable_CellData
{
	public EventDelegate.Callback onClickButton;

	//------------------------------------------------------------------------------
	private SBTable.CellType mCellType;
	/// <summary>
	/// Only numeric column sorting reads this; the float constructor sets Text but leaves this at
	/// 0, so it has to be assigned for Number columns to sort by value.
	/// </summary>
	private double mValueForSorting;
	private string mText;
	private string mSpriteName;
	private Texture mTexture;
	private bool mIsChecked;

	/// <summary>
	/// Width, Height and Alignment are overwritten by SBTable from the header and row height each
	/// time the cell is drawn.
	/// </summary>
	private int mWidth;
	private int mHeight;

	private NGUIText.Alignment mAlignment = NGUIText.Alignment.Center;

	private bool mIsEditable;
	private bool mIsBoolValue;

	/// <summary>
	/// Used to generate Texture for Image cells when none is set.
	/// </summary>
	private LDrawPart m_part;

	//------------------------------------------------------------------------------
	public string	LinkUrl {
		get;
		set;
	}

	//------------------------------------------------------------------------------
	public LDrawPart Part {
		get { return m_part; }
		set { m_part = value; }
	}

	public bool		IsBoolValue {
		get { return mIsBoolValue; }
		set { mIsBoolValue = value; }
	}
	public bool		IsEditable {
		get { return mIsEditable; }
		set { mIsEditable = value; }
	}

	public bool IsChecked {
		get { return mIsChecked; }
		set { mIsChecked = value; }
	}

	public string SpriteName {
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}

	public double ValueForSorting {
		get { return mValueForSorting; }
		set { mValueForSorting = value; }
	}

	public int		Width {
		get { return mWidth; }
		set { mWidth = value; }
	}

	public int		Height {
		get { return mHeight; }
		set { mHeight = value; }
	}

	public SBTable.CellType CellType {
		get{ return mCellType; }
		set{mCellType = value;}
	}
	
	public string Text {
		get{ return mText;}
		set{mText = value;}
	}

	public Texture Texture{
		get{return mTexture;}
		set{mTexture = value;}
	}
	
	public NGUIText.Alignment Alignment {
		get { return mAlignment; }
		set { mAlignment = value; }
	}

	//----------------------------------------------------
	//
	// construtor
	//
	//----------------------------------------------------
	private SBTable_CellData() {}

	public SBTable_CellData( SBTable_CellData ori ) {
		// Copies only text, type, editable and checked state; sprite, texture, part, sort value,
		// size, alignment and callback keep their defaults.
		mText = ori.Text;
		mCellType = ori.CellType;
		IsEditable = ori.IsEditable;
		mIsChecked = ori.IsChecked;
	}

	public	SBTable_CellData( string text ) {
		mText = text;
		mCellType = SBTable.CellType.Text;
	}

	public	SBTable_CellData( string text, string spriteName ) {
		mText = text;
		mSpriteName = spriteName;
		mCellType = SBTable.CellType.TextWithIcon;
	}

	public	SBTable_CellData( float number ) {
		mText = number.ToString();
		CellType = SBTable.CellType.Number;
	}

	public	SBTable_CellData( Texture texture ) {
		mTexture = texture;
		mCellType = SBTable.CellType.Image;
	}

	public SBTable_CellData( bool isChecked ) {
		mIsChecked = isChecked;
		CellType = SBTable.CellType.CheckBox;
	}

	public static SBTable_CellData CreateButton( string spriteName ) {
		// The object initializer may set the private field because it runs inside the class.
		return new SBTable_CellData() { CellType = SBTable.CellType.Button, mSpriteName = spriteName };
	}
}
