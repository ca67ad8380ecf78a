/*
 * A value type that bundles tooltip text, a keyboard shortcut and a help-link key, with equality
 * over all three fields.
 */
using System;
using Studio.Application.Services.Backend;
using Studio.DataModel.Preferences.DataTypes;

namespace Studio.Presentation.Data
{
    public struct StudioTooltipData : IEquatable<StudioTooltipData>
    {
        public string Text { get; set; }
        public KeyboardShortcut Shortcut { get; set; }
        public ExternalLinkKeyEnum HelpLinkKey { get; set; }

        public bool Equals(StudioTooltipData other)
        {
            return Text == other.Text && Shortcut == other.Shortcut && HelpLinkKey == other.HelpLinkKey;
        }

        public override bool Equals(object obj)
        {
            if (obj is not StudioTooltipData other)
            {
                return false;
            }

            return Equals(other);
        }

        public override int GetHashCode()
        {
            // The enums are cast to int before hashing. Values that are equal under Equals hash
            // alike, and a null Text is allowed.
            return HashCode.Combine(Text, (int)Shortcut, (int)HelpLinkKey);
        }
    }
}
