/*
 * Sets the object's uniform scale before each camera culls, from a curve of its distance to that
 * camera, so each camera can show it at a different size. Orthographic cameras use the fixed
 * serialized distance instead.
 */
using UnityEngine;

public class ScaleByCameraDistance : MonoBehaviour
{
    private void OnEnable()
    {
        // Removing the handler first keeps it from being registered twice if OnEnable runs more
        // than once.
        Camera.onPreCull -= Camera_OnPreCull;
        Camera.onPreCull += Camera_OnPreCull;
    }

    private void OnDisable()
    {
        Camera.onPreCull -= Camera_OnPreCull;
    }

    private void Camera_OnPreCull(Camera currentCamera)
    {
        var distance = GetDistance(currentCamera);

        // The curve maps distance to a scale factor applied to all three axes.
        var scale = _cameraDistanceScaleCurve.Evaluate(distance);
        transform.localScale = Vector3.one * scale;
    }

    [SerializeField]
    private float _orthoCameraDistance = 1f;

    [SerializeField]
    private AnimationCurve _cameraDistanceScaleCurve;

    private float GetDistance(Camera currentCamera)
    {
        if (currentCamera.orthographic)
        {
            return _orthoCameraDistance;
        }

        return Vector3.Distance(transform.position, currentCamera.transform.position);
    }
}
