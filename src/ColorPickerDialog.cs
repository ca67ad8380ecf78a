/*
 * Shows a draggable color picker dialog over the overlay panel and reports the chosen color
 * through delegates. Instantiate stores the starting color in both the dialog and its picker
 * before Start runs. Start then finds the preview sprite, paints it, and routes every picker
 * change through SetColor, which keeps m_color, the sprite and onColorChange in step. Okay hands
 * the last m_color to onOkay, Cancel calls onCancel, and both destroy the dialog.
 */
using UnityEngine;

public class ColorPickerDialog : MonoBehaviour
{
	private Color m_color = Color.white;
	
	public delegate void ColorDelegate(Color color);
	public ColorDelegate onColorChange;
	public ColorDelegate onOkay;

	public delegate void VoidDelegate();
	public VoidDelegate onCancel;

	public ColorPickerWithInputs ColorPicker;
	private UISprite m_colorSprite;

	
	public static ColorPickerDialog Instantiate (Color color)
	{
		GameObject prefObj = (GameObject)Resources.Load ("UI Elements/ColorPickerDialog");
		// With one argument this resolves to UnityEngine.Object.Instantiate, not to the Color
		// overload declared in this class.
		GameObject dialogObject = Instantiate (prefObj);
		dialogObject.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
		dialogObject.transform.localScale = Vector3.one;
		dialogObject.transform.localPosition = Vector3.zero;
		UIDragObject uiDragObject = dialogObject.transform.GetComponent<UIDragObject>();
		uiDragObject.restrictWithinPanel = true;
		uiDragObject.contentRect = dialogObject.GetComponent<UIWidget>();
		uiDragObject.panelRegion = UIRoot.list [0].GetComponent<UIPanel>();
		ColorPickerDialog dialog = dialogObject.GetComponent<ColorPickerDialog>();
		dialog.m_color = dialog.ColorPicker.Color = color;

		return dialog;
	}
	
	void initComponents ()
	{
		m_colorSprite = transform.Find ("Panel").Find ("Sprite").GetComponent<UISprite>();
		// If onColorChange is already assigned, it fires here once with the starting color.
		SetColor(m_color, true);
	}
	
	void initEventHandler ()
	{
		ColorPicker.onColorChange = delegate(Color color) {
			SetColor(color);
		};
		
		EventDelegate.Add ( transform.Find ("Panel").Find ("Cancel").GetComponent<UIButton>().onClick, delegate() {
			if (onCancel != null) {
				onCancel();
			}
			Destroy(gameObject);
		});
		
		EventDelegate.Add ( transform.Find ("Panel").Find ("Okay").GetComponent<UIButton>().onClick, delegate() {
			if (onOkay != null) {
				onOkay(m_color);
			}
			Destroy(gameObject);
		});
	}

	void SetColor(Color newColor, bool forced = false)
	{		
		m_color = newColor;
		m_colorSprite.color = newColor;
		if(onColorChange != null) {
			onColorChange(newColor);
		}
	}
	
	void Start ()
	{
		initComponents ();
		initEventHandler ();
	}
	
	void Update ()
	{
	}
}
