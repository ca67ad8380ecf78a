namespace Studio.Application.Services.LEGOSetImport
{
    /// <summary>
    /// Part out options used for handling different parts when assembling derived set inventories.
    /// </summary>
    public struct LEGOSetPartOutOptions
    {
        /// <summary>
        /// Options are plain values; a default instance has every handling at its zero value and
        /// every flag false.
        /// </summary>
        public LEGOSetPartOutHandling MinifigHandling { get; set; }

        public LEGOSetPartOutHandling SetHandling { get; set; }

        public LEGOSetPartOutHandling MissingPartsHandling { get; set; }

        public LEGOSetPartOutHandling SpruePartHandling { get; set; }

        public bool IncludeStickerVariants { get; set; }

        public bool IncludeExtraParts { get; set; }

        public bool IncludeStickers { get; set; }
    }
}
