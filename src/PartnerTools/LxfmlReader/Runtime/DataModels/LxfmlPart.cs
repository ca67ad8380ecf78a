/*
 * One part of a brick, identified by design id and GUID, with a PartType kind and optional
 * sticker-sheet and variant ids.
 */
using System;
using System.Collections.Generic;
using PartnerTools.LxfmlReader.Runtime.Utils;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlPart
    {
        public string PartDesignId { get; set; }
        public Guid Uuid { get; set; }
        public PartType PartType { get; set; }
        public string StickerSheetId { get; set; }
        public string VariantId { get; set; }
        /// <summary>
        /// Bones, decorations, stickers and materials each start as an empty list, so a part with
        /// none of them still loops without null checks.
        /// </summary>
        public List<LxfmlBone> Bones { get; set; } = new List<LxfmlBone>();
        public List<LxfmlDecoration> Decorations { get; set; } = new List<LxfmlDecoration>();
        public List<LxfmlSticker> Stickers { get; set; } = new List<LxfmlSticker>();
        public List<LxfmlMaterial> Materials { get; set; } = new List<LxfmlMaterial>();
    }
}
