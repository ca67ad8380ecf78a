/*
 * Base yes/no dialog that a caller configures through Init. Start then parents it under one of two
 * overlay panels, places a shadow just beneath it, and wires buttons and keyboard shortcuts. Init
 * copies texts and options into labels and fields, resizing the message area and the button row.
 * Start needs the IOverlayShadowRoot supplied by the [Inject] Init, and it ends with the virtual
 * InitEventHandler that subclasses extend. Every answer raises its event and then destroys the
 * object, and OnDestroy disposes the shadow and drops the keyboard subscription.
 */
using System;
using UnityEngine;
using Studio.View.Overlay;
using Zenject;

public class YesNoDialog : MonoBehaviour
{
	[SerializeField]
	protected UIPanel _panelMain;

	[SerializeField]
	protected UIWidget _widgetMain;
	
	[SerializeField]
	protected UIWidget _widgetYes;

	[SerializeField]
	protected UIWidget _widgetNo;

	[SerializeField]
	protected UILabel _labelTitle;
	
	[SerializeField]
	protected UILabel _labelMsg;

	[SerializeField]
	protected UILabel _labelYes;

	[SerializeField]
	protected UILabel _labelNo;

	[SerializeField]
	protected UIButton _buttonYes;

	[SerializeField]
	protected UIButton _buttonNo;

	[SerializeField]
	protected UIEventListener _eventListenerClose;

	private IOverlayShadowRoot _overlayShadowRoot;
	private IOverlayShadow _overlayShadow;

	public event Action<bool> OnSubmit;
	public event Action OnCancel;
	
	protected Script.UI_Script.PopUpDialog.PanelForOverlayT PanelForOverlay;

	protected bool _centerAlign;
	
	protected int SpaceY;

	protected virtual void Start()
	{
		// This runs again here, so the button row is laid out from the prefab's label texts even
		// if Init was never called.
		AdjustLayout();
		
		GameObject panelForOverlay = null;

		// ONE picks PanelForOverlay; any other value picks PanelForOverlayDepth1.
		if (PanelForOverlay == Script.UI_Script.PopUpDialog.PanelForOverlayT.ONE)
		{
			panelForOverlay = GameObject.Find("PanelForOverlay");
		}
		else
		{
			panelForOverlay = GameObject.Find("PanelForOverlayDepth1");
		}

        if (panelForOverlay != null)
        {
            transform.SetParent(panelForOverlay.transform);
        }
		transform.localScale = Vector3.one;
		transform.localPosition = Vector3.zero;

		BlockUIInput(panelForOverlay);
		UIDragObject uiDragObject = GetComponent<UIDragObject>();
		uiDragObject.restrictWithinPanel = true;
		uiDragObject.contentRect = GetComponent<UIWidget>();
		uiDragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

		if (_centerAlign)
		{
			_labelMsg.alignment = NGUIText.Alignment.Center;
		}
		// With an overlay panel found, the dialog panel goes two above it so that it sits over the
		// shadow.
		if (panelForOverlay != null)
		{
			_panelMain.depth = panelForOverlay.GetComponent<UIPanel>().depth + 2;
		}
		InitEventHandler();
	}
	
	protected void BlockUIInput(GameObject gameObjectForOverlay)
	{
		int depth = 0;
		if (gameObjectForOverlay != null)
		{
			depth = gameObjectForOverlay.GetComponent<UIPanel>().depth;
		}
		// Example: an overlay panel at depth 10 and _widgetMain at depth 5 give shadow depth 14;
		// with no overlay panel the panel depth counts as 0. _overlayShadowRoot must already be
		// injected, or this call throws.
		int shadowDepth = _widgetMain.depth + depth - 1;
		_overlayShadow = _overlayShadowRoot.Create(shadowDepth, this.tag, true);
	}

	public void Init(Script.UI_Script.PopUpDialog.YesNoDialogInitializationData initializationData)
	{
		// SpaceY is copied first because the Text setter runs AdjustHeight, which reads it.
		SpaceY = initializationData.SpaceY;
		Text = initializationData.Text;
		Title = initializationData.Title;
		YesText = initializationData.YesText;
		NoText = initializationData.NoText;
		_centerAlign = initializationData.CenterAlign;
		PanelForOverlay = initializationData.PanelForOverlay;
		AdjustLayout();
	}
	
	protected string Title
	{
		set { _labelTitle.text = value; }
	}

