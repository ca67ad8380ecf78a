/*
 * Keeps one color, m_color, in step across an NGUI color picker, red/green/blue and hex text
 * fields, optional CMYK fields, and an optional alpha strip with a knob and a percent field. Start
 * first pushes m_color into every control and only then wires the handlers. Each handler writes
 * its edit into m_color, refreshes the other views from it and raises onColorChange. Picker and
 * hex edits keep the current alpha, while alpha controls change only the alpha channel. Live text
 * handlers ignore empty or unparsable input, and the deselect handlers put a value from m_color
 * back into the field.
 */
using System;
using System.Globalization;
using UnityEngine;

public class ColorPickerWithInputs : MonoBehaviour
{
	/// <summary>
	/// Assigning only stores the value and refreshes no control, so a color set before Start is
	/// what initComponents pushes into the controls.
	/// </summary>
	public Color Color
	{
		get
		{
			return this.m_color;
		}
		set
		{
			this.m_color = value;
		}
	}

	private void Start()
	{
		// Controls are filled before any handler is attached, so filling them cannot run the
		// handlers that write back into m_color.
		this.initComponents();
		this.initEventHandler();
	}

	private void initComponents()
	{
		this.UpdateColorPicker();
		this.UpdateRGBInputField();
		this.UpdateHexaInputField();
		this.UpdateCMYKInputField();
		this.UpdateAlphaPicker();
		this.UpdateAlphaInputField();
		// Only 0-9, a-f and A-F get through; any other character maps to '\0', which the input
		// treats as rejected.
		this.InputFieldHexaCode.onValidate += delegate(string text, int charIndex, char ch)
		{
			if (ch >= 'a' && ch <= 'f')
			{
				return ch;
			}
			if (ch >= 'A' && ch <= 'F')
			{
				return ch;
			}
			if (ch >= '0' && ch <= '9')
			{
				return ch;
			}
			return '\0';
		};
	}

