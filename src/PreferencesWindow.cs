/*
 * A preferences dialog with per-instance OnOkay and OnCancel callbacks. Okay runs OnOkay, saves
 * all preferences through the Preferences.Instance fetched in Start, and destroys the window.
 * Closing with IsChanged set asks whether to save before closing.
 */
using System;
using UnityEngine;

public class PreferencesWindow : MonoBehaviour
{
	public delegate void VoidDelegate();

	private Preferences _preferences;

	public VoidDelegate OnOkay;

	public VoidDelegate OnCancel;

	[SerializeField] private UIScrollBar generalScrollBar;

	public bool IsChanged { get; set; }

	/// <summary>
	/// OnOkay runs before SaveAll, so anything it writes into preferences is included in the save.
	/// </summary>
	public void OnHandleOkay()
	{
		if (OnOkay != null)
		{
			OnOkay();
		}
		_preferences.SaveAll();
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public void OnHandleClose()
	{
		if (!IsChanged)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		SaveNoCancelMessageDialog saveNoCancelMessageDialog = SaveNoCancelMessageDialog.Instantiate();
		saveNoCancelMessageDialog.Text = "Do you want to save any changes?";
		// Choosing save goes through OnHandleOkay, which saves and destroys the window. Choosing
		// not to save runs OnCancel and destroys the window without saving.
		saveNoCancelMessageDialog.onSubmit = (SaveNoCancelMessageDialog.BoolDelegator)(object)Delegate.Combine(saveNoCancelMessageDialog.onSubmit, (SaveNoCancelMessageDialog.BoolDelegator)delegate(bool isSave)
		{
			if (isSave)
			{
				OnHandleOkay();
			}
			else
			{
				if (OnCancel != null)
				{
					OnCancel();
				}
				UnityEngine.Object.Destroy(base.gameObject);
			}
		});
	}

	private void initEventListener()
	{
		EventDelegate.Add(base.transform.Find("Title").Find("CloseButton").GetComponent<UIButton>().onClick, OnHandleClose);
		EventDelegate.Add(base.transform.Find("Contents").Find("Okay").GetComponent<UIButton>().onClick, OnHandleOkay);
	}

	private void Start()
	{
		initEventListener();
		_preferences = Preferences.Instance;
	}

	private void OnDestroy()
	{
		IsChanged = false;
	}
}