	protected string Text
	{
		set
		{
			_labelMsg.text = value;
			AdjustHeight();
		}
	}

	protected string YesText
	{
		set { _labelYes.text = value; }
	}

	protected string NoText
	{
		set { _labelNo.text = value; }
	}

	protected void AdjustHeight()
	{
		int numLine = 0;

		foreach (string line in _labelMsg.text.Split('\n'))
		{
			// Each newline-separated line counts as ceil(length / 45) rows: a 100-character line
			// and a 5-character line give 3 + 1 = 4, and empty text gives 0, which is raised to 1
			// below.
			numLine += Mathf.CeilToInt (line.Length / 45.0f);
		}
		_labelMsg.maxLineCount = Mathf.Max (1, numLine);
		// With 4 rows and SpaceY 0, the bottom anchor moves to -60 - 56 = -116 and the widget
		// height becomes 120 + 56 + 16 = 192.
		_labelMsg.bottomAnchor.absolute = -60 - _labelMsg.maxLineCount * (14 + SpaceY);
		_widgetMain.height = 120 + _labelMsg.maxLineCount * (14 + SpaceY) + 16;
		_labelMsg.spacingY = SpaceY;
		SendMessage("UpdateAnchors");
	}

	protected void AdjustLayout()
	{
		_labelYes.UpdateNGUIText();

		// Button width is the printed label width plus 40, so a label 35 wide gives 75.
		int labelYesWidth = (int)(NGUIText.CalculatePrintedSize (_labelYes.text, false).x + 10.0f + 30.0f);

		_widgetYes.leftAnchor.absolute = -labelYesWidth;
		// C#'s % keeps the sign, so -75 % 2 is -1 and the anchor becomes -76; even values stay as
		// they are. The No button's right edge then sits 12 further left, at -88.
		_widgetYes.leftAnchor.absolute += _widgetYes.leftAnchor.absolute % 2;

		_widgetNo.rightAnchor.absolute = _widgetYes.leftAnchor.absolute - 12;

		_labelNo.UpdateNGUIText ();

		int labelNoWidth = (int)(NGUIText.CalculatePrintedSize (_labelNo.text, false).x + 10.0f + 30.0f);

		// Example: a No label 20 wide gives width 60, so from -88 the left anchor becomes -148,
		// which is already even.
		_widgetNo.leftAnchor.absolute = _widgetNo.rightAnchor.absolute - labelNoWidth;
		_widgetNo.leftAnchor.absolute += _widgetNo.leftAnchor.absolute % 2;

		SendMessage("UpdateAnchors");
	}

	protected void OnClickOkay()
	{
		if (OnSubmit != null)
			OnSubmit(true);
		Destroy (gameObject);
	}

	protected void OnClickNo()
	{
		if (OnSubmit != null)
			OnSubmit(false);
		Destroy (gameObject);
	}

	protected void OnClickCancel()
	{
		if (OnCancel != null)
			OnCancel();
		Destroy (gameObject);
	}
	
	protected void OnDestroy()
	{
		// The null-conditional covers destruction before Start created the shadow. Removing a
		// handler that was never added does nothing, so unsubscribing from both managers is
		// harmless.
		_overlayShadow?.Dispose();
		KeyboardShortCutManager.onKey -= HandleOnKey;
		Ins_KeyboardShortCutManager.onKey -= HandleOnKey;
	}

	protected virtual void InitEventHandler ()
	{
		EventDelegate.Add (_buttonYes.onClick, OnClickOkay);
		EventDelegate.Add (_buttonNo.onClick, OnClickNo);

		_eventListenerClose.onClick += delegate(GameObject obj) {
			OnClickCancel ();			
		};

		// Subscribes to only one manager, preferring KeyboardShortCutManager when it has a current
		// instance.
		if (KeyboardShortCutManager.current != null) {
			KeyboardShortCutManager.onKey += HandleOnKey;
		} else {
			if (Ins_KeyboardShortCutManager.current != null) {
				Ins_KeyboardShortCutManager.onKey += HandleOnKey;
			}
		}
	}
	
	protected void HandleOnKey (KeyCode keyCode)
	{
		// The key is flagged as handled before the modifier check, so a key pressed with Shift,
		// Command, Ctrl or Alt is flagged too but triggers nothing here.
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
	
	[Inject]
	public void Init(IOverlayShadowRoot overlayShadowRoot)
	{
		_overlayShadowRoot = overlayShadowRoot;
	}
}
