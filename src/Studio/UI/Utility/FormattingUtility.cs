/*
 * Turns a timestamp into short relative text such as "3 days ago", and falls back to an absolute
 * local date for anything older than four weeks.
 */
using System;

namespace Studio.UI.Utility
{
    public static class FormattingUtility
    {
        public static string FormatDateAsTimeSince(DateTime dateTime)
        {
            // The difference is taken against UtcNow, so the input is expected as UTC; a local
            // time would be off by the zone offset.
            var now = DateTime.UtcNow;
            var difference = now - dateTime;

            int days = difference.Days;
            // Whole weeks, truncated: 13 days gives 1, so it falls through to "13 days ago"; 14
            // days gives "2 weeks ago"; 35 days gives 5 and an absolute date.
            int weeks = days / 7;
            
            if (weeks > 4)
            {
                return "on " + FormatDate(dateTime);
            }
            else if (weeks > 1)
            {
                return $"{weeks} weeks ago";
            }
            else if (days > 0)
            {
                return $"{difference.Days} days ago";
            }
            else if (difference.Hours > 0)
            {
                return $"{difference.Hours} hours ago";
            }
            else
            {
                return $"{difference.Minutes} minutes ago";
            }
        }
        
        public static string FormatDate(DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Utc)
            {
                dateTime = dateTime.ToLocalTime();
            }
            // The month abbreviation and AM/PM marker follow the current culture.
            return dateTime.ToString("MMM d, yyyy, h:mm tt");
        }
    }
}
