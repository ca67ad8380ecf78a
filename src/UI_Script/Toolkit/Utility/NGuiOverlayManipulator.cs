/*
 * Keeps a UI Toolkit element laid over an NGUI widget. Each time the widget's onChange fires, two
 * of its world corners are projected to screen space through the widget's anchor camera, flipped
 * to a top-left origin, and used to position and size the target element. The target is only
 * updated when onChange fires, not when the manipulator is first attached.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace UI_Script.Toolkit.Utility
{
    public class NGuiOverlayManipulator : Manipulator
    {
        private readonly UIWidget _nguiWidget;

        public NGuiOverlayManipulator(UIWidget nguiWidget) => _nguiWidget = nguiWidget;

        private void UpdatePosition()
        {
            // Get NGUI bounds in UI Toolkit space
            Vector3 topLeft = GetScreenCornerInUIToolkitSpace(_nguiWidget, _nguiWidget.worldCorners[1]);
            Vector3 bottomRight = GetScreenCornerInUIToolkitSpace(_nguiWidget, _nguiWidget.worldCorners[3]);

            SetCorners(target, topLeft, bottomRight);
        }

        private static Vector3 GetScreenCornerInUIToolkitSpace(UIWidget nguiWidget, Vector3 nguiCorner)
        {
            Vector3 uiCorner = nguiWidget.anchorCamera.WorldToScreenPoint(nguiCorner);
            // Screen points count y upward from the bottom, while UI Toolkit counts downward from
            // the top; with height 1080, y 900 becomes 180.
            uiCorner.y = Screen.height - uiCorner.y;
            return uiCorner;
        }

        private static void SetCorners(VisualElement visualElement, Vector3 topLeft, Vector3 bottomRight)
        {
            visualElement.transform.position = topLeft;
            // The size is the difference between the flipped corners, for example x from 100 to
            // 400 gives a width of 300.
            visualElement.style.width = new Length(bottomRight.x - topLeft.x);
            visualElement.style.height = new Length(bottomRight.y - topLeft.y);
        }

        // Transform Manipulator
        protected override void RegisterCallbacksOnTarget() => _nguiWidget.onChange += UpdatePosition;

        /// <summary>
        /// Removing the handler stops the overlay from following the widget.
        /// </summary>
        protected override void UnregisterCallbacksFromTarget() => _nguiWidget.onChange -= UpdatePosition;
    }
}
