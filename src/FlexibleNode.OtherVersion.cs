using UnityEngine;

public class FlexibleNode : MonoBehaviour
{
    private DrawableElement de;

    // Use this for initialization.
    private void Start ()
    {
        // Cached once at Start; null if there is no DrawableElement.
        de = GetComponent<DrawableElement>();
    }
}
