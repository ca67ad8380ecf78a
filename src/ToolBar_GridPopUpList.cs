using UnityEngine;

/// <summary>
/// Closes the popup it sits on when a click lands outside the popup's widget bounds.
/// </summary>
public class ToolBar_GridPopUpList : MonoBehaviour {
    private void OnDestroy() {
        UICamera.onClick -= HandleClick;
    }

    private void Start() {
        UICamera.onClick += HandleClick;
    }

    private void HandleClick(GameObject obj) {
        Bounds bounds = GetComponent<UIWidget>().CalculateBounds();
        // Turns the mouse position into the widget's local space so it can be compared with
        // CalculateBounds. The result is already an offset from this object.
        Vector3 offset = transform.worldToLocalMatrix.MultiplyPoint(
                                   UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition));

        if (bounds.Contains(offset) == false) {
            // Destroying the object also runs OnDestroy, which removes the global click handler.
            Destroy(gameObject);
        }
    }
}
