/*
 * Creates input-blocking overlays over parts of the tutorial UI. Instantiate loads a guard prefab,
 * sizes its UIWidget to a target, parents it under the target's transform and records the created
 * root in a static list. The Block methods each pick one target widget, or several children of
 * one, and call Instantiate for each, so whatever is left uncovered stays usable. Hovering a guard
 * switches the mouse cursor to a not-allowed state. DestroyAll tears down every recorded guard,
 * and each guard's OnDestroy takes its object back out of the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Tutorial_EventGuard : MonoBehaviour
{
    /// <summary>
    /// Shared by every guard; holds the root objects created by Instantiate so DestroyAll can reach
    /// them without searching the scene.
    /// </summary>
    private static readonly List<GameObject> objectList = new List<GameObject>();

    /// <summary>
    /// The centre is a local position in the parent's space and the size is in widget pixels;
    /// because the guard becomes a child of the target, it moves with it and is destroyed along
    /// with it.
    /// </summary>
    public static Tutorial_EventGuard Instantiate(Transform parentTransform, Vector3 centerInLocalPosition, int width, int height)
    {
        GameObject go = Instantiate(Resources.Load("Tutorial/Tutorial_EventGuard")) as GameObject;
        // The component is looked up anywhere under the prefab root, so the sized widget may sit
        // on a child, while the root is what gets parented and listed.
        Tutorial_EventGuard eventGuard = go.GetComponentInChildren<Tutorial_EventGuard>();

        eventGuard.GetComponent<UIWidget>().width = width;
        eventGuard.GetComponent<UIWidget>().height = height;
        // SetParent keeps the world transform by default, so scale and position are reset
        // afterwards to put the guard at unit scale on the given local point.
        go.transform.SetParent(parentTransform);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = centerInLocalPosition;

        objectList.Add(go);
        return eventGuard;
    }

    private void OnDestroy()
    {
        objectList.Remove(gameObject);
    }

    public static void DestroyAll()
    {
        // Unity defers Destroy to the end of the frame, so the removals in OnDestroy run after
        // this loop and do not change the list while it is being enumerated.
        foreach (GameObject go in objectList)
        {
            Destroy(go);
        }
    }

    /// <summary>
    /// Called by the UI event system on hover enter and exit; the cursor shows the blocked state
    /// only while the pointer is over this guard.
    /// </summary>
    private void OnHover(bool isOver)
    {
        if (isOver)
        {
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Tutorial_NotAllowed);
        }
        else
        {
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
        }
    }

    #region Public Interface
        /// <summary>
        /// The only Block method that checks for a missing target; without a menubar it does
        /// nothing.
        /// </summary>
        public static void BlockMenubarForWindow()
        {
            if (MenubarForWindow.Current != null)
            {
                UIWidget menubar = MenubarForWindow.Current.GetComponent<UIWidget>();
                Instantiate(menubar.transform, new Vector3(0f, 0f, 0f), menubar.width, menubar.height);
            }

        }

    public static void BlockBottomPanel()
    {

        UIWidget buildingPalettePanelWidget = BuildingPalettePanel.Current.GetComponent<UIWidget>();
        Instantiate(buildingPalettePanelWidget.transform, Vector3.zero, buildingPalettePanelWidget.width, buildingPalettePanelWidget.height);
    }

    public static void BlockStatusBar()
    {
        UIWidget brickInfoWidget = BrickInfoWidget.Current.GetComponent<UIWidget>();
        Instantiate(brickInfoWidget.transform, new Vector3(0f, 0f, 0f), brickInfoWidget.width, brickInfoWidget.height);

    }

    public static void BlockRightPanel()
    {
        UIWidget rightPanel = RightPanelWidget.Current.GetComponent<UIWidget>();
        // Worked numbers: for a 300x600 panel the guard is centred at (-150, -300) and is 320
        // wide; odd sizes round toward zero in the integer division, so a width of 301 also gives
        // -150.
        Instantiate(rightPanel.transform, new Vector3(-rightPanel.width / 2, -rightPanel.height / 2, 0f), rightPanel.width + 20, rightPanel.height);
    }

    public static void BlockTabBar()
    {
        UIWidget tabbar = Tabbar.Current.GetComponent<UIWidget>();
        // Shifted right by half the width, e.g. a 400-wide tab bar gives x = 200, while y stays at
        // the tab bar's own origin.
        Instantiate(tabbar.transform, new Vector3(tabbar.width / 2, 0f, 0f), tabbar.width, tabbar.height);
    }

    public static void BlockToolBar()
    {
        UIWidget toolbar = GameObject.Find("Toolbar").GetComponent<UIWidget>();
        Instantiate(toolbar.transform, Vector3.zero, toolbar.width, toolbar.height);

    }

    public static void BlockToolBarWOHinge()
    {
        Transform toolbar = GameObject.Find("Toolbar").transform;
        // Guards are parented to each child, not to the toolbar, so childCount stays fixed while
        // the loop runs.
        for (int i = 0; i < toolbar.childCount; i++)
        {
            Transform tr = toolbar.GetChild(i);
            // The background and the Hinge child stay uncovered; children without a UIWidget are
            // skipped and stay usable as well.
            if (!tr.name.Equals("background") && !tr.name.Equals("Hinge"))
            {
                UIWidget w = tr.GetComponent<UIWidget>();
                if (w != null)
                {
                    Instantiate(w.transform, Vector3.zero, w.width, w.height);
                }
            }
        }
    }

    /// <summary>
    /// Same as BlockToolBarWOHinge, but LogIntoPriviNex is the child left uncovered.
    /// </summary>
    public static void BlockToolBarWOLogIntoPriviNex()
    {
        Transform toolbar = GameObject.Find("Toolbar").transform;
        for (int i = 0; i < toolbar.childCount; i++)
        {
            Transform tr = toolbar.GetChild(i);
            // Name matching is exact and case-sensitive, so a child under a different name would
            // get covered.
            if (!tr.name.Equals("background") && !tr.name.Equals("LogIntoPriviNex"))
            {
                UIWidget w = tr.GetComponent<UIWidget>();
                if (w != null)
                {
                    Instantiate(w.transform, Vector3.zero, w.width, w.height);
                }
            }
        }
    }

    public static void BlockBottomPanelWOSearchBox()
    {
        UIWidget bottomPanel = null;
        // Covers the gallery view and three Title children one by one, leaving the search box
        // open; each Find path must exist, since Find returns null and the chained call would then
        // throw.
        bottomPanel = BuildingPalettePanel.Current.transform.Find("Container_Insert").Find("GalleryView").GetComponent<UIWidget>();
        Instantiate(bottomPanel.transform, new Vector3(bottomPanel.width / 2, 0f, 0f), bottomPanel.width, bottomPanel.height);

        bottomPanel = BuildingPalettePanel.Current.transform.Find("Container_Insert").Find("Title").Find("ColorTile_Mini").GetComponent<UIWidget>();
        Instantiate(bottomPanel.transform, new Vector3(bottomPanel.width / 2, 0f, 0f), bottomPanel.width, bottomPanel.height);

        bottomPanel = BuildingPalettePanel.Current.transform.Find("Container_Insert").Find("Title").Find("Filter").GetComponent<UIWidget>();
        Instantiate(bottomPanel.transform, new Vector3(bottomPanel.width / 2, 0f, 0f), bottomPanel.width, bottomPanel.height);

        bottomPanel = BuildingPalettePanel.Current.transform.Find("Container_Insert").Find("Title").Find("TextureSize").GetComponent<UIWidget>();
        // Unlike the three guards above, this one sits at the widget's own origin with no
        // half-width shift.
        Instantiate(bottomPanel.transform, Vector3.zero, bottomPanel.width, bottomPanel.height);

    }

    public static void BlockBottomPanelWOGallery()
    {
        UIWidget bottomPanel = null;
        // Covers Category and the search box instead of the gallery view, so the gallery stays
        // usable; Category is shifted right by half its width and down by half its height, e.g.
        // 200x80 gives (100, -40).
        bottomPanel = BuildingPalettePanel.Current.transform.Find("Container_Insert").Find("Category").GetComponent<UIWidget>();
        Instantiate(bottomPanel.transform, new Vector3(bottomPanel.width / 2, -bottomPanel.height / 2, 0f), bottomPanel.width, bottomPanel.height);


        bottomPanel = BuildingPalettePanel.Current.transform.Find("Container_Insert").Find("Title").Find("ColorTile_Mini").GetComponent<UIWidget>();
        Instantiate(bottomPanel.transform, new Vector3(bottomPanel.width / 2, 0f, 0f), bottomPanel.width, bottomPanel.height);

        bottomPanel = BuildingPalettePanel.Current.transform.Find("Container_Insert").Find("Title").Find("Filter").GetComponent<UIWidget>();
        Instantiate(bottomPanel.transform, new Vector3(bottomPanel.width / 2, 0f, 0f), bottomPanel.width, bottomPanel.height);

        bottomPanel = BuildingPalettePanel.Current.transform.Find("Container_Insert").Find("Title").Find("TextureSize").GetComponent<UIWidget>();
        Instantiate(bottomPanel.transform, Vector3.zero, bottomPanel.width, bottomPanel.height);

        bottomPanel = SearchBox.Current.GetComponent<UIWidget>();
        Instantiate(bottomPanel.transform, Vector3.zero, bottomPanel.width, bottomPanel.height);

    }

    /// <summary>
    /// Covers every panel this class knows except the viewport; each call adds new guards to the
    /// shared list, so calling it twice stacks duplicate guards.
    /// </summary>
    public static void BlockAllWOScene()
    {
        BlockToolBar();
        BlockTabBar();
        BlockRightPanel();
        BlockStatusBar();
        BlockBottomPanel();
        BlockMenubarForWindow();
    }
    #endregion
}