	private void initEventHandler()
	{
		// The picker value replaces red, green and blue, but the old alpha is put back, so picking
		// a hue never changes transparency set through the alpha controls.
		EventDelegate.Add(this.ColorPicker.onPoint, delegate()
		{
			float alpha = this.m_color.a;
			this.m_color = this.ColorPicker.value;
			this.m_color.a = alpha;
			this.UpdateRGBInputField();
			this.UpdateHexaInputField();
			this.UpdateCMYKInputField();
			if (this.ColorPicker.selectionWidget != null)
			{
				// The marker is tinted with the picker value itself, including the picker's own
				// alpha, not with m_color.
				this.ColorPicker.selectionWidget.color = this.ColorPicker.value;
			}
			if (this.onColorChange != null)
			{
				this.onColorChange(this.m_color);
			}
		});
		// This onChange handler only tints the marker and leaves m_color alone; m_color follows
		// the picker through onPoint and the drag handler below.
		if (this.ColorPicker.selectionWidget != null)
		{
			EventDelegate.Add(this.ColorPicker.onChange, delegate()
			{
				this.ColorPicker.selectionWidget.color = this.ColorPicker.value;
			});
			UIEventListener selectionListener = this.ColorPicker.selectionWidget.GetComponent<UIEventListener>();
			if (selectionListener != null)
			{
				selectionListener.onDrag = delegate(GameObject go, Vector2 delta)
				{
					UIWidget pickerWidget = this.ColorPicker.GetComponent<UIWidget>();
					// The marker's world position is moved into the picker's local space and
					// normalized to 0..1 with the pivot offset. For example, with width 200 and a
					// centered pivot (offset 0.5), local x -100 gives (-100 + 100) / 200 = 0 and x
					// 100 gives 1.
					Vector3 point = pickerWidget.transform.worldToLocalMatrix.MultiplyPoint3x4(this.ColorPicker.selectionWidget.transform.position);
					point.x = (point.x + pickerWidget.pivotOffset.x * (float)pickerWidget.width) / (float)pickerWidget.width;
					point.y = (point.y + pickerWidget.pivotOffset.y * (float)pickerWidget.height) / (float)pickerWidget.height;
					Color sampled = UIColorPicker.Sample(point.x, point.y);
					float alpha = this.m_color.a;
					this.m_color = sampled;
					this.m_color.a = alpha;
					// The sampled color is written back into the picker so that later onChange and
					// onPoint events start from it.
					this.ColorPicker.value = sampled;
					this.UpdateRGBInputField();
					this.UpdateHexaInputField();
					this.UpdateCMYKInputField();
					this.ColorPicker.selectionWidget.color = this.ColorPicker.value;
					if (this.onColorChange != null)
					{
						this.onColorChange(this.m_color);
					}
				};
			}
		}
		EventDelegate.Add(this.InputFieldRed.onChange, new EventDelegate.Callback(this.OnInputRed));
		EventDelegate.Add(this.InputFieldRed.onDeselected, new EventDelegate.Callback(this.OnDeselectInputRed));
		EventDelegate.Add(this.InputFieldGreen.onChange, new EventDelegate.Callback(this.OnInputGreen));
		EventDelegate.Add(this.InputFieldGreen.onDeselected, new EventDelegate.Callback(this.OnDeselectInputGreen));
		EventDelegate.Add(this.InputFieldBlue.onChange, new EventDelegate.Callback(this.OnInputBlue));
		EventDelegate.Add(this.InputFieldBlue.onDeselected, new EventDelegate.Callback(this.OnDeselectInputBlue));
		EventDelegate.Add(this.InputFieldHexaCode.onChange, new EventDelegate.Callback(this.OnInputHexaCode));
		EventDelegate.Add(this.InputFieldHexaCode.onDeselected, new EventDelegate.Callback(this.OnDeselectInputHexaCode));
		// The CMYK fields are wired only when InputFieldC exists, and then M, Y and K are expected
		// too; all four share one change handler and one deselect handler.
		if (this.InputFieldC != null)
		{
			EventDelegate.Add(this.InputFieldC.onChange, new EventDelegate.Callback(this.OnInputCMYK));
			EventDelegate.Add(this.InputFieldC.onDeselected, new EventDelegate.Callback(this.OnDeselectInputCMYK));
			EventDelegate.Add(this.InputFieldM.onChange, new EventDelegate.Callback(this.OnInputCMYK));
			EventDelegate.Add(this.InputFieldM.onDeselected, new EventDelegate.Callback(this.OnDeselectInputCMYK));
			EventDelegate.Add(this.InputFieldY.onChange, new EventDelegate.Callback(this.OnInputCMYK));
			EventDelegate.Add(this.InputFieldY.onDeselected, new EventDelegate.Callback(this.OnDeselectInputCMYK));
			EventDelegate.Add(this.InputFieldK.onChange, new EventDelegate.Callback(this.OnInputCMYK));
			EventDelegate.Add(this.InputFieldK.onDeselected, new EventDelegate.Callback(this.OnDeselectInputCMYK));
		}
		if (this.Alpha_Texture != null)
		{
			UIEventListener alphaListener = this.Alpha_Texture.GetComponent<UIEventListener>();
			// Alpha_Texture must carry a UIEventListener here. Clicks and drags both go to
			// OnChangeAlpha, which reads the last pointer position.
			alphaListener.onClick = delegate(GameObject go)
			{
				this.OnChangeAlpha();
			};
			alphaListener.onDrag = delegate(GameObject go, Vector2 delta)
			{
				this.OnChangeAlpha();
			};
			if (this.Alpha_Knob != null)
			{
				UIEventListener knobListener = this.Alpha_Knob.GetComponent<UIEventListener>();
				if (knobListener != null)
				{
					knobListener.onDrag = delegate(GameObject go, Vector2 delta)
					{
						// A knob drag uses the knob's own position rather than the pointer, moved
						// into the texture's local space.
						Vector3 position = this.Alpha_Knob.transform.position;
						position = this.Alpha_Texture.transform.InverseTransformPoint(position);
						this.OnChangeAlpha(position);
					};
				}
			}
		}
		if (this.InputFieldAlpha != null)
		{
			EventDelegate.Add(this.InputFieldAlpha.onChange, new EventDelegate.Callback(this.OnInputAlpha));
			EventDelegate.Add(this.InputFieldAlpha.onDeselected, new EventDelegate.Callback(this.OnDeselectInputAlpha));
		}
	}

