/*
 * Self-contained yes/no window built by the static Instantiate. Before Start runs, Instantiate
 * loads the prefab, fills the texts, lays out the buttons, parents the window under an overlay
 * panel and makes it draggable. Start registers the "PopUpMessage" tag filter, shows the overlay
 * shadow and wires buttons and keyboard; OnDestroy removes the filter, hides the shadow and
 * unsubscribes. Each answer raises OnSubmit or OnCancel, if set, and then destroys the window.
 */
using System;
using UnityEngine;

public class YesNoWindow : MonoBehaviour
{
	public delegate void BoolDelegate(bool value);
	
	[SerializeField]
	private UIButton buttonYes;

	[SerializeField]
	private UIButton buttonNo;

	[SerializeField]
	private UIEventListener eventListenerClose;

	[SerializeField]
	private UILabel labelTitle;

	[SerializeField]
	private UILabel labelMsg;

	[SerializeField]
	private UILabel labelYes;

	[SerializeField]
	private UILabel labelNo;

    public Action OnCancel;

	
	public BoolDelegate OnSubmit;

	
	[SerializeField]
	private UIPanel panelMain;
	
	/// <summary>
	/// Extra vertical spacing per message line; it must be set before Text so that AdjustHeight
	/// includes it.
	/// </summary>
	public int SpaceY;

	[SerializeField]
	private UIWidget widgetMain;
	
	[SerializeField]
	private UIWidget widgetYes;
	
	[SerializeField]
	private UIWidget widgetNo;
	
	public string Title
	{
		set { labelTitle.text = value; }
	}
	
	public string Text
	{
		set
		{
			labelMsg.text = value;
			AdjustHeight();
		}
	}

	public string YesText
	{
		set { labelYes.text = value; }
	}
	
	public string NoText
	{
		set { labelNo.text = value; }
	}
	
	public static YesNoWindow Instantiate(string msg = "", string title = "", string yesText = "", string noText = "", bool center = false, int overlayIndex = 0, int spaceY = 0)
	{
		GameObject yesNoWindowObj = Instantiate(Resources.Load("UI Elements/YesNoWindow")) as GameObject;
		YesNoWindow yesNoWindow = yesNoWindowObj.GetComponent<YesNoWindow>();

		yesNoWindow.SpaceY = spaceY;

		// Null or empty arguments leave the prefab's own label text in place.
		if (!string.IsNullOrEmpty(msg))
		{
			yesNoWindow.Text = msg;
		}

		if (!string.IsNullOrEmpty(title))
		{
			yesNoWindow.Title = title;
		}

		if (!string.IsNullOrEmpty(yesText))
		{
			yesNoWindow.YesText = yesText;
		}

		if (!string.IsNullOrEmpty(noText))
		{
			yesNoWindow.NoText = noText;
		}

		// This runs after the Yes and No texts are set, so the button widths come from the final
		// labels.
		yesNoWindow.AdjustLayout();
		
		GameObject panelForOverlay = null;

		// 0 selects PanelForOverlay and any other index selects PanelForOverlayDepth1; if the
		// panel is not found, the window stays at the root but scale and position are still reset.
		if (overlayIndex == 0)
		{
			panelForOverlay = GameObject.Find("PanelForOverlay");
		}
		else
		{
			panelForOverlay = GameObject.Find("PanelForOverlayDepth1");
		}

		if (panelForOverlay != null)
		{
			yesNoWindowObj.transform.SetParent(panelForOverlay.transform);
		}
		yesNoWindowObj.transform.localScale = Vector3.one;
		yesNoWindowObj.transform.localPosition = Vector3.zero;

		UIDragObject uiDragObject = yesNoWindowObj.GetComponent<UIDragObject>();
		uiDragObject.restrictWithinPanel = true;
		uiDragObject.contentRect = yesNoWindowObj.GetComponent<UIWidget>();
		uiDragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

		if (center)
		{
			yesNoWindow.labelMsg.alignment = NGUIText.Alignment.Center;
		}

		// Like the reparenting above, this is skipped when the overlay panel is missing.
		if (panelForOverlay != null)
		{
			// Example: an overlay panel at depth 10 puts the window's panel at 12.
			yesNoWindow.panelMain.depth = panelForOverlay.GetComponent<UIPanel>().depth + 2;
		}
		
		return yesNoWindow;
	}

