/*
 * Configures the step-list reference-image popup at Start. It scans the selected parts and the
 * other selectables once, then sets the enabled state of Show, Hide, Lock, Overlay, Delete and
 * Rename and the checked state of Lock and Overlay.
 */
using Studio.DataModel.Model;
using UnityEngine;

public class PopUpListForStepListReferenceImageItem : MonoBehaviour {
    [SerializeField] private SBMenuItem _menuItemShow;
    [SerializeField] private SBMenuItem _menuItemHide;
    [SerializeField] private SBMenuItem _menuItemLock;
    [SerializeField] private SBMenuItem _menuItemOverlay;
    [SerializeField] private SBMenuItem _menuItemDelete;
    [SerializeField] private SBMenuItem _menuItemRename;

    private void Start() {
        bool existsShownLDrawPart = false, existsHiddenLDrawPart = false;
        bool existsAnyReferenceImage = false, isLocked = false;
        bool existsAnyLockableLayer = false, isOverlay = false;

        foreach (var select in SelectionManager.Instance.SelectingList) {
            if (select.IsHided) {
                existsHiddenLDrawPart = true;
            }
            else {
                existsShownLDrawPart = true;
            }
        }

        foreach (var selectable in SelectionManager.Instance.SelectingListSelectables) {
            if (selectable.IsHidden) {
                existsHiddenLDrawPart = true;
            } else {
                existsShownLDrawPart = true;
            }

            // Lock's checked state mirrors the first selectable, whatever its type, and Lock is
            // enabled whenever any selectable is selected.
            if (!existsAnyReferenceImage) {
                existsAnyReferenceImage = true;
                isLocked = selectable.IsLocked;
            }

            // Overlay's enabled and checked state come from the first ReferenceImage among the
            // selectables; any later ones are ignored.
            if (!existsAnyLockableLayer) {
                if (selectable is ReferenceImage referenceImage) {
                    existsAnyLockableLayer = true;
                    isOverlay = referenceImage.IsOverlay;
                }
            }
        }

        _menuItemHide.IsDisable = !existsShownLDrawPart;
        _menuItemShow.IsDisable = !existsHiddenLDrawPart;

        _menuItemLock.IsDisable = !existsAnyReferenceImage;
        _menuItemLock.GetComponent<SBButton>().IsChecked = isLocked;

        _menuItemOverlay.IsDisable = !existsAnyLockableLayer;
        _menuItemOverlay.GetComponent<SBButton>().IsChecked = isOverlay;

        // Delete needs at least one selected part or selectable.
        _menuItemDelete.IsDisable = (SelectionManager.Instance.SelectingCount == 0) && (SelectionManager.Instance.SelectingListSelectables.Count == 0);

        // Rename needs exactly one selectable that implements IRenameable and no selected parts;
        // the short-circuit order keeps index 0 from being read on an empty list.
        _menuItemRename.IsDisable = (SelectionManager.Instance.SelectingCount != 0) || (SelectionManager.Instance.SelectingListSelectables.Count != 1) || !(SelectionManager.Instance.SelectingListSelectables[0] is IRenameable);
    }
}
