/*
 * Records whether the pointer is over this object from the OnHover message and exposes it through
 * IsHover; ParentItem only stores a reference to the owning folder row.
 */
using UnityEngine;

public class BuildingPalette_FolderItem_Button : MonoBehaviour
{
    private bool isHover;

    private BuildingPalette_FolderItem parentItem;

    public bool IsHover
    {
        get
        {
            return this.isHover;
        }
    }

    public BuildingPalette_FolderItem ParentItem
    {
        set
        {
            this.parentItem = value;
        }
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    private void OnHover(bool isOver)
    {
        this.isHover = isOver;
    }
}