	private void UpdateColorPicker()
	{
		this.ColorPicker.Select(this.m_color);
	}

	private void UpdateRGBInputField()
	{
		int red = this.ConvertColorFloatToInt(this.m_color.r, 255);
		int green = this.ConvertColorFloatToInt(this.m_color.g, 255);
		int blue = this.ConvertColorFloatToInt(this.m_color.b, 255);
		// Each channel becomes 0..255, for example 0.2 gives 51.
		this.InputFieldRed.Set(red.ToString(), false);
		this.InputFieldGreen.Set(green.ToString(), false);
		this.InputFieldBlue.Set(blue.ToString(), false);
	}

	private void UpdateHexaInputField()
	{
		int red = this.ConvertColorFloatToInt(this.m_color.r, 255);
		int green = this.ConvertColorFloatToInt(this.m_color.g, 255);
		int blue = this.ConvertColorFloatToInt(this.m_color.b, 255);
		// X2 gives two uppercase hex digits, so r=1, g=0.2, b=0 gives "FF3300". The cached string
		// is what the hex deselect handler puts back.
		this.m_hexaCodeString = red.ToString("X2") + green.ToString("X2") + blue.ToString("X2");
		this.InputFieldHexaCode.Set(this.m_hexaCodeString, false);
	}

	private void UpdateCMYKInputField()
	{
		if (this.InputFieldC == null)
		{
			return;
		}
		float cyan;
		float magenta;
		float yellow;
		float black;
		// The CMYK results are shown as whole percents from 0 to 100.
		Script.Supports.ColorUtils.ConvertRGBToCMYK(this.m_color.r, this.m_color.g, this.m_color.b, out cyan, out magenta, out yellow, out black);
		this.InputFieldC.Set(this.ConvertColorFloatToInt(cyan, 100).ToString(), false);
		this.InputFieldM.Set(this.ConvertColorFloatToInt(magenta, 100).ToString(), false);
		this.InputFieldY.Set(this.ConvertColorFloatToInt(yellow, 100).ToString(), false);
		this.InputFieldK.Set(this.ConvertColorFloatToInt(black, 100).ToString(), false);
	}

	private void UpdateAlphaInputField()
	{
		// Alpha is shown as a percent, not 0..255, so 0.5 shows as 50.
		int alpha = this.ConvertColorFloatToInt(this.m_color.a, 100);
		if (this.InputFieldAlpha != null)
		{
			this.InputFieldAlpha.Set(alpha.ToString(), false);
		}
	}

	private void UpdateAlphaPicker()
	{
		if (this.Alpha_Knob != null)
		{
			Vector3[] localCorners = this.Alpha_Texture.localCorners;
			Vector3 position = default(Vector3);
			// Corners 0 and 2 are opposite corners, so y lands on the vertical middle of the strip
			// and x is set by alpha. For example, corners at x -50 and 50 with alpha 0.25 put the
			// knob at -25.
			position.y = (localCorners[0].y + localCorners[2].y) / 2f;
			position.x = Mathf.Lerp(localCorners[0].x, localCorners[2].x, this.m_color.a);
			position = this.Alpha_Texture.transform.TransformPoint(position);
			NGUIMath.OverlayPosition(this.Alpha_Knob.transform, position, UICamera.currentCamera);
		}
	}

	private void OnInputRed()
	{
		// An empty field returns early, so clearing the text while typing leaves the color as it
		// is; a parse failure is swallowed.
		if (this.InputFieldRed.value.Length == 0)
		{
			return;
		}
		try
		{
			int red = int.Parse(this.InputFieldRed.value);
			// Out-of-range input is clamped, so 300 sets red to 1. The red field itself is not
			// rewritten and still shows what was typed.
			this.m_color.r = this.ConvertColorIntToFloat(red, 255);
			this.UpdateColorPicker();
			this.UpdateHexaInputField();
			this.UpdateCMYKInputField();
			if (this.onColorChange != null)
			{
				this.onColorChange(this.m_color);
			}
		}
		catch
		{
		}
	}

