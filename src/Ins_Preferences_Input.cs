using System.Collections.Generic;
using System.Linq;
using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;

/// <summary>
/// Manage the control on Preferences Input Page.
/// If the Preferences Input Page is modified, the code here must be updated also. 
/// 
/// <see cref="Preferences_Input"/> is responsbile for the scrollview on the Input Page base on NGUI library.
/// <see cref="Ins_KeyboardShortCutManager"/> is responsbile for the updating the exsiting Shortcut Layout after clicking the apply button.
/// </summary>
public class Ins_Preferences_Input : MonoBehaviour
{
	/// <summary>
	/// Used for the instance of the current Input Page.
	/// </summary>
	public static Ins_Preferences_Input Current;

	/// <summary>
	/// A cached dictionary of shortcutFamilyID - to - shortcutItemList.
	/// Used for being a reference for creating the UI.
	/// </summary>
	private Dictionary<string, List<KeyboardShortcut>> m_cachedShortCutFamilyNametoShortcutItemListDic;

	/// <summary>
	/// The clickble area for the overwrited command jump button.
	/// </summary>
	public UIEventListener	m_clickableAreaEventListenerOnWarningMsg;
	// For clicking event on jumping to the overwrited command

	public UISprite			m_clickableAreaSpriteOnWarningMsg;
	// For updating clickable area by it size.

	/// <summary>
	/// The UIFlowlayout transform reference.
	/// All UI children transform are stored here.
	/// </summary>
	public Transform m_flowlayoutTr;

	/// <summary>
	/// A dictionary of keyString - to - shortcurItem.
	/// Used to determine whether there is any overwritten action after editing.
	/// </summary>
	private Dictionary<string, KeyboardShortcut> m_keyStringToShortcutItemDic;

	/// <summary>
	/// Note the overwrited item.
	/// Used to navigate to the overwrited command.
	/// </summary>
	private KeyboardShortcut m_lastlyOverwritedCommand;

	/// <summary>
	/// The message label at the bottom.
	/// </summary>
	public UILabel				m_messageLabel;

	/// <summary>
	/// A reference of UIScrollView for resetting position when things are reset. 
	/// </summary>
	public UIScrollView	m_ScrollView;

	/// <summary>
	/// The button that restores all shortcuts to their defaults.
	/// </summary>
	public SBButton			m_setToDefaultButton;

	/// <summary>
	/// The warning label shown when a shortcut conflicts with another command.
	/// </summary>
	public UILabel				m_warningLabel;

	/// <summary>
	/// Reference of KeyboardShortcutFamilyItem.
	/// Stored from scratched and maintained through out the whole process.
	/// For navigating to overwrited command.
	/// </summary>
	private List<KeyboardShortCutFamilyItem>	m_FamiltyItemList = new List<KeyboardShortCutFamilyItem>();

	/// <summary>
	/// A super useful dictionary for easier access the widgets.
	/// Key is FamilyItem, Value is Child KeyboardShortcutItemList.
	/// Recorded when generatingContents.
	/// </summary>
	private Dictionary<KeyboardShortCutFamilyItem, List<KeyboardShortcutItem>>	m_familyItemToShortItemListDic
		= new Dictionary<KeyboardShortCutFamilyItem, List<KeyboardShortcutItem>>();

	/// <summary>
	/// A dictionary record the corresponding shortcutString for each shortcutItem.
	/// Although we can query from <see cref="m_keyStringToShortcutItemDic"/>,
	/// I recorded it here in case if I mistake the logic. :)
	/// </summary>
	private Dictionary<KeyboardShortcut, string> m_shortcutItemToKeyStringDic
		= new Dictionary<KeyboardShortcut, string>();

	/// <summary>
	/// A dictionary of KeyboardShortcut - to - UIWidget.
	/// For calling update function when needed.
	/// </summary>
	private Dictionary<KeyboardShortcut, KeyboardShortcutItem>  m_shortcutItemTypeToItem
		= new Dictionary<KeyboardShortcut, KeyboardShortcutItem>();

