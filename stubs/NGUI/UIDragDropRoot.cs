// Stand-in for the NGUI asset's UIDragDropRoot, written from the program's calls: marks the object that dragged
// items are moved under while they are dragged.
using UnityEngine;

public class UIDragDropRoot : MonoBehaviour
{
    public static Transform root;

    protected virtual void OnEnable() => root = transform;

    protected virtual void OnDisable()
    {
        if (root == transform) root = null;
    }
}
