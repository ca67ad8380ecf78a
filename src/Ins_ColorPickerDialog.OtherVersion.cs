/*
 * Shows a color picker popup beside a calling widget and reports picked colors through
 * onColorChange. Instantiate loads the prefab, parents it under the object named PanelForOverlay,
 * sets the starting color and positions it before Start runs. Start forwards the inner picker's
 * changes and listens to every UI click. A click outside the popup destroys it, and OnDestroy
 * drops the click listener, hides the overlay shadow and fires onClose, so closing by any route
 * notifies the caller.
 */
using UnityEngine;

public class Ins_ColorPickerDialog : MonoBehaviour {

	public delegate void ColorDelegate(Color color);
	public ColorDelegate onColorChange;

	public delegate void VoidDelegate();
	public VoidDelegate onClose;

	public ColorPickerWithInputs ColorPicker;
	public UISprite BubbleArrowTop;

	#region UIWdiget for caller
	UIWidget m_callerWidget;
	#endregion

	#region static methods
	public static Ins_ColorPickerDialog Instantiate(UIWidget callerWidget, Color color, bool useAlpha = true)
	{
		var prefab = Resources.Load("UI Elements/InstructionMaker/Ins_ColorPickerDialog");
		var go = (GameObject)GameObject.Instantiate(prefab);

		go.transform.SetParent(GameObject.Find("PanelForOverlay").transform);

		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;

		var effect = go.GetComponent<Ins_ColorPickerDialog>();

		// Without alpha, the alpha slider is hidden, the popup shrinks to a height of 190 and the
		// starting color is made opaque.
		if (useAlpha == false)
		{
			effect.ColorPicker.Alpha_Texture.gameObject.SetActive(false);

			effect.GetComponent<UIWidget>().height = 190;
			color.a = 1.0f;
		}
		effect.ColorPicker.Color = color;
		effect.m_callerWidget = callerWidget;
		effect.UpdatePosition();

		return effect;
	}

	#endregion

	void Start ()
	{
		initComponents();
		initEventListener();

		UICamera.onClick += HandleClick;

		PanelForOverlay.ShowShadow();
	}

	void OnDestroy()
	{
		UICamera.onClick -= HandleClick;
		PanelForOverlay.HideShadow();

		if (onClose != null)
		{
			onClose();
		}

	}

	void initComponents()
	{

	}

	void initEventListener()
	{
		this.ColorPicker.onColorChange = delegate (Color color)
		{
			this.OnUpdateColorPicker(color);
		};

	}

	void HandleClick(GameObject go)
	{
		var bounds = this.GetComponent<UIWidget>().CalculateBounds();
		Vector3 clickedPos = (Vector3)(this.transform.worldToLocalMatrix * UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition)) - this.transform.localPosition;

		// Clicks inside the popup, including on the picker itself, keep it open; destroying the
		// object leads to OnDestroy and onClose.
		if (bounds.Contains(clickedPos) == false)
		{
			GameObject.Destroy(this.gameObject);
		}
	}

	void UpdatePosition()
	{
		// no caller widget

		if (m_callerWidget == null)
		{
			return;
		}

		// variables
		var tf = transform.parent;
		var panel = tf.GetComponent<UIPanel>();
		var bounds = m_callerWidget.CalculateBounds(tf);
		var widget = GetComponent<UIWidget>();

		float offsetToCaller = 10.0f;
		float minPosX = bounds.max.x;
		float maxPosY_1 = bounds.min.y - offsetToCaller;
		// maxPosY_1 puts the popup's top 10 units below the caller; maxPosY_2 is the top at which
		// its bottom sits half a panel height below the parent's origin. Example: panel 600 and
		// popup 190 give -110, so a caller ending at -50 (top -60) gets the popup below it with
		// the arrow, while one ending at -200 (-210) has the top clamped to -110 and the arrow
		// hidden.
		float maxPosY_2 = widget.height - (panel.height / 2);

		// if we can, we display the color picker bottom.
		if (maxPosY_1 > maxPosY_2)
		{
			Vector3 localePos = new Vector3(minPosX, maxPosY_1, 0);
			localePos -= new Vector3(widget.width * (1f - widget.pivotOffset.x), widget.height * (1f - widget.pivotOffset.y), 0f);

			transform.localPosition = localePos;
			BubbleArrowTop.gameObject.SetActive(true);
		}

		// if not, then we display the color picker top.
		else
		{
			Vector3 localePos = new Vector3(minPosX, maxPosY_2, 0);
			localePos -= new Vector3(widget.width * (1f - widget.pivotOffset.x), widget.height * (1f - widget.pivotOffset.y), 0f);

			transform.localPosition = localePos;
			BubbleArrowTop.gameObject.SetActive(false);
		}
	}

	public void OnUpdateColorPicker(Color color)
	{
		if (this.onColorChange != null)
		{
			onColorChange(color);
		}
	}

}
