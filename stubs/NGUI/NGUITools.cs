// Stand-in for the NGUI asset's NGUITools, written from the program's calls.
using UnityEngine;

public static class NGUITools
{
    private static string s_Clipboard = "";

    /// <summary>The system clipboard (kept in the process here).</summary>
    public static string clipboard
    {
        get => s_Clipboard;
        set => s_Clipboard = value ?? "";
    }

    /// <summary>The component of that type on the object or its nearest parent having one.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component => go != null ? go.GetComponentInParent<T>(true) : null;

    public static T FindInParents<T>(Transform trans) where T : Component => trans != null ? trans.GetComponentInParent<T>(true) : null;

    public static bool GetActive(Behaviour mb) => mb != null && mb.enabled && mb.gameObject.activeInHierarchy;

    public static bool GetActive(GameObject go) => go != null && go.activeInHierarchy;

    /// <summary>Destroys the object; a GameObject is first taken out of its parent so it no longer counts as a child.</summary>
    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        if (obj is Transform t) obj = t.gameObject;
        if (obj is GameObject go) go.transform.SetParent(null);
        Object.Destroy(obj);
    }

    /// <summary>Destroys all children of the transform.</summary>
    public static void DestroyChildren(Transform t)
    {
        if (t == null) return;
        while (t.childCount > 0) Destroy(t.GetChild(0).gameObject);
    }

    /// <summary>Tells the widgets under the object that their parent changed.</summary>
    public static void MarkParentAsChanged(GameObject go)
    {
        if (go == null) return;
        foreach (var w in go.GetComponentsInChildren<UIWidget>(true))
        {
            w.MarkAsChanged();
        }
    }

    /// <summary>Puts the object and all its children on the layer.</summary>
    public static void SetLayer(GameObject go, int layer)
    {
        if (go == null) return;
        go.layer = layer;
        var t = go.transform;
        for (var i = 0; i < t.childCount; i++) SetLayer(t.GetChild(i).gameObject, layer);
    }
}
