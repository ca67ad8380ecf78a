/*
 * A resize handle between panels. On hover it switches the mouse cursor, and it draws a divider
 * sprite whose colour and thickness come from UpdateStyle. When isResizeTopBottom is true it uses
 * the vertical sprite and the Resize_Horizontal cursor; otherwise it uses the horizontal sprite
 * and the Resize_Vertical cursor. SetColor swaps in the hover colour and later restores the styled
 * colour.
 */
using UnityEngine;

public class Resizebar : MonoBehaviour
{
	public GameObject m_GameObject_HorizontalSprite;

	public GameObject m_GameObject_VerticalSprite;

	/// <summary>
	/// The styled colour, kept so that SetColor(false) can restore it after a hover.
	/// </summary>
	private Color m_color;

	public bool isResizeTopBottom = true;

	public int Index { get; set; }

	private void OnHover(bool isOver)
	{
		if (isOver)
		{
			if (isResizeTopBottom)
			{
				MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Resize_Horizontal);
			}
			else
			{
				MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Resize_Vertical);
			}
		}
		else
		{
			MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
		}
	}

	private void Start()
	{
		if (isResizeTopBottom)
		{
			m_GameObject_VerticalSprite.SetActive(true);
		}
		else
		{
			m_GameObject_HorizontalSprite.SetActive(true);
		}
	}

	/// <summary>
	/// A visible divider needs a non-zero thickness and the matching columns or rows flag;
	/// otherwise every colour is set to clear, which leaves the bar present but invisible. The
	/// sprite is centred on the anchor: a thickness of 5 gives half = 2, so the edges sit at -2 and
	/// +3.
	/// </summary>
	public void UpdateStyle(bool isUseColumns, bool isUseRows, Color newColor, int thickness)
	{
		m_GameObject_VerticalSprite.GetComponent<UISprite>().color = newColor;
		m_GameObject_HorizontalSprite.GetComponent<UISprite>().color = newColor;
		GetComponent<SBButtonColor>().defaultColor = newColor;
		m_color = newColor;
		if (isResizeTopBottom && thickness != 0 && isUseColumns)
		{
			m_GameObject_VerticalSprite.SetActive(true);
			int halfThickness = thickness / 2;
			m_GameObject_VerticalSprite.GetComponent<UIWidget>().leftAnchor.absolute = -halfThickness;
			m_GameObject_VerticalSprite.GetComponent<UIWidget>().rightAnchor.absolute = thickness - halfThickness;
		}
		else if (!isResizeTopBottom && thickness != 0 && isUseRows)
		{
			m_GameObject_HorizontalSprite.SetActive(true);
			int halfThickness = thickness / 2;
			m_GameObject_HorizontalSprite.GetComponent<UIWidget>().bottomAnchor.absolute = -halfThickness;
			m_GameObject_HorizontalSprite.GetComponent<UIWidget>().topAnchor.absolute = thickness - halfThickness;
		}
		else
		{
			m_GameObject_HorizontalSprite.GetComponent<UISprite>().color = Color.clear;
			m_GameObject_VerticalSprite.GetComponent<UISprite>().color = Color.clear;
			GetComponent<SBButtonColor>().defaultColor = Color.clear;
			m_color = Color.clear;
		}
	}

	/// <summary>
	/// Hovering copies the SBButtonColor hover colour onto both sprites; leaving restores m_color.
	/// </summary>
	public void SetColor(bool isHover)
	{
		if (isHover)
		{
			Color hover = GetComponent<SBButtonColor>().hover;
			m_GameObject_VerticalSprite.GetComponent<UISprite>().color = hover;
			m_GameObject_HorizontalSprite.GetComponent<UISprite>().color = hover;
			GetComponent<SBButtonColor>().defaultColor = hover;
		}
		else
		{
			m_GameObject_VerticalSprite.GetComponent<UISprite>().color = m_color;
			m_GameObject_HorizontalSprite.GetComponent<UISprite>().color = m_color;
			GetComponent<SBButtonColor>().defaultColor = m_color;
		}
	}
}
