/*
 * Fixes the tooltip manipulator to TooltipViewData and exposes its text and key as separate
 * properties. Each setter assigns a new TooltipViewData through base.TooltipData, copying the
 * other field from the current value, so changing the text keeps the key and changing the key
 * keeps the text.
 */
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using Studio.View.Data;
namespace Studio.View.Manipulators
{
    public class StudioTooltipManipulator : TooltipManipulator<TooltipViewData>
    {
        public string TooltipText
        {
            get
            {
                return base.TooltipData.Text;
            }
            set
            {
                base.TooltipData = new TooltipViewData
                {
                    Text = value,
                    Key = base.TooltipData.Key
                };
            }
        }

        public TooltipKey TooltipKey
        {
            get
            {
                return base.TooltipData.Key;
            }
            set
            {
                base.TooltipData = new TooltipViewData
                {
                    Text = base.TooltipData.Text,
                    Key = value
                };
            }
        }

        /// <summary>
        /// Text and key are packed into the initial TooltipViewData. delaySeconds defaults to 0.5
        /// and allowClick to false, and both go straight to the base.
        /// </summary>
        public StudioTooltipManipulator(ITooltipHandler<TooltipViewData> tooltipHandler, string text = null, TooltipKey tooltipKey = TooltipKey.None, float delaySeconds = 0.5f, bool allowClick = false)
            : base(tooltipHandler, new TooltipViewData
            {
                Text = text,
                Key = tooltipKey
            }, delaySeconds, allowClick)
        {
        }
    }
}
