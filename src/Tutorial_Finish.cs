/*
 * Shows the tutorial's finish widget from a prefab, placed under the overlay panel when one
 * exists, and lets both its close and finish buttons raise the same onSubmit callback.
 */
using Script.UI_Script.Viewport;
using UnityEngine;

public class Tutorial_Finish : MonoBehaviour
{
    public delegate void VoidDelegate();

    public VoidDelegate onSubmit;
    public SBButton closeButton;
    public SBButton finishButton;

    #region Construction and Destruction
    public static Tutorial_Finish Instantiate()
    {
        GameObject go = Instantiate(Resources.Load("Tutorial/TutorialWidget_Finish")) as GameObject;
        Tutorial_Finish completeWidget = go.GetComponent<Tutorial_Finish>();
        // Without a PanelForOverlay object the widget stays at the scene root, and the local
        // position set below is then its world position.
        var guard = GameObject.Find("PanelForOverlay");
        if (guard != null)
        {
            go.transform.SetParent(guard.transform);
        }
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        return completeWidget;
    }
    #endregion

    #region Private Methods
    private void Start()
    {
        // onSubmit is read at click time, so a caller can assign it after Instantiate returns;
        // with none assigned, a click does nothing.
        EventDelegate.Add(closeButton.onClick, delegate
        {
            if (onSubmit != null)
            {
                onSubmit();
            }
        });
        EventDelegate.Add(finishButton.onClick, delegate
        {
            if (onSubmit != null)
            {
                onSubmit();
            }
        });
    }

    #endregion
}
