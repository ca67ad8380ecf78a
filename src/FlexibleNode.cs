using UnityEngine;

public class FlexibleNode : MonoBehaviour {

    private DrawableElement de;

    // Use this for initialization
    void Start () {
        // Caches the drawable element on the same object once at start.
        de = GetComponent<DrawableElement>();
    }
}
