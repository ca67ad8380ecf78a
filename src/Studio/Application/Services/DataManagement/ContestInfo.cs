using System;

namespace Studio.Application.Services.DataManagement
{
    /// <summary>
    /// One entry of the contest list the server publishes (and that is saved locally as JSON): the
    /// contest's palette file, the zip of its submodel parts data, and whether it is running.
    /// </summary>
    [Serializable]
    public class ContestInfo
    {
        public string PaletteName { get; set; }

        public string PaletteURL { get; set; }

        /// <summary>Empty when the contest has no parts data.</summary>
        public string PalettePartsDataZipURL { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Whether other describes the same palette with the same downloads, so nothing needs to be
        /// fetched again. Palette names are compared the way the update service keys them (trimmed,
        /// case ignored).
        /// </summary>
        public bool IsTheSameContest(ContestInfo other)
        {
            if (other == null)
            {
                return false;
            }

            return string.Equals(PaletteName?.Trim(), other.PaletteName?.Trim(), StringComparison.OrdinalIgnoreCase)
                   && PaletteURL == other.PaletteURL
                   && (PalettePartsDataZipURL ?? string.Empty) == (other.PalettePartsDataZipURL ?? string.Empty)
                   && IsActive == other.IsActive;
        }
    }
}
