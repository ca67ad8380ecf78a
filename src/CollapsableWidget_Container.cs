/*
 * Returns the summed height of the direct children. A child with a UIFlow is repositioned first
 * and counts its flow height; otherwise a UIWidget counts its height, and any other child adds
 * nothing.
 */
using UnityEngine;

public class CollapsableWidget_Container : MonoBehaviour
{

    public int getHeight()
    {
        int totalHeight = 0;
        for (int i = 0; i < gameObject.transform.childCount; ++i)
        {
            if (gameObject.transform.GetChild(i).GetComponent<UIFlow>() != null)
            {
                gameObject.transform.GetChild(i).GetComponent<UIFlow>().Reposition();
                totalHeight += gameObject.transform.GetChild(i).GetComponent<UIFlow>().height;
            }
            else
            {
                if (gameObject.transform.GetChild(i).GetComponent<UIWidget>() != null)
                {
                    totalHeight += gameObject.transform.GetChild(i).GetComponent<UIWidget>().height;
                }
                else
                {
                    //do nothing
                }

            }
        }

        return totalHeight;
    }


}