	/// <summary>
	/// A hash set record the updated shortcut for saving preferences. 
	/// </summary>
	private HashSet<KeyboardShortcut>                           m_updatedShortcutItemTSet
		= new HashSet<KeyboardShortcut>();
	
	#region For Modifying Shortcut

	/// <summary>
	/// A public method for <see cref="Ins_UIInput"/> to call to check whether the newShortcut is valid, returns false if overwrited action is detected.
	/// </summary>
	/// <param name="keyString">The keyString(shortcut or keycombination).</param>
	/// <returns>Return whether the newShortcut is valid, false if overwrited is detected.</returns>
	public bool CheckIsValid( KeyboardShortcut item, string newKeyString )
	{
		// Note the overwrited action.
		KeyboardShortcut oldItem;
		// A key held by the same command counts as valid, so re-entering a command's own shortcut
		// is not reported as a conflict.
		if( m_keyStringToShortcutItemDic.TryGetValue( newKeyString, out oldItem ) && oldItem != item)
		{
			return false;
		}

		return true;
	}


	/// <summary>
	/// A public method for <see cref="Ins_UIInput"/> to call to remove a none shortcut.
	/// </summary>
	/// <returns>Always return true.</returns>
	public bool RemoveShortcut( KeyboardShortcut item, string prevKeyString )
	{
		// Only handle valid shortcut, which implys the prevString is not empty.
		if( string.IsNullOrEmpty( prevKeyString ) )
			return true;

		// Modify the messageLabel
		m_messageLabel.gameObject.SetActive( false );
		m_warningLabel.gameObject.SetActive( false );


		// Remove the prev keyString for not contradicting the next modification.
		m_keyStringToShortcutItemDic.Remove( prevKeyString );
		// Clear the correspondeding keyString
		m_shortcutItemToKeyStringDic[item] = "";
		// Clear the UI text.
		m_shortcutItemTypeToItem[item].UpdateKeyString( "" );
		// Record the modified shortcut item
		m_updatedShortcutItemTSet.Add( item );
		
		// Mark it as changed for applying operation
		if( Ins_PreferencesWindow.Current != null )
			Ins_PreferencesWindow.Current.IsChanged = true;

		return true;
	}

