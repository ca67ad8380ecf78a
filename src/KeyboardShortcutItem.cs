/*
 * Drives one row of the keyboard-shortcut settings: a name label plus a keys label that the user
 * clicks to rebind. Instance loads the prefab, takes the display name from the enum member's
 * DescriptionAttribute, and shows the current key string. A static CurrentEditingItem lets only
 * one row edit at a time. While a row edits, HandleOnKey builds a lowercase modifier+key string
 * and asks the input preference stores to update or remove the binding. Static shortcuts get no
 * handlers and show a lock sprite.
 */
using UnityEngine;
using System;
using Studio.DataModel.Preferences.DataTypes;

public class KeyboardShortcutItem : MonoBehaviour
{
	public UILabel m_ItemNameLabel;
	public UILabel m_KeysLabel;
	public UISprite m_KeysSprite;
	public UISprite m_LockSprite;
	public Color m_DefaultSpriteColor;
	public Color m_EditingSpriteColor;
	public Color m_HoverSpriteColor;
	public UIEventListener m_KeysEventListener;
	public int Y_Pos { get; set; }

	private KeyboardShortcut m_shortCutItem;
	private string m_prevKeyString;

	private static KeyboardShortcutItem m_CurrentEditingItem = null;
	/// <summary>
	/// Assigning a different row first turns off editing on the old one, which resets its color and
	/// label, then turns it on for the new one; assigning the same row does nothing.
	/// </summary>
	private static KeyboardShortcutItem CurrentEditingItem
	{
		get
		{
			return m_CurrentEditingItem;
		}
		set
		{
			if (m_CurrentEditingItem == value)
				return;

			if (m_CurrentEditingItem != null)
				m_CurrentEditingItem.IsEditingKeys = false;

			m_CurrentEditingItem = value;

			if (m_CurrentEditingItem != null)
				m_CurrentEditingItem.IsEditingKeys = true;
		}
	}

