/*
 * A UI Toolkit tooltip shown at the mouse position and moved back on screen once its layout has
 * been calculated. While InterceptClicks is true, it hooks NGUI's UICamera press event. Ctrl or
 * Command presses are then swallowed and reported through Clicked. Both HideTooltip and Close
 * switch interception off, so the handler does not stay registered.
 */
using Cysharp.Threading.Tasks;
using Beltarel.Core;
using Studio.UI;
using Studio.View.Overlay;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using Debug = UnityEngine.Debug;

namespace UI_Script.Toolkit.Views
{
    public class TooltipPanel : ViewBase, ITooltipPanel
    {
        private const string k_TooltipLabelName = "TooltipLabel";
        private const string k_TooltipAnchorName = "TooltipAnchor";

        private readonly Label _tooltipLabel;
        private readonly VisualElement _tooltipAnchor;
        private bool _interceptClicks;

        public event System.Action Clicked;

        public bool InterceptClicks
        {
            get => _interceptClicks;
            set
            {
                // This guard keeps the handler from being added twice or removed when it was never
                // added.
                if (_interceptClicks == value)
                {
                    return;
                }

                _interceptClicks = value;

                if (value)
                {
                    UICamera.onPress += BlockUICameraOnPress;
                }
                else
                {
                    UICamera.onPress -= BlockUICameraOnPress;
                }
            }
        }

        public bool IsVisible => _tooltipAnchor.resolvedStyle.display == DisplayStyle.Flex;
        public string CurrentText => _tooltipLabel.text;

        public class Factory : PlaceholderFactory<TooltipPanel>
        {
        }

        public TooltipPanel(IViewRoot viewRoot) : base(viewRoot)
        {
            // Both elements are looked up by name in the view root's tree.
            _tooltipLabel = VisualElement.Q<Label>(k_TooltipLabelName);
            _tooltipAnchor = VisualElement.Q<VisualElement>(k_TooltipAnchorName);

            // The panel starts hidden, with interception off.
            HideTooltip();
        }

        private void BlockUICameraOnPress(GameObject pressObject, bool state)
        {
            // The tooltip takes the place of an NGUI infotip box, which did not block modifier+click!
            // Don't intercept normal clicks, or tooltips will prevent us from interacting with the screen.
            if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
            {
                return;
            }

            // Clearing the touch's pressed and dragged targets stops NGUI from handing this press
            // to whatever is under the cursor.
            UICamera.currentTouch.pressed = null;
            UICamera.currentTouch.dragged = null;
            Clicked?.Invoke();
        }

        public void ShowTooltip(string text)
        {
            _tooltipAnchor.style.display = DisplayStyle.Flex;

            _tooltipLabel.text = text;

            Vector2 mousePosition = Input.mousePosition.ToXY();

            // Input.mousePosition has a bottom-left origin, which is why it sets bottom rather
            // than top.
            _tooltipAnchor.style.left = mousePosition.x;
            _tooltipAnchor.style.bottom = mousePosition.y;

            ClampTooltipPosition(mousePosition).Forget();
        }

        private async UniTaskVoid ClampTooltipPosition(Vector2 pos)
        {
            //Need to call WaitForEndOfFrame because layout will updated in later frame!
            await UniTask.WaitForEndOfFrame();
            // If the right edge is past the screen, for example 2000 on a 1920-wide screen, the
            // tooltip shifts left by the 80-pixel overflow plus 8, giving 88.
            float right = _tooltipLabel.parent.worldBound.xMax;
            if (right > Screen.width)
            {
                float exceed = (right - Screen.width) + 8;
                _tooltipAnchor.style.left = pos.x - exceed;
            }

            // worldBound has its origin at the top left, so yMin is the top edge; if it passes
            // above the screen, bottom is lowered by the overflow plus 8 pixels.
            float top = _tooltipLabel.parent.worldBound.yMin;
            // Here the position is only corrected when the box passes the top of the screen; it is
            // not pushed up when it passes the bottom.
            if (top < 0)
            {
                float exceed = -top + 8;
                _tooltipAnchor.style.bottom = pos.y - exceed;
            }
        }

        public void HideTooltip()
        {
            _tooltipAnchor.style.display = DisplayStyle.None;
            // Hiding also switches interception off, so clicks are not swallowed while no tooltip
            // is shown.
            InterceptClicks = false;
        }

        public override void Close()
        {
            base.Close();
            // Turns interception off so the static UICamera handler does not outlive the panel.
            InterceptClicks = false;
        }
    }
}
