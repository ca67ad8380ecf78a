/*
 * On the macOS player only, hides the menubar widget once at Awake and adds 30 to the absolute
 * top-anchor offset of every listed widget; on other platforms nothing changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.UI_Script
{
    public class UILayoutAdjustmentBasedOnPlatform_InsructionMode : MonoBehaviour
    {
        [SerializeField]
        private UIWidget uiMenubarForWindows;
        
        [SerializeField]
        private List<UIWidget> uiWidgetsToOffset = new List<UIWidget>();

        protected void Awake()
        {
            if (Application.platform != RuntimePlatform.OSXPlayer)
            {
                return;
            }

            uiMenubarForWindows.gameObject.SetActive(false);

            foreach (var uiWidget in uiWidgetsToOffset)
            {
                uiWidget.topAnchor.absolute += 30;
            }
        }
    }
}
