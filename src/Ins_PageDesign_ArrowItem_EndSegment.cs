/*
 * Draws a straight arrow segment that, unlike the base segment, has its own head and a second
 * controller at the far point. Redraw places the object at p1 and turns its contents toward p2. It
 * then trims the line at both ends to clear each head, styles both heads through the inherited
 * UpdateHeadStyle and keeps the endpoints.
 */
using PriviNex;
using PriviNex.Studio.Common;
using UnityEngine;

public class Ins_PageDesign_ArrowItem_EndSegment : Ins_PageDesign_ArrowItem_Segment
{
    /// <summary>
    /// Head container that each Redraw moves to the far end, at local x equal to the segment
    /// length.
    /// </summary>
    public UIWidget m_Widget_EndHead;

    public UIEventListener m_EventListener_Controller2;
    public UISprite m_Sprite_Controller2;

    void Start()
    {
        m_Highlight.gameObject.SetActive(false);
        m_Widget_Controllers.gameObject.SetActive(true);
    }

    void Update()
    {

    }

    public override void SetActiveControllers(bool isActive)
    {
        m_EventListener_Controller.gameObject.SetActive(isActive);
        // Both controllers are shown or hidden together; hiding them also clears the selection,
        // while showing leaves it as it was.
        m_EventListener_Controller2.gameObject.SetActive(isActive);
        if (false == isActive)
        {
            IsSelected = false;
        }
    }

    public override void ClearControllerHighlight()
    {
        m_Sprite_Controller.color = Color.gray;
        m_Sprite_Controller2.color = Color.gray;
    }

    public void Redraw(Vector2 p1, Vector2 p2, Color color, int thickness, Ins_StyleHelper.ArrowStyleT startStyle, Ins_StyleHelper.ArrowStyleT endStyle)
    {
        float sqrLen = Vector2.Distance(p1, p2);
        float dx = p2.x - p1.x;
        float dy = p2.y - p1.y;
        float rightAngle = Mathf.Atan2(dy, dx) * 180f / Mathf.PI;

        this.transform.localPosition = p1;
        m_Widget_Contents.transform.localRotation = m_Widget_Controllers.transform.localRotation = Quaternion.Euler(0f, 0f, rightAngle);

        // Line
        int d0 = Mathf.FloorToInt(thickness / 2f);
        int d1 = Mathf.CeilToInt(thickness / 2f);
        int begin = 0;
        int end = 0;

        if (startStyle == Ins_StyleHelper.ArrowStyleT.TriangleEmpty || startStyle == Ins_StyleHelper.ArrowStyleT.TriangleFilled)
        {
            begin = thickness;
        }
        else if (startStyle == Ins_StyleHelper.ArrowStyleT.CircleEmpty || startStyle == Ins_StyleHelper.ArrowStyleT.RectangleEmpty)
        {
            // For circle and rectangle heads the inset is half of six times the thickness, minus
            // d1; thickness 5 gives 15 - 3 = 12.
            begin = (int)((thickness * 6) / 2f) - d1;
        }
        else if (startStyle == Ins_StyleHelper.ArrowStyleT.Line)
        {
            begin = d1;
        }

        // The end inset follows the same rules as the start; any other style leaves it 0, so the
        // line runs all the way to p2.
        if (endStyle == Ins_StyleHelper.ArrowStyleT.TriangleEmpty || endStyle == Ins_StyleHelper.ArrowStyleT.TriangleFilled)
        {
            end = thickness;
        }
        else if (endStyle == Ins_StyleHelper.ArrowStyleT.CircleEmpty || endStyle == Ins_StyleHelper.ArrowStyleT.RectangleEmpty)
        {
            end = (int)((thickness * 6) / 2f) - d1;
        }
        else if (endStyle == Ins_StyleHelper.ArrowStyleT.Line)
        {
            end = d1;
        }

        m_Sprite_Line.bottomAnchor.absolute = -d0;
        m_Sprite_Line.topAnchor.absolute = d1;
        m_Sprite_Line.leftAnchor.absolute = begin;
        // The right edge is the rounded length minus the end inset, e.g. length 100 with a
        // triangle end at thickness 5 stops at 95.
        m_Sprite_Line.rightAnchor.absolute = Mathf.RoundToInt(sqrLen) - end;
        m_Sprite_Line.color = color;

        // Head
        UpdateHeadStyle(m_Widget_StartHead, startStyle, color, thickness);
        m_Widget_EndHead.transform.localPosition = new Vector3(sqrLen, 0, 0);
        UpdateHeadStyle(m_Widget_EndHead, endStyle, color, thickness);

        if (thickness > 0)
        {
            var scale = Mathf.Max(thickness, 2) / 2f;
            m_Widget_StartHead.transform.localScale = new Vector3(scale, scale, 1f);
            m_Widget_EndHead.transform.localScale = new Vector3(scale, scale, 1f);
        }

        // Controller2
        m_Sprite_Controller2.transform.localPosition = m_Sprite_Controller.transform.localPosition + new Vector3(sqrLen, 0, 0);

        m_point1 = p1;
        m_point2 = p2;
    }
}
