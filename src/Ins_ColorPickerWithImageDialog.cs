/*
 * Pop-up dialog with tabs for picking a color and a background image, created by the static
 * Instantiate under the overlay panel and placed beside the calling widget. Each edit is reported
 * through a public callback: color through onColorChange, the raw image bytes through
 * onImageChange, display type and scale through their own delegates, and closing through onClosed.
 * Start caches the tab highlights, syncs the type label, slider and scale input to
 * m_imageDisplayType and m_imageScale, then wires the controls. The scale controls are usable only
 * while an image is loaded and the type is Center or Tile, and a click outside the dialog closes
 * it unless the type list is open.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;

public class Ins_ColorPickerWithImageDialog : MonoBehaviour {
	public delegate void ColorDelegate(Color color);
	public delegate void ImageDisplayTypeDelegate(Ins_ImageDisplayT type);
	public delegate void ImageScaleDelegate(float scale);
	public delegate void VoidDelegate();

	//Events
	public ColorDelegate onColorChange;
	public Action<byte[]> onImageChange;
	public ImageDisplayTypeDelegate onImageDisplayTypeChange;
	public ImageScaleDelegate onImageScaleChange;
	public VoidDelegate onClosed;
	//UI Elements
	public ColorPickerWithInputs ColorPicker;

	List<UISprite> m_tabHighlightSprList = new List<UISprite>();

	public UISprite BubbleArrowTop;


	UIWidget m_callerWidget;

	public SBTabControl TabControl;
	public SBButton DeleteImage;
	public SBButton ChooseImage;
	public UITexture ImageTexture;
	public UIWidget ImageFitWidget;
	public UIWidget ImageScaleWidget;
	public SBPopupListRoot ImageDisplayTypePopUpRoot;
	public Ins_ImageDisplayT m_imageDisplayType = Ins_ImageDisplayT.Center;
	public UIInput ImageScaleInput;
	public UISlider ImageScaleSlider;
	public float m_imageScale = 1f;
	/// <summary>
	/// The starting image goes through OnUpdateBackgroundImage here, before the caller can assign
	/// onImageChange from the returned component, so the initial image sets up the preview and
	/// buttons without reaching that callback.
	/// </summary>
	public static Ins_ColorPickerWithImageDialog Instantiate(UIWidget callerWidget, Color color, byte[] imageData) {
		//Instantiate dialog
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("UI Elements/InstructionMaker/Ins_ColorPickerWithImageDialog"));

		//attach to DialogRoot
		go.transform.parent = GameObject.Find("PanelForOverlay").transform;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;

		//Init UI/events
		Ins_ColorPickerWithImageDialog comp = go.GetComponent<Ins_ColorPickerWithImageDialog>();
		comp.ColorPicker.Color = color;
		comp.OnUpdateBackgroundImage(imageData);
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
		if (onClosed != null) {
			onClosed();
		}
	}

	/// <summary>
	/// Highlights are cached in tab-button order so that the index given to onActived selects the
	/// matching entry in m_tabHighlightSprList.
	/// </summary>
	void initComponents() {
		foreach (SBButton tabButton in TabControl.m_tabButtonList) {
			m_tabHighlightSprList.Add(tabButton.transform.Find("Sprite").GetComponent<UISprite>());
		}
		ImageDisplayTypePopUpRoot.transform.Find("name").GetComponent<UILabel>().text = Ins_ImageDisplay_PopUp.GetItemDisplayName(m_imageDisplayType);
		ImageScaleSlider.Set(m_imageScale, false);
		UpdateImageScaleInput(m_imageScale);
		SetEnableImageScale(ImageTexture.mainTexture != null && 
									(m_imageDisplayType == Ins_ImageDisplayT.Center || m_imageDisplayType == Ins_ImageDisplayT.Tile));
	}

	void initEventListener() {
		// Only the chosen tab's highlight stays active, and the dialog takes that tab's content
		// height; the reposition follows because the above-or-below choice depends on that height.
		TabControl.onActived = (int index) => {
			for (int i = 0; i < m_tabHighlightSprList.Count; i++) {
				m_tabHighlightSprList[i].gameObject.SetActive(i == index);
			}
			transform.GetComponent<UIWidget>().height = TabControl.m_ContentList[index].GetComponent<UIWidget>().height;
			UpdatePosition();
		};
		ColorPicker.onColorChange = (Color color) => {
			OnUpdateColorPicker(color);
		};	
		EventDelegate.Add(DeleteImage.onClick, () => {
			OnUpdateBackgroundImage(null);
		});
		EventDelegate.Add(ChooseImage.onClick, () => {
			FileBrowserHelper.Current.SelectInstructionBackgroundImage((string filename) => {
				try {
					OnUpdateBackgroundImage(System.IO.File.ReadAllBytes(filename));
				} catch (Exception ex) {
					Debug.LogException(ex);
					OnUpdateBackgroundImage(null);
					OkayWindow.Instantiate("Failed to load image \"" + filename + "\"", "Image Load Failed");
				}
			});
		});
		ImageDisplayTypePopUpRoot.onSelectMenuItem = OnChangeBackgroundImageDisplayType;
		// The slider value is rounded to two decimals, so the scale moves in whole-percent steps
		// before the input text and listeners are updated.
		EventDelegate.Set(ImageScaleSlider.onChange, () => {
			float newValue = (float)Math.Round(ImageScaleSlider.value, 2);
			UpdateImageScaleInput(newValue);
			OnChangeBackgroundImageScale(newValue);
		});
		// Accepts text with or without a trailing percent sign, so "150%" and "150" both give a
		// scale of 1.5; text that doesn't parse changes nothing. The slider is set with notify
		// false so its own onChange handler doesn't run again in response.
		EventDelegate.Set(ImageScaleInput.onChange, () => {
			string valueStr = ImageScaleInput.value;
			if (valueStr.EndsWith("%")) {
				valueStr = valueStr.Substring(0, valueStr.Length - 1);
			}
			float value;
			if (float.TryParse(valueStr, out value)) {
				float scale = value / 100;
				ImageScaleSlider.Set(scale, false);
				OnChangeBackgroundImageScale(scale);
			}
		});
		// While focused, the input shows the bare number with float validation and all of it
		// selected; on deselect it is reformatted from m_imageScale, so leftover unparsable text
		// is replaced by the last accepted scale.
		EventDelegate.Set(ImageScaleInput.onSelected, () => {
			ImageScaleInput.Set((m_imageScale * 100).ToString(), false);
			ImageScaleInput.validation = UIInput.Validation.Float;
			ImageScaleInput.selectionStart = 0;
			ImageScaleInput.selectionEnd = ImageScaleInput.value.Length;
		});
		EventDelegate.Set(ImageScaleInput.onDeselected, () => {
			ImageScaleInput.validation = UIInput.Validation.None;
			UpdateImageScaleInput(m_imageScale);
		});
	}

	/// <summary>
	/// While the display-type list is open, no click closes the dialog.
	/// </summary>
	void HandleClick(GameObject go) {
		if (ImageDisplayTypePopUpRoot.isOpen) {
			return;
		}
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
		// The dialog's top-right corner is placed at (x, y) whatever the pivot; below the caller
		// when bottomY is higher than topY, otherwise at topY, where the dialog's bottom edge sits
		// at minus half the panel height, and the arrow is hidden.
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

	/// <summary>
	/// A scale of 1.25 is shown as "125%".
	/// </summary>
	void UpdateImageScaleInput(float value) {
		ImageScaleInput.Set(string.Format("{0}%", value * 100), false);
	}

	/// <summary>
	/// Disabled controls are drawn at quarter alpha; turning off the popup root's collider stops
	/// the type list from opening.
	/// </summary>
	void SetEnableImageFit(bool isEnabled) {
		ImageFitWidget.alpha = isEnabled ? 1f : 0.25f;
		ImageDisplayTypePopUpRoot.GetComponent<BoxCollider>().enabled = isEnabled;
	}
	void SetEnableImageScale(bool isEnabled) {
		ImageScaleWidget.alpha = isEnabled ? 1f : 0.25f;
		ImageScaleSlider.enabled = isEnabled;
		ImageScaleInput.enabled = isEnabled;
	}

	public void OnUpdateColorPicker(Color color) {
		if (onColorChange != null) {
			onColorChange(color);
		}
	}

	/// <summary>
	/// A null array clears the preview and turns off the fit and scale controls; any other array is
	/// decoded into a new texture.
	/// </summary>
	public void OnUpdateBackgroundImage(byte[] imageData) {

		bool hasImage = imageData != null;
		if (!hasImage) {
			ImageTexture.mainTexture = null;
			ImageTexture.gameObject.SetActive(false);			
		}
		else {
			int dimension = ImageTexture.GetComponent<UIWidget>().width;
			Texture2D tex = new Texture2D(dimension, dimension);
			tex.LoadImage(imageData);
			ImageTexture.mainTexture = tex;
			float scaleX = 1;
			float scaleY = 1;
			// Shrinks one axis so the image keeps its aspect ratio inside the preview widget.
			// Example: a 200x100 preview and a 120x100 image give scaleY = 200/100 * 100/120 ≈
			// 1.67, which is over 1, so scaleX becomes 0.6 and scaleY 1, drawing 120x100.
			if (tex.width > tex.height) {
				scaleY = (float)ImageTexture.width / ImageTexture.height * tex.height / tex.width;
				if (scaleY > 1) {
					scaleX = 1 / scaleY;
					scaleY = 1;
				}
			}
			else {
				scaleX = (float)ImageTexture.height / ImageTexture.width * tex.width / tex.height;
				if (scaleX > 1) {
					scaleY = 1 / scaleX;
					scaleX = 1;
				}
			}
			ImageTexture.transform.localScale = new Vector3(scaleX, scaleY, 1);
			ImageTexture.gameObject.SetActive(true);
		}

		// Only one of the choose and delete buttons is visible at a time.
		ChooseImage.gameObject.SetActive(!hasImage);
		DeleteImage.gameObject.SetActive(hasImage);

		SetEnableImageFit(hasImage);
		SetEnableImageScale(hasImage && (m_imageDisplayType == Ins_ImageDisplayT.Center || m_imageDisplayType == Ins_ImageDisplayT.Tile));

		if (onImageChange != null) {
			onImageChange(imageData);
		}
	}

	/// <summary>
	/// mValue must name an Ins_ImageDisplayT member; a value that doesn't parse leaves the type
	/// unchanged and raises no callback.
	/// </summary>
	void OnChangeBackgroundImageDisplayType(SBMenuItem menuItem) {
		try {
			Ins_ImageDisplayT type = (Ins_ImageDisplayT)Enum.Parse(typeof(Ins_ImageDisplayT), menuItem.mValue);
			m_imageDisplayType = type;
			if (onImageDisplayTypeChange != null) {
				onImageDisplayTypeChange(type);
			}
			SetEnableImageScale(ImageTexture.mainTexture != null && 
									(type == Ins_ImageDisplayT.Center || type == Ins_ImageDisplayT.Tile));
		}
		catch
		{

		}
	}
	/// <summary>
	/// The scale is stored and forwarded as given, whether it came from the slider or the typed
	/// input.
	/// </summary>
	void OnChangeBackgroundImageScale(float scale) {
		m_imageScale = scale;
		if (onImageScaleChange != null) {
			onImageScaleChange(scale);
		}
	}
}
