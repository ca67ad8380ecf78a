// Stand-in for the NGUI asset's SpringPosition, written from the program's calls: pulls the object's local
// position towards the target a little more each frame, then stops there and reports.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
    public delegate void OnFinished();

    public static SpringPosition current;

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public bool worldSpace;
    public OnFinished onFinished;

    protected virtual void Update()
    {
        var pos = worldSpace ? transform.position : transform.localPosition;
        var t = 1f - Mathf.Exp(-strength * Time.unscaledDeltaTime);
        pos = Vector3.Lerp(pos, target, t);
        var done = (pos - target).sqrMagnitude < 0.01f;
        if (done) pos = target;
        if (worldSpace) transform.position = pos;
        else transform.localPosition = pos;
        if (!done) return;
        enabled = false;
        current = this;
        try
        {
            onFinished?.Invoke();
        }
        finally
        {
            current = null;
        }
    }

    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
    {
        var sp = go.GetComponent<SpringPosition>();
        if (sp == null) sp = go.AddComponent<SpringPosition>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }
}