	/// <summary>
	/// A public method for <see cref="Ins_UIInput"/> to call to update the shortcut using newShortcut, normally returns true.
	/// If overwrited is detected, return false.
	/// </summary>
	/// <param name="keyString">The keyString(shortcut or keycombination).</param>
	/// <returns>Return whether overwrited is detected. If overwrited is detected, return false.</returns>
	public bool UpdateShortcut( KeyboardShortcut item , string prevKeyString ,  string newKeyString  )
	{
		// Normally this case ( previous shortcut equals to the new one ) should not happen.
		if( prevKeyString.Equals( newKeyString ) )
			return true;

		// Disable the unuseful hits.
		m_messageLabel.gameObject.SetActive( false );

		// Note the overwrited item.
		KeyboardShortcut oldItem = KeyboardShortcut.None;
		if( m_keyStringToShortcutItemDic.ContainsKey( newKeyString ) )
		{
			// The indexer is safe here only because ContainsKey was checked first; a missing key
			// leaves oldItem as KeyboardShortcut.None.
			oldItem = m_keyStringToShortcutItemDic[newKeyString];
		}
		
		// If shortcut is not empty && It is a static shortcut, then overwrited action is not allowed anywhere.
		if( oldItem.IsStaticShortcut() && oldItem != KeyboardShortcut.None )
		{
			// Modify the warning label.
			m_warningLabel.gameObject.SetActive( true );
			// Conflicts with a static shortcut are refused outright and the clickable jump area
			// stays hidden, since the command cannot be displaced.
			m_warningLabel.text = "The shortcut is in use by " + oldItem.ToString() + ". Please try other key.";
			m_warningLabel.UpdateNGUIText();
			
			// Hide the clickableArea when the message is rejected.
			m_clickableAreaSpriteOnWarningMsg.gameObject.SetActive( false );
			
			// Record the lastly overwrited command.
			m_lastlyOverwritedCommand = oldItem;
			
			
			// Reject the overwrited action.
			return false;
		}
		
		
		// Since we did not reject the overwrited action, we need to remove the shortcut of prev item.
		if( ! string.IsNullOrEmpty( prevKeyString ) )
		{
			// The previous key is removed only after the static-shortcut check passes, so a
			// rejected edit leaves the dictionaries unchanged.
			m_keyStringToShortcutItemDic.Remove( prevKeyString );
		}
		

		//---------------------------------------------
		// Start to update.
		//---------------------------------------------
		
		if( oldItem != KeyboardShortcut.None )
		{
			// Only handle a valid oldItem.
			oldItem = m_keyStringToShortcutItemDic[newKeyString];
			// Note the modified oldItem.
			m_shortcutItemToKeyStringDic[oldItem] = "";
			// Record the modified shortcut item
			m_updatedShortcutItemTSet.Add( oldItem );
		}
		
		// Update the shortcut Item Type.
		m_keyStringToShortcutItemDic[newKeyString] = item;
		// Update the shortcut dictionary.
		m_shortcutItemToKeyStringDic[item] = newKeyString;
		// Record the modified shortcut item
		m_updatedShortcutItemTSet.Add( item );
		//---------------------------------------------
		// End of updation.
		//---------------------------------------------
		

		// Give overwritedNoti after updating.
		HandleShortcutOverwrited( item, newKeyString, oldItem );
		
		// Mark it as changed for applying operation
		if( Ins_PreferencesWindow.Current != null )
			Ins_PreferencesWindow.Current.IsChanged = true;
		
		return true;
	}



	#endregion

	#region Methods that Generate Contnet.

	/// <summary>
	/// Initialize the Dictionaries in our Keyboard Dictionary Singleton.
	/// </summary>
	/// 
	private void initializeData( )
	{
		m_cachedShortCutFamilyNametoShortcutItemListDic = Ins_KeyboardShortCutManager.current.FamilyNameToCustomShortcutItemListDic;
		
		m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcut>();
		// The manager's dictionary is copied entry by entry, so edits on this page stay local
		// until HandleApplyChanges hands the copy back.
		foreach( KeyValuePair<string, KeyboardShortcut> pair in Ins_KeyboardShortCutManager.current.KeyStringToShortcutItemDic )
		{
			m_keyStringToShortcutItemDic.Add( pair.Key, pair.Value );
		}


		m_shortcutItemToKeyStringDic = new Dictionary<KeyboardShortcut, string>();
		foreach( KeyValuePair<string,KeyboardShortcut> pair in m_keyStringToShortcutItemDic )
		{
			// When several keys map to one command, only the first key met during enumeration is
			// kept as that command's displayed string.
			if( ! m_shortcutItemToKeyStringDic.ContainsKey( pair.Value ) )
			{
				m_shortcutItemToKeyStringDic[pair.Value] = pair.Key;
			}
		}
	}

