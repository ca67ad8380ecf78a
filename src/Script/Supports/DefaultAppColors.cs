/*
 * Supplies UI colors by name from a fixed default table, with overrides taking precedence.
 * GetColor checks overrides first, then defaults, and returns white for a name in neither table.
 */
using System.Collections.Generic;
using Studio.DataModel.Info;
using UnityEngine;

namespace Script.Supports
{
    public class DefaultAppColors
    {
        private readonly Dictionary<AppColor, Color> defaultColors = new Dictionary<AppColor, Color>();
        private readonly Dictionary<AppColor, Color> overrideColors = new Dictionary<AppColor, Color>();

        public DefaultAppColors()
        {
            defaultColors.Add(AppColor.AvailabilityBar, Color.cyan);
            defaultColors.Add(AppColor.AvailabilityBarShadow, new Color(0.3f, 0.7f, 1.0f, 1.0f));
            defaultColors.Add(AppColor.AvailabilityText, new Color(0.35f, 1f, 1f, 1f));
            defaultColors.Add(AppColor.AvailabilityBackground, new Color(0.35f, 1, 1, 0.3f));
            defaultColors.Add(AppColor.AvailabilityAvailableText, Color.green);
            defaultColors.Add(AppColor.AvailabilityUnavailableText, Color.red);
            defaultColors.Add(AppColor.FallbackColor, Color.white);
            defaultColors.Add(AppColor.BuildsSectionSelected, new Color(0.5f, 0, 0, 0.1f));
            defaultColors.Add(AppColor.BuildsSectionHover, new Color(1, 1, 1, 0.1f));
            defaultColors.Add(AppColor.PartsSectionActive, new Color(0.3f, 0.3f, 0.3f, 0.35f));
            defaultColors.Add(AppColor.PartsSectionInactive, new Color(0.5f, 0.5f, 0.5f, 0.35f));
            defaultColors.Add(AppColor.PartsSectionHover, new Color(0.15f, 0.15f, 0.15f, 0.35f));
            defaultColors.Add(AppColor.InstructionsBackground, new Color(0.20f, 0.20f, 0.20f, 0.0f));
            defaultColors.Add(
                AppColor.InstructionsBackgroundOverlay,
                new Color(0.20f, 0.20f, 0.20f, 0.4f)
            );
            // This override makes GetColor return green for unavailable-item text instead of its
            // red default, until another override replaces it.
            SetColorOverride(AppColor.AvailabilityUnavailableText, Color.green);
        }

        public Color GetColor(AppColor colorName)
        {
            if (overrideColors.TryGetValue(colorName, out var color))
                return color;
            if (defaultColors.TryGetValue(colorName, out color))
                return color;
            // White also serves when a name has neither an override nor a default.
            return Color.white;
        }

        public void SetColorOverride(AppColor colorName, Color color)
        {
            // Indexer assignment lets a repeated call replace the earlier override instead of
            // throwing.
            overrideColors[colorName] = color;
        }
    }
}
