// Stand-in for the NGUI asset's UIEventListener, written from the program's calls: a component that turns the
// NGUI messages its object receives (OnClick, OnPress, OnHover, ...) into delegate calls.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void FloatDelegate(GameObject go, float delta);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void ObjectDelegate(GameObject go, GameObject obj);
    public delegate void KeyCodeDelegate(GameObject go, KeyCode key);

    public object parameter;

    public VoidDelegate onSubmit;
    public VoidDelegate onClick;
    public VoidDelegate onDoubleClick;
    public BoolDelegate onHover;
    public BoolDelegate onPress;
    public BoolDelegate onSelect;
    public FloatDelegate onScroll;
    public VoidDelegate onDragStart;
    public VectorDelegate onDrag;
    public VoidDelegate onDragOver;
    public VoidDelegate onDragOut;
    public VoidDelegate onDragEnd;
    public ObjectDelegate onDrop;
    public KeyCodeDelegate onKey;
    public BoolDelegate onTooltip;

    private bool isColliderEnabled
    {
        get
        {
            // With no Collider on the object this stub counts the collider as enabled and never
            // looks at a Collider2D, while NGUI also checks a Collider2D and answers false when
            // the object has neither, so a listener on an object with no collider gets events here
            // that NGUI would drop.
            var c = GetComponent<Collider>();
            return c == null || c.enabled;
        }
    }

    private void OnSubmit()
    {
        if (isColliderEnabled) onSubmit?.Invoke(gameObject);
    }

    private void OnClick()
    {
        if (isColliderEnabled) onClick?.Invoke(gameObject);
    }

    private void OnDoubleClick()
    {
        if (isColliderEnabled) onDoubleClick?.Invoke(gameObject);
    }

    private void OnHover(bool isOver)
    {
        if (isColliderEnabled) onHover?.Invoke(gameObject, isOver);
    }

    private void OnPress(bool isPressed)
    {
        if (isColliderEnabled) onPress?.Invoke(gameObject, isPressed);
    }

    private void OnSelect(bool selected)
    {
        if (isColliderEnabled) onSelect?.Invoke(gameObject, selected);
    }

    private void OnScroll(float delta)
    {
        if (isColliderEnabled) onScroll?.Invoke(gameObject, delta);
    }

    private void OnDragStart() => onDragStart?.Invoke(gameObject);

    private void OnDrag(Vector2 delta) => onDrag?.Invoke(gameObject, delta);

    private void OnDragOver() => onDragOver?.Invoke(gameObject);

    private void OnDragOut() => onDragOut?.Invoke(gameObject);

    private void OnDragEnd() => onDragEnd?.Invoke(gameObject);

    private void OnDrop(GameObject go)
    {
        if (isColliderEnabled) onDrop?.Invoke(gameObject, go);
    }

    private void OnKey(KeyCode key)
    {
        if (isColliderEnabled) onKey?.Invoke(gameObject, key);
    }

    private void OnTooltip(bool show)
    {
        if (isColliderEnabled) onTooltip?.Invoke(gameObject, show);
    }

    /// <summary>The listener of the object, added when it has none.</summary>
    public static UIEventListener Get(GameObject go)
    {
        var listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }
}
