/*
 * Keeps the grid toolbar icon in step with BelleMexConfig.GridType. On each onChangedGridType
 * event, and once in Start, it picks the sprite for the current grid and shows the plate label
 * only for Grid_Medium_Plate. OnClickItem switches the grid type between Grid_Medium and
 * Grid_Medium_Plate and leaves the icon update to that event.
 */
using UnityEngine;
using Studio.Connectivity;

public class ToolBar_Grid : MonoBehaviour {
    private BoxCollider boxCollider;

    private SBButton button;
    public GameObject m_plateLabelGo;

    public UISprite m_Sprite;

    /// <summary>
    /// Disabled also turns off the collider so the button stops receiving pointer events; any other
    /// state turns it back on.
    /// </summary>
    private void SetState(SBButtonColor.State state, bool immediate) {
        if (state == SBButtonColor.State.Disabled) {
            boxCollider.enabled = false;
        }
        else {
            boxCollider.enabled = true;
        }

        button.SetState(state, immediate);
    }

    // Use this for initialization
    private void getComponents() {
        button = GetComponent<SBButton>();
        boxCollider = GetComponent<BoxCollider>();
    }

    /// <summary>
    /// Grid_Medium goes to Grid_Medium_Plate; every other type, including Grid_Coarse and
    /// Grid_Fine, goes to Grid_Medium.
    /// </summary>
    private void OnClickItem() {
        if (Preferences.Instance.BelleMexConfig.GridType == GridType.Grid_Medium) {
            Preferences.Instance.BelleMexConfig.GridType = GridType.Grid_Medium_Plate;
        }
        else {
            Preferences.Instance.BelleMexConfig.GridType = GridType.Grid_Medium;
        }
    }

    private void handleEvent() {
        // The button is always shown as Pressed, whatever the grid type.
        SetState(SBButtonColor.State.Pressed, false);

        // The plate grid reuses the medium sprite and marks the plate with the extra label; a type
        // not matched below leaves the sprite as it was.
        if (Preferences.Instance.BelleMexConfig.GridType == GridType.Grid_Medium_Plate) {
            m_plateLabelGo.SetActive(true);
            m_Sprite.spriteName = "grid-medium";
        }
        else {
            m_plateLabelGo.SetActive(false);

            if (Preferences.Instance.BelleMexConfig.GridType == GridType.Grid_Coarse) {
                m_Sprite.spriteName = "grid-coarse";
            }
            else if (Preferences.Instance.BelleMexConfig.GridType == GridType.Grid_Medium) {
                m_Sprite.spriteName = "grid-medium";
            }
            else if (Preferences.Instance.BelleMexConfig.GridType == GridType.Grid_Fine) {
                m_Sprite.spriteName = "grid-fine";
            }
        }
    }

    private void initEventHandler() {
        Preferences.Instance.BelleMexConfig.onChangedGridType += handleEvent;
    }

    private void OnDestroy() {
        Preferences.Instance.BelleMexConfig.onChangedGridType -= handleEvent;
    }

    // Use this for initialization
    private void Start() {
        // Components are fetched before handleEvent, which needs boxCollider and button through
        // SetState.
        getComponents();
        initEventHandler();
        handleEvent();
    }
}