	/// <summary>
	/// Generate the Contents base on Singleton Manager and m_cachedShortCutFamilyNametoShortcutItemListDic.
	/// Also need <see cref="m_shortcutItemToKeyStringDic"/> for querying the keyString of a shortcutItem.
	/// </summary>
	private void generateContents( )
	{
		// Destory all children.
		NGUITools.DestroyChildren( m_flowlayoutTr );

		// These lists are cleared because they are keyed by the widgets just destroyed above;
		// stale entries would point at dead objects.
		m_FamiltyItemList.Clear();
		m_familyItemToShortItemListDic.Clear();

		// Add header.
		GameObject header = Instantiate( Resources.Load( "UI Elements/KeyboardShortcut/KeyboardShortcutHeaderItem" ) as GameObject );
		header.transform.SetParent( m_flowlayoutTr );
		header.transform.localScale = Vector3.one;


		///////////////////////////////////////////////////////////
		//
		// For-loop for instantiating all widgets.
		//
		///////////////////////////////////////////////////////////
		
		int curYPos = 0;
		foreach( KeyValuePair<string,List<KeyboardShortcut>> pair in m_cachedShortCutFamilyNametoShortcutItemListDic )
		{
			// Y positions restart at zero per family, so Y_Pos is relative to its family header
			// rather than to the whole list, which HandleClickOverwritedCommand relies on.
			curYPos = 0; // Refresh for each FamilyItem

			//---------------------------------------------
			// Family Item
			//---------------------------------------------
			KeyboardShortCutFamilyItem	familyItem = KeyboardShortCutFamilyItem.Instance( pair.Key );
			familyItem.transform.SetParent( m_flowlayoutTr );
			familyItem.transform.localScale = Vector3.one;
			// Every expand or collapse tween reflows the layout and scroll bounds through this
			// handler.
			familyItem.GetComponent<CollapsableWidget>().onFinishTween += HandleChildCollapsableWidgetTween;

			// Update the curYPos with the first Item's Height.
			curYPos += familyItem.GetComponent<UIWidget>().height;

			// Record the likehood relationship.
			List<KeyboardShortcutItem> shortcutList = new List<KeyboardShortcutItem>();
			// Add throws on a duplicate key, so each family widget must be new, which the clearing
			// above ensures.
			m_familyItemToShortItemListDic.Add( familyItem, shortcutList );
			//---------------------------------------------
			// ShortcutItems
			//---------------------------------------------
			// Instantiate things.
			foreach( KeyboardShortcut item in pair.Value )
			{
				// Commands with no assigned key are still listed, with an empty key string.
				KeyboardShortcutItem shortcutItem = familyItem.AddItem( item, m_shortcutItemToKeyStringDic.ContainsKey(item) ? m_shortcutItemToKeyStringDic[item] : "" );
				
				// Add throws if a command appears in more than one family, and this dictionary is
				// not cleared, so generateContents can run only once per instance.
				m_shortcutItemTypeToItem.Add( item, shortcutItem );
				shortcutList.Add( shortcutItem );

				// Set y value
				shortcutItem.Y_Pos = curYPos;
				
				// update curHeight
				curYPos += shortcutItem.GetComponent<UIWidget>().height;
			}

			// Update FamilyItem clickable widget original height.
			familyItem.GetComponent<CollapsableWidget>().updateOriginalHeight();

			// Store the familyItem total Height, in expanded state.
			familyItem.TotalHeight = curYPos;
			
			// Store familyItem
			m_FamiltyItemList.Add( familyItem );
		}


		///////////////////////////////////////////////////////////
		//
		// End of For-loop for instantiating all widgets.
		//
		///////////////////////////////////////////////////////////


		// Update the position of things.
		HandleChildCollapsableWidgetTween( false );
		// Reposition must run before ResetPosition so the scroll view measures the freshly built
		// layout.
		m_ScrollView.ResetPosition();

	}
	#endregion

	#region Clickable Event Handler
	/// <summary>
	/// A handler to be called when clicking the expand / collapse button.
	/// </summary>
	/// <param name="isCollapsed">If set to <c>true</c> is collapsed.</param>
	private void HandleChildCollapsableWidgetTween( bool isCollapsed )
	{
		// UIFlow repositioning must precede InvalidateBounds, otherwise the scroll bounds are
		// computed from the old layout.
		m_flowlayoutTr.GetComponent<UIFlow>().Reposition();
		
		// Update the scrollview bounds 
		m_ScrollView.InvalidateBounds();
		m_ScrollView.UpdateScrollbars();
	}

