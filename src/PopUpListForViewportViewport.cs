/*
 * Disables Delete Viewport when only one viewport exists, and Add Viewport when the manager
 * reports that no new viewport can be added; both checks run once on Start.
 */
using UnityEngine;

public class PopUpListForViewportViewport : MonoBehaviour
{

	void Start()
	{
        SBMenuItem_Style6 addViewportItem = transform.Find("FlowLayout").Find("Add Viewport").GetComponent<SBMenuItem_Style6>();
        SBMenuItem_Style6 deleteViewportItem = transform.Find("FlowLayout").Find("Delete Viewport").GetComponent<SBMenuItem_Style6>();
        if (ViewportsManager.Instance.ViewportList.Count == 1)
        {
            deleteViewportItem.IsDisable = true;
        }

        if( ViewportsManager.Instance.IsPossibleToAddNewViewport() == false)
        {
            addViewportItem.IsDisable = true;
        }
    }
}