	public static KeyboardShortcutItem Instance(KeyboardShortcut keyItem, string keyString)
	{
		KeyboardShortcutItem keyboardShortcutItem = (Instantiate(Resources.Load("UI Elements/KeyboardShortcut/KeyboardShortcutItem")) as GameObject).GetComponent<KeyboardShortcutItem>();
		// If keyItem.ToString() names no member of KeyboardShortcut, GetMember returns an empty
		// array and indexing [0] throws.
		object[] attributes = typeof(KeyboardShortcut).GetMember(keyItem.ToString())[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
		string name;
		if (attributes.Length != 0)
		{
			name = ((System.ComponentModel.DescriptionAttribute)attributes[0]).Description;
		}
		else
		{
			name = keyItem.ToString();
		}
		keyboardShortcutItem.m_ItemNameLabel.text = name ?? "";
		keyboardShortcutItem.UpdateLabelForKeyString(keyString);
		keyboardShortcutItem.m_shortCutItem = keyItem;
		// m_prevKeyString is the committed binding: it is the old key passed to the stores and the
		// text restored when editing ends.
		keyboardShortcutItem.m_prevKeyString = keyString;

		return keyboardShortcutItem;
	}

	bool m_isEditingKeys = false;
	bool IsEditingKeys
	{
		get
        {
			return m_isEditingKeys;
		}

		set
        {
			m_isEditingKeys = value;

			if (m_isEditingKeys)
				m_KeysSprite.color = m_EditingSpriteColor;
			else
            {
				m_KeysSprite.color = m_DefaultSpriteColor;
                // Leaving edit mode redraws the label from the committed binding.
                UpdateLabelForKeyString(m_prevKeyString);
            }
		}
	}

	void HandleOnKey(GameObject obj, KeyCode keycode)
	{
		if (!IsEditingKeys)
			return;

		// Only capture Delete and BackSpace.
		if (keycode == KeyCode.Delete || keycode == KeyCode.Backspace)
		{
		    bool bRemovedShortcut = false;
			// Preferences_Input is tried first, and Ins_Preferences_Input only if that store is
			// absent or reports no removal.
			if (Preferences_Input.Current != null)
				bRemovedShortcut = Preferences_Input.Current.RemoveShortcut(m_shortCutItem, m_prevKeyString);
			if (!bRemovedShortcut && Ins_Preferences_Input.Current != null)
				bRemovedShortcut = Ins_Preferences_Input.Current.RemoveShortcut(m_shortCutItem, m_prevKeyString);

			if (bRemovedShortcut)
			{
				// This is cleared before CurrentEditingItem is set to null, because leaving edit
				// mode redraws the label from m_prevKeyString, which then shows blank. If neither
				// store removed the binding, the row stays in edit mode.
				m_prevKeyString = "";
				m_KeysLabel.color = Color.white;
				CurrentEditingItem = null;
			}

			return;
		}

		// Make sure key is valid for shortcut (Available key : A-Z, 0-9, and other).
		if (!IsValidKeyForShortcut(keycode))
			return;

		// Escape key to cancel
		if (keycode == KeyCode.Escape)
		{
			// Escape is in IsValidKeyForShortcut's list, so it passes the filter above; here it
			// cancels without changing the binding.
			m_KeysLabel.color = Color.white;
			CurrentEditingItem = null;
			return;
		}

		bool bUpdated = false;

		// Modifiers are prepended in the fixed order Shift, Cmd, Ctrl, Alt, and the result is
		// lowercased. Ctrl with KeyCode.S gives "ctrl+s", which the label shows as "CTRL+S".
		string newKeyString = KeyboardShortCutManager.IsShift ? "Shift+" : "";
		newKeyString += KeyboardShortCutManager.IsCommand ? "Cmd+" : "";
		newKeyString += KeyboardShortCutManager.IsCtrl ? "Ctrl+" : "";
		newKeyString += KeyboardShortCutManager.IsAlt ? "Alt+" : "";
		newKeyString += keycode.ToString();
		newKeyString = newKeyString.ToLower();

		// Uses the same store fallback as removal; if neither store accepts the update, the row
		// stays in edit mode with the old binding.
		if (Preferences_Input.Current != null)
			bUpdated = Preferences_Input.Current.UpdateShortcut(m_shortCutItem, m_prevKeyString, newKeyString);
		if (!bUpdated && Ins_Preferences_Input.Current != null)
			bUpdated = Ins_Preferences_Input.Current.UpdateShortcut(m_shortCutItem, m_prevKeyString, newKeyString);

		if(bUpdated)
		{
			// Committed before edit mode ends, so the redraw shows the new key string.
			m_prevKeyString = newKeyString;
			m_KeysLabel.color = Color.white;
			CurrentEditingItem = null;
		}
	}

	/// <summary>
	/// Accepts letters, top-row digits and punctuation, keypad and arrow keys, paging keys, Tab and
	/// Escape. The ranges rely on the numeric order of the KeyCode enum.
	/// </summary>
	static bool IsValidKeyForShortcut(KeyCode keycode)
	{
		if ((KeyCode.A <= keycode  && keycode <= KeyCode.Z) ||
			(KeyCode.Alpha0 <= keycode && keycode <= KeyCode.At) ||
			(KeyCode.LeftBracket == keycode) ||
			(KeyCode.RightBracket <= keycode && keycode <= KeyCode.BackQuote) ||
			(KeyCode.Space <= keycode && keycode <= KeyCode.Dollar) ||
			(KeyCode.Ampersand <= keycode && keycode <= KeyCode.Plus) ||
			(KeyCode.Minus <= keycode && keycode <= KeyCode.Slash) ||
			(KeyCode.Keypad0 <= keycode && keycode <= KeyCode.LeftArrow) ||
			(KeyCode.PageUp <= keycode && keycode <= KeyCode.PageDown) ||
			(KeyCode.Tab == keycode) ||
			(KeyCode.Escape == keycode))
		{
			return true;
		}
		
		return false;
	}


	public void UpdateKeyString(string newKeyString)
    {
		// Replaces the committed binding and refreshes the label without going through the stores.
		m_prevKeyString = newKeyString;
        UpdateLabelForKeyString(m_prevKeyString);
	}

	void UpdateLabelForKeyString(string text)
	{
		// A null or empty string is left as is, so the label shows blank and ToUpper is never
		// called on null.
		if (!string.IsNullOrEmpty(text))
			text = text.ToUpper();

		m_KeysLabel.text = text;
	}

	void HandleClickKeys(GameObject obj)
	{
		CurrentEditingItem = this;
	}

	void HandleHoverKeys(GameObject obj, bool isOver)
	{
		// While editing, hover leaves the sprite color alone so the editing color is not
		// overwritten.
		if (!IsEditingKeys)
		{
			if (isOver == true)
				m_KeysSprite.color = m_HoverSpriteColor;
			else
				m_KeysSprite.color = m_DefaultSpriteColor;
		}
	}

	void initEventHandler()
	{
		// Static shortcuts are never subscribed, so they cannot enter edit mode or receive keys.
		if (!m_shortCutItem.IsStaticShortcut())
		{
			if (m_KeysEventListener != null)
			{
				m_KeysEventListener.onClick += HandleClickKeys;
				m_KeysEventListener.onHover += HandleHoverKeys;
			}

			// Every non-static row listens to the shared onKey event, and HandleOnKey returns
			// early unless this row is editing.
			UICamera.onKey += HandleOnKey;
		}
	}

	// Use this for initialization
	void Start()
	{
		initEventHandler();

		if (m_shortCutItem.IsStaticShortcut())
			m_LockSprite.gameObject.SetActive(true);
	}

	void OnDestroy()
	{
		// Unsubscribing stops the static event from calling a destroyed row; removing a handler
		// that was never added, as for static shortcuts, has no effect.
		UICamera.onKey -= HandleOnKey;
	}
}
