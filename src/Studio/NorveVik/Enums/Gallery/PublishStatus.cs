/*
 * Five single-bit status flags and three combinations of them, where All sets every bit (31).
 */
using System;

namespace Studio.NorveVik.Enums.Gallery
{
    [Flags]
    public enum PublishStatus
    {
        // Publish Status
        All = 31,
        /// <summary>
        /// 16 + 2 + 1, that is NotVisible, Private and Draft.
        /// </summary>
        Unpublished = 19,
        /// <summary>
        /// 8 + 4, that is FullAccess and Display.
        /// </summary>
        StudioGallery = 12,

        // Status Ids
        Draft = 0b1,
        Private = 0b10,
        Display = 0b100,
        FullAccess = 0b1000,
        NotVisible = 0b10000,
    }
}
