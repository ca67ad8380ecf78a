/*
 * Run by the UpdateAnchors message, it stretches each child to the parent width and splits the
 * height left after the first child evenly among the other active children, then repositions the
 * flow.
 */
using UnityEngine;

public class RightPanelFlowLayout : MonoBehaviour
{
    void UpdateAnchors()
    {
        UIWidget parentWidget = transform.parent.GetComponent<UIWidget>();
        int width = parentWidget.width;

        int numActiveChild = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).gameObject.activeSelf)
                numActiveChild++;
        }

        // Example: a parent 900 high, a first child 300 high and three active children give (900 -
        // 300) / 2 = 300 each.
        int height = (parentWidget.height - transform.GetChild(0).GetComponent<UIWidget>().height) / (numActiveChild - 1);
        for (int i = 0; i < transform.childCount; i++)
        {
            UIWidget widget = transform.GetChild(i).GetComponent<UIWidget>();
            widget.width = width;
            if (i != 0)
                widget.height = height;
        }

        GetComponent<UIFlow>().Reposition();
    }
}