	private void OnDeselectInputRed()
	{
		// On leaving the field, empty or unparsable text is replaced by the current red value from
		// m_color.
		if (this.InputFieldRed.value.Length == 0)
		{
			this.InputFieldRed.Set(this.ConvertColorFloatToInt(this.m_color.r, 255).ToString(), true);
			return;
		}
		try
		{
			int red = int.Parse(this.InputFieldRed.value);
			this.m_color.r = this.ConvertColorIntToFloat(red, 255);
			this.UpdateColorPicker();
			this.UpdateHexaInputField();
			this.UpdateCMYKInputField();
			if (this.onColorChange != null)
			{
				this.onColorChange(this.m_color);
			}
		}
		catch
		{
			this.InputFieldRed.Set(this.ConvertColorFloatToInt(this.m_color.r, 255).ToString(), true);
		}
	}

	private void OnInputGreen()
	{
		if (this.InputFieldGreen.value.Length == 0)
		{
			return;
		}
		try
		{
			int green = int.Parse(this.InputFieldGreen.value);
			this.m_color.g = this.ConvertColorIntToFloat(green, 255);
			this.UpdateColorPicker();
			this.UpdateHexaInputField();
			this.UpdateCMYKInputField();
			if (this.onColorChange != null)
			{
				this.onColorChange(this.m_color);
			}
		}
		catch
		{
		}
	}

	private void OnDeselectInputGreen()
	{
		// An empty field is refilled from m_color. With no early return, the refilled text is then
		// parsed and applied as if it had been typed.
		if (this.InputFieldGreen.value.Length == 0)
		{
			this.InputFieldGreen.Set(this.ConvertColorFloatToInt(this.m_color.g, 255).ToString(), true);
		}
		try
		{
			int green = int.Parse(this.InputFieldGreen.value);
			this.m_color.g = this.ConvertColorIntToFloat(green, 255);
			this.UpdateColorPicker();
			this.UpdateHexaInputField();
			this.UpdateCMYKInputField();
			if (this.onColorChange != null)
			{
				this.onColorChange(this.m_color);
			}
		}
		catch
		{
			this.InputFieldGreen.Set(this.ConvertColorFloatToInt(this.m_color.g, 255).ToString(), true);
		}
	}

	private void OnInputBlue()
	{
		if (this.InputFieldBlue.value.Length == 0)
		{
			return;
		}
		try
		{
			int blue = int.Parse(this.InputFieldBlue.value);
			this.m_color.b = this.ConvertColorIntToFloat(blue, 255);
			this.UpdateColorPicker();
			this.UpdateHexaInputField();
			this.UpdateCMYKInputField();
			if (this.onColorChange != null)
			{
				this.onColorChange(this.m_color);
			}
		}
		catch
		{
		}
	}

	private void OnDeselectInputBlue()
	{
		if (this.InputFieldBlue.value.Length == 0)
		{
			this.InputFieldBlue.Set(this.ConvertColorFloatToInt(this.m_color.b, 255).ToString(), true);
			return;
		}
		try
		{
			int blue = int.Parse(this.InputFieldBlue.value);
			this.m_color.b = this.ConvertColorIntToFloat(blue, 255);
			this.UpdateColorPicker();
			this.UpdateHexaInputField();
			this.UpdateCMYKInputField();
			if (this.onColorChange != null)
			{
				this.onColorChange(this.m_color);
			}
		}
		catch
		{
			this.InputFieldBlue.Set(this.ConvertColorFloatToInt(this.m_color.b, 255).ToString(), true);
		}
	}

	private void OnInputHexaCode()
	{
		// Nothing happens until exactly six characters are present. For example, "3366CC" gives
		// 51, 102 and 204, which is 0.2, 0.4 and 0.8; alpha is not touched.
		if (this.InputFieldHexaCode.value.Length != 6)
		{
			return;
		}
		try
		{
			string hex = this.InputFieldHexaCode.value;
			int red = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
			int green = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
			int blue = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
			this.m_color.r = this.ConvertColorIntToFloat(red, 255);
			this.m_color.g = this.ConvertColorIntToFloat(green, 255);
			this.m_color.b = this.ConvertColorIntToFloat(blue, 255);
			this.UpdateColorPicker();
			this.UpdateRGBInputField();
			this.UpdateCMYKInputField();
			if (this.onColorChange != null)
			{
				this.onColorChange(this.m_color);
			}
		}
		catch
		{
		}
	}

