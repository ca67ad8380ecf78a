/*
 * Creates a new palette from a wanted list, with one colored bucket item for each part entry the
 * part info mapping recognizes. The palette gets a unique name derived from the list's name, and
 * its root bucket is configured before items are added. The bucket cache is refreshed once, after
 * all items are in.
 */
using Studio.Application.Services;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using ItemType = Script.DataModels.ItemType;

namespace Script.Services.WantedLists
{
    public class WantedListPaletteCreator : IWantedListPaletteCreator
    {
        private readonly IColorLibrary _colorLibrary;
        private readonly IPartInfoService _partInfoMapper;
        private readonly IPaletteDatabase _paletteDatabase;

        public WantedListPaletteCreator(
            IColorLibrary colorLibrary,
            IPartInfoService partInfoMapper,
            IPaletteDatabase paletteDatabase)
        {
            _colorLibrary = colorLibrary;
            _partInfoMapper = partInfoMapper;
            _paletteDatabase = paletteDatabase;
        }

        public BrickPalette CreatePaletteFromWantedList(WantedList wantedList, bool withQuantity, int defaultLDrawColorId = int.MinValue)
        {
            var newListName = wantedList.Name;
            var counter = 1;
            // Appends an increasing number until the name is free: if "Bricks" and "Bricks1"
            // exist, the palette is named "Bricks2".
            while (!_paletteDatabase.IsNewPaletteName(newListName))
                newListName = wantedList.Name + counter++.ToString();

            var newPaletteDatabseEntry = _paletteDatabase.CreateNewPalette(newListName);
            var paletteRootBucket = newPaletteDatabseEntry.RootBucket;
            paletteRootBucket.IsLoaded = true;
            paletteRootBucket.BucketName = newListName;
            paletteRootBucket.IsCategory = false;
            paletteRootBucket.IsHavingColoredBricks = true;
            paletteRootBucket.IsUsingBrickCounting = withQuantity;

            foreach (var wantedListItem in wantedList.Items)
            {
                // Non-part entries are skipped, and so are parts with no mapping for their item
                // number.
                if (wantedListItem.ItemType != ItemType.Part)
                    continue;

                var mappingInfo = _partInfoMapper.GetFirstMappingInfoFromBLItemNo(wantedListItem.ItemNumber);

                if (mappingInfo == null)
                    continue;

                var ldrawColor = _colorLibrary.GetLDrawColorCodeFromBLId(wantedListItem.ColorId);
                // A color code of -1 means the wanted list color id has no LDraw color, so the
                // default is used; that default is int.MinValue unless the caller passes one.
                if (ldrawColor == -1)
                    ldrawColor = defaultLDrawColorId;

                var item = new BucketItem
                {
                    ColorCode = ldrawColor,
                    ModelFileName = mappingInfo.LDrawItemNo,
                    Description = mappingInfo.Description,
                    ModelName = mappingInfo.BLItemNo
                };

                // Quantities are copied only when counting is enabled, matching the root bucket's
                // IsUsingBrickCounting flag.
                if (withQuantity)
                    item.qty = wantedListItem.Quantity;

                paletteRootBucket.AddItem(item, false, true);
            }

            paletteRootBucket.UpdateCache();

            return newPaletteDatabseEntry;
        }
    }
}
