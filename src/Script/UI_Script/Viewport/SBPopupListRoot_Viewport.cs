/*
 * Chooses which popup list to build: with a selecting count of zero but either listed selectables
 * or a pointed selectable, it builds from the reference-image prefab; every other case, such as a
 * count of 1, falls through to the base popup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Script.UI_Script.Viewport
{
    public class SBPopupListRoot_Viewport : SBPopupListRoot
    {
        [SerializeField]
        private GameObject _referenceImagePopupListPrefab;
        
        protected override GameObject CreatePopupList()
        {
            if (SelectionManager.Instance.SelectingCount == 0)
            {
                if (SelectionManager.Instance.SelectingListSelectables.Count > 0 ||
                    SelectionManager.Instance.PointingBrickInfo.PointingSelectable != null)
                {
                    return PopupListPrefabFactory.Create(_referenceImagePopupListPrefab).gameObject;
                }
            }

            return base.CreatePopupList();
        }
    }
}