	private void OnDeselectInputHexaCode()
	{
		if (this.InputFieldHexaCode.value.Length == 0)
		{
			this.InputFieldHexaCode.Set(this.m_hexaCodeString, true);
			return;
		}
		try
		{
			string hex = this.InputFieldHexaCode.value;
			// A wrong length is thrown so that it goes to the same catch as a bad parse, and the
			// catch restores the last hex string written by UpdateHexaInputField.
			if (hex.Length != 6)
			{
				throw new Exception("wrong hex format");
			}
			int red = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
			int green = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
			int blue = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
			this.m_color.r = this.ConvertColorIntToFloat(red, 255);
			this.m_color.g = this.ConvertColorIntToFloat(green, 255);
			this.m_color.b = this.ConvertColorIntToFloat(blue, 255);
			this.UpdateColorPicker();
			this.UpdateRGBInputField();
			this.UpdateCMYKInputField();
			if (this.onColorChange != null)
			{
				this.onColorChange(this.m_color);
			}
		}
		catch
		{
			this.InputFieldHexaCode.Set(this.m_hexaCodeString, true);
		}
	}

	private void OnInputCMYK()
	{
		try
		{
			// Only the field being edited is allowed to be empty. An empty field elsewhere makes
			// float.Parse throw, and the catch swallows that, so the color stays as it is.
			if (this.InputFieldC.isSelected && this.InputFieldC.value.Length == 0)
			{
				return;
			}
			if (this.InputFieldM.isSelected && this.InputFieldM.value.Length == 0)
			{
				return;
			}
			if (this.InputFieldY.isSelected && this.InputFieldY.value.Length == 0)
			{
				return;
			}
			if (this.InputFieldK.isSelected && this.InputFieldK.value.Length == 0)
			{
				return;
			}
			// Percents are divided by 100, so 50 becomes 0.5. The CMYK fields themselves are not
			// rewritten here.
			float cyan = float.Parse(this.InputFieldC.value) / 100f;
			float magenta = float.Parse(this.InputFieldM.value) / 100f;
			float yellow = float.Parse(this.InputFieldY.value) / 100f;
			float black = float.Parse(this.InputFieldK.value) / 100f;
			float red;
			float green;
			float blue;
			Script.Supports.ColorUtils.ConvertCMYKToRGB(cyan, magenta, yellow, black, out red, out green, out blue);
			this.m_color.r = red;
			this.m_color.g = green;
			this.m_color.b = blue;
			this.UpdateRGBInputField();
			this.UpdateColorPicker();
			this.UpdateHexaInputField();
			if (this.onColorChange != null)
			{
				this.onColorChange(this.m_color);
			}
		}
		catch
		{
		}
	}

	private void OnDeselectInputCMYK()
	{
		try
		{
			float cyan = float.Parse(this.InputFieldC.value) / 100f;
			float magenta = float.Parse(this.InputFieldM.value) / 100f;
			float yellow = float.Parse(this.InputFieldY.value) / 100f;
			float black = float.Parse(this.InputFieldK.value) / 100f;
			float red;
			float green;
			float blue;
			Script.Supports.ColorUtils.ConvertCMYKToRGB(cyan, magenta, yellow, black, out red, out green, out blue);
			this.m_color.r = red;
			this.m_color.g = green;
			this.m_color.b = blue;
		}
		catch
		{
			// If any field fails to parse, all four fields are reset from m_color. The picker, hex
			// and RGB views are still refreshed and onColorChange still fires below, even though
			// the color is unchanged.
			this.UpdateCMYKInputField();
		}
		this.UpdateColorPicker();
		this.UpdateHexaInputField();
		this.UpdateRGBInputField();
		if (this.onColorChange != null)
		{
			this.onColorChange(this.m_color);
		}
	}