	private void AdjustHeight()
	{
		int numLine = 0;

		foreach (string line in labelMsg.text.Split('\n'))
		{
			// A line of 90 characters counts as 2 rows and one of 91 counts as 3; below, SpaceY is
			// added to each row's 14-unit height.
			numLine += Mathf.CeilToInt (line.Length / 45.0f);
		}
		labelMsg.maxLineCount = Mathf.Max (1, numLine);
		labelMsg.bottomAnchor.absolute = -60 - labelMsg.maxLineCount * (14 + SpaceY);
		widgetMain.height = 120 + labelMsg.maxLineCount * (14 + SpaceY) + 16;
		
		labelMsg.spacingY = SpaceY;
		
		SendMessage("UpdateAnchors");
	}

	private void AdjustLayout()
	{
		labelYes.UpdateNGUIText();

		// Each button is its printed label width plus 40, and No sits 12 to the left of Yes:
		// widths 75 and 60 put Yes's left edge at -75 and No between -147 and -87.
		int labelYesWidth = (int)(NGUIText.CalculatePrintedSize (labelYes.text, false).x + 10.0f + 30.0f);

		widgetYes.leftAnchor.absolute = -labelYesWidth;
		widgetNo.rightAnchor.absolute = widgetYes.leftAnchor.absolute - 12;

		labelNo.UpdateNGUIText ();

		int labelNoWidth = (int)(NGUIText.CalculatePrintedSize (labelNo.text, false).x + 10.0f + 30.0f);

		widgetNo.leftAnchor.absolute = widgetNo.rightAnchor.absolute - labelNoWidth;

		SendMessage("UpdateAnchors");
	}

	private void OnClickOkay()
	{
		if (OnSubmit != null)
			OnSubmit(true);
		Destroy (gameObject);
	}

	private void OnClickNo()
	{
		if (OnSubmit != null)
			OnSubmit(false);
		Destroy (gameObject);
	}

	private void OnClickCancel()
	{
		if (OnCancel != null)
			OnCancel();
		Destroy(gameObject);
	}

	private void OnDestroy()
	{
		// Undoes the tag filter and shadow added in Start; removing the handler from both managers
		// covers whichever one Start picked.
		UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
		PanelForOverlay.HideShadow();
		KeyboardShortCutManager.onKey -= HandleOnKey;
		Ins_KeyboardShortCutManager.onKey -= HandleOnKey;
	}

	private void Start()
	{
		UICamera.filterEventNotifyByTag.Add("PopUpMessage");
		EventDelegate.Add(buttonYes.onClick, OnClickOkay);
		EventDelegate.Add(buttonNo.onClick, OnClickNo);

		eventListenerClose.onClick += delegate(GameObject obj) {
			OnClickCancel();			
		};
		PanelForOverlay.ShowShadow();

		if (KeyboardShortCutManager.current != null) {
			KeyboardShortCutManager.onKey += HandleOnKey;
		} else {
			if (Ins_KeyboardShortCutManager.current != null) {
				Ins_KeyboardShortCutManager.onKey += HandleOnKey;
			}
		}
	}
	
	private void HandleOnKey (KeyCode keyCode)
	{
		// The key is flagged as handled even when a modifier is held; otherwise Escape or C
		// cancels, Y answers yes and N answers no.
		KeyboardShortCutManager.IsKeyHandled = true;
		if (KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCommand || 
		    KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsAlt)
			return;

		// Cancel
		switch (keyCode) {
		case KeyCode.Escape:
		case KeyCode.C:
			OnClickCancel ();
			break;
		case KeyCode.Y:
			OnClickOkay ();
			break;
		case KeyCode.N:
			OnClickNo ();
			break;
		default:
			break;
		}
	}
}
