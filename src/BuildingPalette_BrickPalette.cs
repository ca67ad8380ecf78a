/*
 * On Start, stops sprite updates on the DropDownList of the child named Category and refreshes
 * this object's UIWidget anchors.
 */
using UnityEngine;

public class BuildingPalette_BrickPalette : MonoBehaviour
{
    void init()
    {
        transform.Find("Category").GetComponent<DropDownList>().updateSprite = false;

        this.GetComponent<UIWidget>().UpdateAnchors();
    }

    private void Start()
    {
        init();
    }
}