	private void OnInputAlpha()
	{
		if (this.InputFieldAlpha == null)
		{
			return;
		}
		if (this.InputFieldAlpha.value.Length == 0)
		{
			return;
		}
		try
		{
			int alpha = int.Parse(this.InputFieldAlpha.value);
			// The field is a percent: 50 gives 0.5, and 150 is clamped to 1.
			this.m_color.a = this.ConvertColorIntToFloat(alpha, 100);
			this.UpdateAlphaPicker();
			if (this.onColorChange != null)
			{
				this.onColorChange(this.m_color);
			}
		}
		catch
		{
		}
	}

	private void OnDeselectInputAlpha()
	{
		if (this.InputFieldAlpha == null)
		{
			return;
		}
		if (this.InputFieldAlpha.value.Length == 0)
		{
			this.InputFieldAlpha.Set(this.ConvertColorFloatToInt(this.m_color.a, 100).ToString(), true);
			return;
		}
		try
		{
			int alpha = int.Parse(this.InputFieldAlpha.value);
			this.m_color.a = this.ConvertColorIntToFloat(alpha, 100);
			this.UpdateAlphaPicker();
			if (this.onColorChange != null)
			{
				this.onColorChange(this.m_color);
			}
		}
		catch
		{
			this.InputFieldAlpha.Set(this.ConvertColorFloatToInt(this.m_color.a, 100).ToString(), true);
		}
	}

	private void OnChangeAlpha()
	{
		// The last pointer position is taken from screen space into world space with the current
		// UI camera, then into the strip's local space.
		Vector3 position = UICamera.lastEventPosition;
		position = UICamera.currentCamera.ScreenToWorldPoint(position);
		position = this.Alpha_Texture.transform.InverseTransformPoint(position);
		this.OnChangeAlpha(position);
	}

	private void OnChangeAlpha(Vector3 pos)
	{
		Vector3[] localCorners = this.Alpha_Texture.localCorners;
		float alpha = 1f;
		// x is normalized between the left and right corners and clamped, so corners at -50 and 50
		// with x at 0 give 0.5. Values above 0.999 snap to exactly 1, so that fully opaque is
		// reachable near the strip's edge.
		alpha = Mathf.Clamp01((pos.x - localCorners[0].x) / (localCorners[2].x - localCorners[0].x));
		if (alpha > 0.999f)
		{
			alpha = 1f;
		}
		this.m_color.a = alpha;
		this.UpdateAlphaPicker();
		this.UpdateAlphaInputField();
		if (this.onColorChange != null)
		{
			this.onColorChange(this.m_color);
		}
	}

	private int ConvertColorFloatToInt(float value, int max = 255)
	{
		// The value is scaled, rounded and clamped to 0..max, so 1.2 at 255 gives 255 and -0.1
		// gives 0.
		int result = Mathf.RoundToInt(value * (float)max);
		result = Mathf.Max(0, Mathf.Min(max, result));
		return result;
	}

	private float ConvertColorIntToFloat(int value, int max = 255)
	{
		// The value is divided by max and clamped to 0..1, so 300 at 255 gives 1.
		return Mathf.Max(0f, Mathf.Min(1f, (float)value / (float)max));
	}

	/// <summary>
	/// Raised after each change with the whole m_color, alpha included.
	/// </summary>
	public ColorPickerWithInputs.ColorDelegate onColorChange;

	public ColorPickerWithInputs.ColorDelegate onOkay;

	public ColorPickerWithInputs.VoidDelegate onCancel;

	public UIColorPicker ColorPicker;

	public UITexture Alpha_Texture;

	public UISprite Alpha_Knob;

	public UIInput InputFieldRed;

	public UIInput InputFieldGreen;

	public UIInput InputFieldBlue;

	public UIInput InputFieldC;

	public UIInput InputFieldM;

	public UIInput InputFieldY;

	public UIInput InputFieldK;

	public UIInput InputFieldAlpha;

	public UIInput InputFieldHexaCode;

	/// <summary>
	/// m_color is the one value every control is refreshed from. It starts as opaque white.
	/// </summary>
	private Color m_color = Color.white;

	/// <summary>
	/// Holds the last hex text shown, and is used to restore the hex field after empty or bad
	/// input.
	/// </summary>
	private string m_hexaCodeString;

	public delegate void ColorDelegate(Color color);

	public delegate void VoidDelegate();
}