	/// <summary>
	/// A handler to be called when shortcut-overwrited.
	/// </summary>
	/// <param name="item">The overwrited <see cref="KeyboardShortcutItem"/></param>
	private void HandleShortcutOverwrited( KeyboardShortcut command, string shortcut, KeyboardShortcut oldCommand )
	{
		// Record the updated commands.
		if( oldCommand != KeyboardShortcut.None && m_shortcutItemTypeToItem.ContainsKey(oldCommand) )
		{
			// The displaced command's UI row is blanked here; UpdateShortcut only clears its
			// dictionary entry.
			m_shortcutItemTypeToItem[oldCommand].UpdateKeyString( ""  );

			// Modify the warning label.
			m_warningLabel.gameObject.SetActive( true );
			// The clickable area is sized to the printed width of the displaced command's name, so
			// only that part of the text acts as a link.
			m_warningLabel.text = "The shortcut was in use by " + oldCommand.ToString() + " and is now assigned to " + command.ToString();
			m_warningLabel.UpdateNGUIText();

			// Modify the clickableArea.
			m_clickableAreaSpriteOnWarningMsg.rightAnchor.absolute = m_clickableAreaSpriteOnWarningMsg.leftAnchor.absolute +
				(int)NGUIText.CalculatePrintedSize( oldCommand.ToString() ?? "", false ).x;
			
			// Record the lastly overwrited command.
			m_lastlyOverwritedCommand = oldCommand;

			// Enable the clickableArea
			m_clickableAreaSpriteOnWarningMsg.gameObject.SetActive( true );
		}
		else
		{
			// Disable the warning label.
			m_warningLabel.gameObject.SetActive( false );
		}
	}
	#endregion

	/// <summary>
	/// A method to handle applying all modified to build the actual Key Dictionary. 
	/// This method will also update all the modified Item's UI.
	/// </summary>
	private void HandleApplyChanges( )
	{
		// We don't need to take care of the update to UI. All things are recorded in HandleShortcutOverwrited()

		// Because all item are guaranteed overwrited. We can build the KeyString dictionary now...
		if( m_updatedShortcutItemTSet.Count == 0 )
			return;

		// Generate the actual keyString to shortcutItem dictionary.
		Ins_KeyboardShortCutManager.current.UpdateShortcut( m_keyStringToShortcutItemDic );
	}

	/// <summary>
	/// Computes the pixel offset of the last displaced command by summing the heights of the
	/// families above it, using the header height when a family is collapsed and TotalHeight when
	/// it is expanded, and then scrolls there. Throws if m_lastlyOverwritedCommand has no widget.
	/// </summary>
	private void HandleClickOverwritedCommand( GameObject objUnused )
	{

		// Offset for the header row that sits above the first family.
		int totalHeight = 32; // Take base line into account
		for( int i = 0; i < m_FamiltyItemList.Count; ++i )
		{
			KeyboardShortCutFamilyItem familyItem = m_FamiltyItemList[i];
			CollapsableWidget		   clickableWidget = familyItem.GetComponent<CollapsableWidget>();

			if( m_familyItemToShortItemListDic[familyItem].Contains( m_shortcutItemTypeToItem[m_lastlyOverwritedCommand] ) )
			{
				// Y_Pos is relative to the family, so it is added to the height accumulated from
				// the families before it.
				totalHeight += m_shortcutItemTypeToItem[m_lastlyOverwritedCommand].Y_Pos;

				// We have to make sure it is not collapsed before performing scrolling to the shortcutItem
				if( clickableWidget.isCollapsed )
				{
					// Expand this item.
					clickableWidget.expand();

					// UpdateLayout
					HandleChildCollapsableWidgetTween( false );
				}
				// Execute to forgo calculating all the things.
				break;
			}

			// Difference between Focused and blurred.
			if( clickableWidget.isCollapsed )
			{
				// A collapsed family contributes only its own header height.
				totalHeight += familyItem.GetComponent<UIWidget>().height;
			}
			else
			{
				totalHeight += familyItem.TotalHeight;
			}
		}

		//---------------------------------------------
		// Perform scrolling
		//	This will reset all the scrollbar with the specified value.
		//---------------------------------------------
		m_ScrollView.verticalScrollBar.Set( totalHeight * 1f / ( m_flowlayoutTr.GetComponent<UIFlow>().height - m_ScrollView.GetComponent<UIPanel>().height ), true );
	}


