/*
 * Draws one straight piece of an arrow between two points and manages its selection controller.
 * Redraw moves the object to p1 and rotates the content and controller layers toward p2. It sizes
 * the line sprite by anchors so its thickness straddles the axis, puts a corner sprite at the far
 * end and styles the start head. UpdateHeadStyle picks the head child by style number and is also
 * used by the end segment.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Ins_PageDesign_ArrowItem_Segment : MonoBehaviour
{
    public Ins_PageDesign_ArrowItem ParentArrow { get; set; }

    #region Graphic
    public UIWidget m_Widget_Contents;
    public UIWidget m_Widget_Controllers;

    public UISprite m_Sprite_SnapInGuideLine;
    public UISprite m_Sprite_Line;
    public UIEventListener m_EventListener_Line;
    public UISprite m_Sprite_Corner;
    public UIWidget m_Widget_StartHead;

    public UIEventListener m_EventListener_Controller;
    public UISprite m_Sprite_Controller;

    public UISprite m_Highlight;
    #endregion

    protected bool m_IsHover = false;
    public bool IsHover
    {
        get { return this.m_IsHover; }
        set { this.m_IsHover = value; }
    }

    protected bool m_IsSelected = false;
    public bool IsSelected
    {
        get { return this.m_IsSelected; }
        set { this.m_IsSelected = value; }
    }

    void Start()
    {
        // At startup the highlight is hidden and the controller layer is shown.
        m_Highlight.gameObject.SetActive(false);
        m_Widget_Controllers.gameObject.SetActive(true);
    }

    void Update()
    {

    }

    public virtual void SetActiveControllers(bool isActive)
    {
        m_EventListener_Controller.gameObject.SetActive(isActive);
        // Hiding the controller also clears IsSelected; showing it changes nothing else.
        if (false == isActive)
        {
            IsSelected = false;
        }
    }

    public virtual void ClearControllerHighlight()
    {
        m_Sprite_Controller.color = Color.gray;
    }

    protected Vector2 m_point1 = Vector2.zero;
    protected Vector2 m_point2 = Vector2.zero;
    public virtual void Redraw(Vector2 p1, Vector2 p2, Color color, int thickness, Ins_StyleHelper.ArrowStyleT startStyle)
    {
        // Distance from p1 to p2; it sets the line's right anchor and the corner's x position.
        float sqrLen = Vector2.Distance(p1, p2);
        float dx = p2.x - p1.x;
        float dy = p2.y - p1.y;
        // Angle of p2 seen from p1, in degrees; for example, p1 (0,0) and p2 (0,10) give 90 and a
        // length of 10.
        float rightAngle = Mathf.Atan2(dy, dx) * 180f / Mathf.PI;

        this.transform.localPosition = p1;
        m_Widget_Contents.transform.localRotation = m_Widget_Controllers.transform.localRotation = Quaternion.Euler(0f, 0f, rightAngle);

        // Line
        int d0 = Mathf.FloorToInt(thickness / 2f);
        int d1 = Mathf.CeilToInt(thickness / 2f);
        int begin = 0;

        if (startStyle == Ins_StyleHelper.ArrowStyleT.TriangleEmpty || startStyle == Ins_StyleHelper.ArrowStyleT.TriangleFilled)
        {
            begin = thickness;
        }
        else if (startStyle == Ins_StyleHelper.ArrowStyleT.CircleEmpty || startStyle == Ins_StyleHelper.ArrowStyleT.RectangleEmpty)
        {
            // The integer division is exact because thickness * 6 is always even; thickness 5
            // gives 15 - 3 = 12. Styles not listed leave begin at 0.
            begin = ((thickness * 6) / 2) - d1;
        }
        else if (startStyle == Ins_StyleHelper.ArrowStyleT.Line)
        {
            begin = d1;
        }

        m_Sprite_Line.bottomAnchor.absolute = -d0;
        m_Sprite_Line.topAnchor.absolute = d1;
        m_Sprite_Line.leftAnchor.absolute = begin;
        m_Sprite_Line.rightAnchor.absolute = Mathf.RoundToInt(sqrLen);
        m_Sprite_Line.color = color;

        // Corner
        m_Sprite_Corner.transform.localPosition = new Vector3(sqrLen, 0, 0);
        if (thickness > 0)
        {
            // The scale is half the thickness but never below 1: thickness 1 or 2 gives 1, and
            // thickness 5 gives 2.5. Zero or negative thickness keeps the previous scale.
            var scale = Mathf.Max(thickness, 2) / 2f;
            m_Sprite_Corner.transform.localScale = new Vector3(scale, scale, 1f);
        }
        m_Sprite_Corner.color = color;

        // Head
        UpdateHeadStyle(m_Widget_StartHead, startStyle, color, thickness);
        if (thickness > 0)
        {
            var scale = Mathf.Max(thickness, 2) / 2f;
            m_Widget_StartHead.transform.localScale = new Vector3(scale, scale, 1f);
        }

        m_point1 = p1;
        m_point2 = p2;
    }

    public void UpdateHeadStyle(UIWidget container, Ins_StyleHelper.ArrowStyleT arrowStyle, Color color, int thickness)
    {
        // Head children are matched by the name Arrow followed by the style's numeric value; only
        // the matching child stays active.
        var spriteName = "Arrow" + ((int)arrowStyle).ToString();

        for (int i = 0; i < container.transform.childCount; ++i)
        {
            var trans = container.transform.GetChild(i);
            var isActive = trans.name.Equals(spriteName);
            trans.gameObject.SetActive(isActive);

            if (isActive)
            {
                var half = "-half";
                var sprite = trans.GetComponent<UISprite>();

                // Below thickness 4 the active sprite switches to its -half variant; the EndsWith
                // checks stop repeated calls from adding or removing the suffix twice.
                if (thickness < 4)
                {
                    if (false == sprite.spriteName.EndsWith(half))
                    {
                        sprite.spriteName = sprite.spriteName + half;
                    }
                }
                else if (true == sprite.spriteName.EndsWith(half))
                {
                    sprite.spriteName = sprite.spriteName.Substring(0, sprite.spriteName.Length - half.Length);
                }
            }
        }

        // With default arguments GetComponentsInChildren skips inactive objects, so only sprites
        // still active, such as those of the chosen head, get the color.
        foreach (var sprite in container.GetComponentsInChildren<UISprite>())
        {
            sprite.color = color;
        }
    }
}
