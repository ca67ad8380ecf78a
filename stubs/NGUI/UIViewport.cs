// Stand-in for the NGUI asset's UIViewport, written from the program's calls: fits this object's camera to the
// screen rectangle between two UI corners seen by the source camera, each frame; onViewportUpdated follows.
using System;
using UnityEngine;

public class UIViewport : MonoBehaviour
{
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
    public float fullSize = 1f;

    public event Action onViewportUpdated;

    private Camera _camera;

    protected virtual void Start()
    {
        _camera = GetComponent<Camera>();
        if (sourceCamera == null) sourceCamera = Camera.main;
    }

    protected virtual void LateUpdate()
    {
        if (topLeft == null || bottomRight == null || sourceCamera == null) return;
        if (_camera == null) _camera = GetComponent<Camera>();
        if (_camera == null) return;
        var tl = sourceCamera.WorldToScreenPoint(topLeft.position);
        var br = sourceCamera.WorldToScreenPoint(bottomRight.position);
        var sw = (float)Screen.width;
        var sh = (float)Screen.height;
        if (sw <= 0f || sh <= 0f) return;
        var rect = new Rect(tl.x / sw, br.y / sh, (br.x - tl.x) / sw, (tl.y - br.y) / sh);
        var size = fullSize * rect.height;
        if (rect != _camera.rect) _camera.rect = rect;
        if (_camera.orthographicSize != size) _camera.orthographicSize = size;
        _camera.enabled = rect.width > 0f && rect.height > 0f;
        onViewportUpdated?.Invoke();
    }
}
