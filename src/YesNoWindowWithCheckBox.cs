/*
 * Yes/no window with a checkbox, whose answer callback receives three flags: whether Yes was
 * chosen, whether the window was closed instead, and the checkbox state. Awake looks up the child
 * labels, sprite and buttons by path, and it runs as the active prefab is instantiated, so the
 * static Instantiate can fill the texts and the initial checkbox right afterwards. Start registers
 * the "PopUpMessage" tag filter and shows the overlay shadow, and OnDestroy removes both.
 */
using UnityEngine;

public class YesNoWindowWithCheckBox : MonoBehaviour
{
	public delegate void BoolBoolBoolDelegate(bool isYes, bool isCancel, bool isChecked);
	public BoolBoolBoolDelegate onSubmit;

	private UILabel uiTitle;
	private UILabel uiMessage;
	private UILabel uiCheckBoxMessage;
	private UISprite uiCheckBoxValue;
	/// <summary>
	/// Mirrors the checkbox sprite; setCheckBoxValue is the only place that changes either of them.
	/// </summary>
	private bool isChecked;
	private UIEventListener uiCheckBoxEventListener;
	
	private UIButton uiOkay;
	private UIButton uiNo;
	
	private void setTitle(string value)
	{
		uiTitle.text = value;
	}
	
	private void setMessage(string value)
	{
		uiMessage.text = value;
		adjustHeight ();
	}
	
	private void setCheckBoxMessage(string value)
	{
		uiCheckBoxMessage.text = value;
		adjustHeight ();
	}
	
	private void setCheckBoxValue(bool value)
	{
		isChecked = value;
		if (isChecked) {
			uiCheckBoxValue.spriteName = "checkbox-checked";
		} else {
			uiCheckBoxValue.spriteName = "checkbox-unchecked";
		}
	}
	
	private void toggleCheckBox()
	{
		setCheckBoxValue (!isChecked);
	}
	
	public static YesNoWindowWithCheckBox Instantiate(string msg = "", string title = "", string checkBoxMsg = "", bool checkBoxValue = false)
	{
		GameObject yesNoWindowObj = Instantiate(Resources.Load("UI Elements/YesNoWindowWithCheckBox")) as GameObject;
		YesNoWindowWithCheckBox yesNoWindow = yesNoWindowObj.GetComponent<YesNoWindowWithCheckBox>();

		if (!string.IsNullOrEmpty(msg))
		{
			yesNoWindow.setMessage(msg);
		}

		if (!string.IsNullOrEmpty(title))
		{
			yesNoWindow.setTitle(title);
		}

		if (!string.IsNullOrEmpty(checkBoxMsg))
		{
			yesNoWindow.setCheckBoxMessage(checkBoxMsg);
		}
		
		// This is called unconditionally, so the sprite always matches checkBoxValue, which
		// defaults to false.
		yesNoWindow.setCheckBoxValue(checkBoxValue);
		
		// アラートをフロント表示するためにパネルに入れ子にする
		GameObject panelForOverlay = GameObject.Find("PanelForOverlay");

		// Only PanelForOverlay is tried; without it the window stays at the root.
		if (panelForOverlay != null)
		{
			yesNoWindowObj.transform.SetParent(panelForOverlay.transform);
		}
		yesNoWindowObj.transform.localScale = Vector3.one;
		yesNoWindowObj.transform.localPosition = Vector3.zero;

		return yesNoWindow;
	}
	
	void getChildComponents ()
	{
		// If any of these prefab children is renamed, Find returns null and the following call
		// throws.
		uiTitle = transform.Find ("Panel").Find ("Title").Find ("Label").GetComponent<UILabel>();
		uiMessage = transform.Find ("Panel").Find ("Msg").GetComponent<UILabel>();
		
		var uiCheckBox = transform.Find ("Panel").Find ("CheckBox");
		uiCheckBoxMessage = uiCheckBox.Find ("Label").GetComponent<UILabel>();
		
		uiCheckBoxValue = uiCheckBox.Find ("Value").GetComponent<UISprite>();
		uiCheckBoxEventListener = uiCheckBox.Find ("Value").GetComponent<UIEventListener>();
		
		uiOkay = transform.Find ("Panel").Find ("Okay").GetComponent<UIButton>();
		uiNo = transform.Find ("Panel").Find ("No").GetComponent<UIButton>();
	}

	void initEventHandler ()
	{
		EventDelegate.Add (uiOkay.onClick, OnClickOkay);
		EventDelegate.Add (uiNo.onClick, OnClickNo);
		
		// A checkbox click only flips isChecked and the sprite; the caller gets the value only
		// with the final answer.
		uiCheckBoxEventListener.onClick += delegate(GameObject obj) {
			toggleCheckBox();
		};
		
		var uiCancel = transform.Find ("Panel").Find ("Title").Find ("Close");
		var uiCancelEventListener = uiCancel.GetComponent<UIEventListener>();
		uiCancelEventListener.onClick += delegate(GameObject obj) {
			OnClickCancel ();
		};
	}
	
	void adjustHeight ()
	{
	}
	
	/// <summary>
	/// Okay sends (true, false, isChecked), No sends (false, false, isChecked), and Close sends
	/// (false, true, isChecked).
	/// </summary>
	void OnClickOkay ()
	{
		if (onSubmit != null) {
			onSubmit(true, false, isChecked);
		}
		Destroy (gameObject);
	}
	
	void OnClickNo ()
	{
		if (onSubmit != null) {
			onSubmit (false, false, isChecked);
		}
		Destroy (gameObject);
	}

	private void OnClickCancel()
	{
		if (onSubmit != null) {
			onSubmit (false, true, isChecked);
		}
		Destroy (gameObject);
	}

	void OnDestroy ()
	{
		UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
		PanelForOverlay.HideShadow();
	}
	
	void Awake ()
	{
		getChildComponents ();
		initEventHandler ();
	}

	void Start ()
	{
		UICamera.filterEventNotifyByTag.Add("PopUpMessage");
		PanelForOverlay.ShowShadow();
	}
}
