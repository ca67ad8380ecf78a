/*
 * Relays scroll, drag, hover and press events from a serialized UIEventListener to its own C#
 * events, dropping the sender GameObject so subscribers get only the delta or flag. The relays are
 * attached in Start, so nothing is forwarded before then. SetActive toggles the serialized target
 * object, which need not be this one.
 */
using System;
using UnityEngine;

public class OverlayPanelForPanning : MonoBehaviour
{
    [SerializeField]
    private GameObject _gameObject;

    [SerializeField]
    private UIEventListener _uiEventListener;

    [SerializeField]
    private SBPopupListRoot _sbPopupListRoot;

    public SBPopupListRoot PopupListRoot => _sbPopupListRoot;

    public void SetActive(bool value)
    {
        _gameObject.SetActive(value);
    }

    private void Start()
    {
        _uiEventListener.onScroll += (GameObject _, float delta) =>
        {
            onScroll?.Invoke(delta);
        };
        _uiEventListener.onDrag += (GameObject _, Vector2 delta) =>
        {
            onDrag?.Invoke(delta);
        };
        _uiEventListener.onHover += (GameObject _, bool isOver) =>
        {
            onHover?.Invoke(isOver);
        };
        _uiEventListener.onPress += (GameObject _, bool isDown) =>
        {
            onPress?.Invoke(isDown);
        };
    }

    public event Action<float> onScroll;
    public event Action<Vector2> onDrag;
    public event Action<bool> onHover;
    public event Action<bool> onPress;
}