	void initEventListener()
	{
		// A delegate of clicking btn to reset to default.
		EventDelegate.Add( m_setToDefaultButton.onClick, ()=> {
			// re-instantiate the dictionary to avoid further cache problems.
			m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcut>();
			m_shortcutItemToKeyStringDic = new Dictionary<KeyboardShortcut, string>();

			// disable unuseful label
			m_messageLabel.gameObject.SetActive( true );
			m_warningLabel.gameObject.SetActive( false );
			
			// Iterate the default dictionary to record corresponding KeyString
			foreach( KeyValuePair<string,KeyboardShortcut> pair in Ins_KeyboardShortCutManager.current.DefaultKeyStringToShortcutItemDic )
			{
				// When the defaults map several keys to one command, the last key enumerated wins
				// for that command's displayed string.
				m_keyStringToShortcutItemDic[ pair.Key ] = pair.Value;
				m_shortcutItemToKeyStringDic[ pair.Value ] = pair.Key;
			}
			
			// Find all defined Keyboardshortcut and update the UI
			foreach( KeyboardShortcut defaultShortcutItem in m_shortcutItemTypeToItem.Keys )
			{
				if( m_shortcutItemToKeyStringDic.ContainsKey( defaultShortcutItem ) )
				{
					// The item has its corresponding keyString in the restored dictionary, update the UI and record the updation.
					m_shortcutItemTypeToItem[defaultShortcutItem].UpdateKeyString( m_shortcutItemToKeyStringDic[defaultShortcutItem] ) ;
				}
				else
				{
					// The item has no corresponding keyString in the restored dictionary, set it empty and record the updation.
					m_shortcutItemTypeToItem[defaultShortcutItem].UpdateKeyString( "" ) ;
				}
				// Every shown command is marked as updated, so HandleApplyChanges never returns
				// early after a reset.
				m_updatedShortcutItemTSet.Add( defaultShortcutItem );
			}
			
			// Mark it as changed for applying operation
			if( Ins_PreferencesWindow.Current != null )
				Ins_PreferencesWindow.Current.IsChanged = true;
		});


		// A delegate of clicking to navigate to the overwrited command.
		// Not suggest to move to another place, since we need to update each other's field.
		m_clickableAreaEventListenerOnWarningMsg.onClick += HandleClickOverwritedCommand;
		// The cursor switches to a link while hovering over the clickable command name and returns
		// to normal when the pointer leaves.
		m_clickableAreaEventListenerOnWarningMsg.onHover += ( GameObject obj, bool isOver )=>{

			// we don't need to check whether the overwrite is acceptable, since it is called by hover on the text which would not appear if the conflict is non-acceptable.
			if( isOver)
			{
				if( MouseCursorManager.Current != null )
				{
					MouseCursorManager.Current.UpdateState( MouseCursorManager.MouseState.Link );
				}
			}
			else
			{
				// revert icon to normal state
				MouseCursorManager.Current.UpdateState( MouseCursorManager.MouseState.Normal );
			}
		};


		// Receive notification to apply changes from preferences main page 
		Ins_PreferencesWindow.onOkay += HandleApplyChanges;
	}

	// Use this for initialization
	void Start () {
		initializeData();

		generateContents();

		// Listeners are attached only after the widgets exist; the UI Y positions they rely on
		// come from generateContents.
		initEventListener();

		// Note this instance.
		Current = this;

		// Disable messageLabel at the beginning.
		m_messageLabel.gameObject.SetActive( false );
	}

	/// <summary>
	/// The static onOkay subscription is removed here so a destroyed page is not called when a
	/// later window is confirmed.
	/// </summary>
	void OnDestroy( )
	{
		// Remove record.
		Current = null;

		// Remove subscription.
		Ins_PreferencesWindow.onOkay -= HandleApplyChanges;
	}
	
}
