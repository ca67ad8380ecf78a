/*
 * Opens a color picker pop-up from a Resources prefab, parents it under the object named
 * PanelForOverlay and places it beside the widget that opened it. The static Instantiate sets the
 * starting color and position; Start then sends the picker's changes out through onColorChange,
 * subscribes to every UI click and shows the overlay shadow. A click whose mouse position falls
 * outside the dialog's bounds destroys it, and OnDestroy removes the click handler, hides the
 * shadow and raises onClose.
 */
using UnityEngine;

public class Ins_ColorPickerDialog : MonoBehaviour {
	public delegate void ColorDelegate(Color color);
	public delegate void VoidDelegate();
	

	//Events
	public ColorDelegate onColorChange;
	public VoidDelegate onClose;
	//UI Elements
	public ColorPickerWithInputs ColorPicker;
	public UISprite BubbleArrowTop;


	UIWidget m_callerWidget;
	/// <summary>
	/// m_callerWidget is set only here, so UpdatePosition has nothing to align to otherwise. With
	/// useAlpha false the alpha strip is hidden, the dialog height becomes 190 and the color's
	/// alpha is forced to 1 before the picker gets it.
	/// </summary>
	public static Ins_ColorPickerDialog Instantiate(UIWidget callerWidget, Color color, bool useAlpha = true) {
		//Instantiate dialog
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("UI Elements/InstructionMaker/Ins_ColorPickerDialog"));

		//attach to DialogRoot
		go.transform.parent = GameObject.Find("PanelForOverlay").transform;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		//Init UI/events
		Ins_ColorPickerDialog comp = go.GetComponent<Ins_ColorPickerDialog>();
		if (!useAlpha) {
			comp.ColorPicker.Alpha_Texture.gameObject.SetActive(false);
			comp.GetComponent<UIWidget>().height = 190;
			color.a = 1;
		}
		comp.ColorPicker.Color = color;
		comp.m_callerWidget = callerWidget;
		comp.UpdatePosition();
		return comp;
	}

	void Start() {
		initComponents();
		initEventListener();

		UICamera.onClick += HandleClick;
		PanelForOverlay.ShowShadow();
	}

	void OnDestroy() {
		UICamera.onClick -= HandleClick;
		PanelForOverlay.HideShadow();
		if (onClose != null) {
			onClose();
		}
	}

	void initComponents() {

	}

	void initEventListener() {
		ColorPicker.onColorChange = (Color color) => {
			OnUpdateColorPicker(color);
		};
	}

	void HandleClick(GameObject go) {
		Bounds bounds = GetComponent<UIWidget>().CalculateBounds();
		Vector3 pos = ((Vector3)(transform.worldToLocalMatrix * UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition))) - transform.localPosition;
		if (!bounds.Contains(pos)) {
			Destroy(gameObject);
		}
	}

	void UpdatePosition() {
		if (m_callerWidget == null) {
			return;
		}
		Transform parent = transform.parent;

		UIPanel panel = parent.GetComponent<UIPanel>();
		Bounds callerWidgetBounds = m_callerWidget.CalculateBounds(parent);
		UIWidget widget = GetComponent<UIWidget>();

		float offset = 10;
		float x = callerWidgetBounds.max.x;
		float bottomY = callerWidgetBounds.min.y - offset;
		float topY = widget.height - panel.height / 2.0f;
		Vector3 newPos;
		// Both branches put the dialog's top-right corner at (x, y) whatever its pivot. Example:
		// panel height 600 and dialog height 250 give topY -50; a caller bottom at 100 gives
		// bottomY 90, so the dialog opens below with the arrow, while a caller bottom at -100
		// gives -110, so the dialog is raised to -50 and its bottom sits at -300.
		if (bottomY > topY) {
			//display at bottom (the content at the bottom has greater height than the caller's top)
			newPos = new Vector3(x, bottomY, 0);
			newPos -= new Vector3(widget.width * (1 - (widget.pivotOffset.x)),
												widget.height * (1 - widget.pivotOffset.y), 0);
			transform.localPosition = newPos;
			BubbleArrowTop.gameObject.SetActive(true);
		}
		else {
			//display at top
			newPos = new Vector3(x, topY, 0);
			newPos -= new Vector3(widget.width * (1 - (widget.pivotOffset.x)),
								widget.height * (1 - widget.pivotOffset.y), 0);
			transform.localPosition = newPos;
			BubbleArrowTop.gameObject.SetActive(false);
		}

	}

	public void OnUpdateColorPicker(Color color) {
		if (onColorChange != null) {
			onColorChange(color);
		}
	}

}
