/*
 * Maps each arrow-head style value to the resource name of its dropdown icon. The icons differ
 * only in head shape and in whether the head is empty or filled.
 */
using UnityEngine;

namespace Ins_StyleHelper
{
    public class ArrowStyle
    {
        public static string GetArrowStyleDropdownIconName(ArrowStyleT type)
        {
            switch (type)
            {
                case ArrowStyleT.NoHeads:
                    return "arrow-head-nohead-dropdown";
                case ArrowStyleT.TriangleEmpty:
                    return "arrow-head-triangle-empty-dropdown";
                case ArrowStyleT.TriangleFilled:
                    return "arrow-head-triangle-filled-dropdown";
                case ArrowStyleT.RectangleEmpty:
                    return "arrow-head-rectangle-empty-dropdown";
                case ArrowStyleT.RectangleFilled:
                    return "arrow-head-rectangle-filled-dropdown";
                case ArrowStyleT.CircleEmpty:
                    return "arrow-head-circle-empty-dropdown";
                case ArrowStyleT.CircleFilled:
                    return "arrow-head-circle-filled-dropdown";
                case ArrowStyleT.Line:
                    return "arrow-head-line-dropdown";
                // Any value without its own case falls back to the filled-triangle icon, which is
                // the same name TriangleFilled returns. This includes an integer cast to the enum.
                default:
                    return "arrow-head-triangle-filled-dropdown";
            }
        }
    }
}
