/*
 * Keeps a local camera matched to a target camera by copying its viewport rect and orthographic
 * size every LateUpdate, and copies nothing while either camera is unassigned.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;


public class MatchTargetCameraSize : MonoBehaviour
{
    [SerializeField]
    private Camera _targetCamera;
    [SerializeField]
    private Camera _localCamera;

    private void Reset()
    {
        if (_localCamera == null)
        {
            _localCamera = GetComponent<Camera>();
        }
    }

    private void LateUpdate()
    {
        if (_localCamera != null && _targetCamera != null)
        {
            _localCamera.rect = _targetCamera.rect;
            _localCamera.orthographicSize = _targetCamera.orthographicSize;
        }
    }
}
