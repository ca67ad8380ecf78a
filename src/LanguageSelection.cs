using UnityEngine;

/// <summary>
/// Attach this script to a popup list and it will be populated with the list of available languages.
/// </summary>

[RequireComponent(typeof(UIPopupList))]
[AddComponentMenu("NGUI/Interaction/Language Selection")]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;
	bool mStarted = false;

	void Awake () { mList = GetComponent<UIPopupList>(); }

	void Start ()
	{
		mStarted = true;
		Refresh();
		// The handler reads UIPopupList.current, the list that raised the change.
		EventDelegate.Add(mList.onChange, delegate() { Localization.language = UIPopupList.current.value; });
	}

	/// <summary>
	/// Skipped on the first enable, which runs before Start; Start refreshes then.
	/// </summary>
	void OnEnable () { if (mStarted) Refresh(); }

	/// <summary>
	/// Localize the specified list of languages.
	/// </summary>

	public void Refresh ()
	{
		if (mList != null && Localization.knownLanguages != null)
		{
			mList.Clear();
			for (int i = 0, imax = Localization.knownLanguages.Length; i < imax; ++i)
				mList.items.Add(Localization.knownLanguages[i]);
			mList.value = Localization.language;
		}
	}

	/// <summary>
	/// Rebuilds the list so the selection follows Localization.language after a localization
	/// change.
	/// </summary>
	void OnLocalize () { Refresh(); }
}
