/*
 * Imports a set as a new custom brick palette instead of placing bricks. Each part, replaced where
 * the dictionary has an entry, becomes a bucket item carrying its colour and quantity. Parts with
 * no LDraw number are collected and returned. The bucket is wrapped in a palette whose name is
 * made unique, the palette is added to the palette database, and it becomes the default palette.
 * The work runs synchronously, and the returned task is already complete.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.Bucket;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.Presentation.Services;
using Zenject;

namespace Script.Services.LEGOSetImport
{
    public class LEGOSetImportMethodPalette : ILEGOSetImportMethodPalette
    {
        private readonly Bucket_Factory         _bucketFactory;
        private readonly PaletteDataBase        _paletteDatabase;
        private readonly BrickPalette_Factory   _brickPaletteFactory;
        private readonly BelleMexConfig         _belleMexConfig;

        public string DisplayName => "As palette";

        [Inject]
        LEGOSetImportMethodPalette(Bucket_Factory bucketFactory, PaletteDataBase paletteDatabase, BrickPalette_Factory brickPaletteFactory, Preferences preferences)
        {
            _bucketFactory          = bucketFactory;
            _paletteDatabase        = paletteDatabase;
            _brickPaletteFactory    = brickPaletteFactory;
            _belleMexConfig         = preferences.BelleMexConfig;
        }
        
        public LEGOSetImportMethodPalette(Bucket_Factory bucketFactory, PaletteDataBase paletteDatabase, BrickPalette_Factory brickPaletteFactory, BelleMexConfig belleMexConfig)
        {
            _bucketFactory          = bucketFactory;
            _paletteDatabase        = paletteDatabase;
            _brickPaletteFactory    = brickPaletteFactory;
            _belleMexConfig         = belleMexConfig;
        }

        /// <summary>
        /// This method accepts every set.
        /// </summary>
        public UniTask<bool> CanImportSetAsync(LEGOSetInfo setNumber) => UniTask.FromResult(true);

        public UniTask<List<LEGOSetPartInfo>> ImportSetAsync(LEGOSetInfo info, IReadOnlyList<LEGOSetPartInfo> parts, Dictionary<string, LEGOSetPartInfo> replacementDict, System.Threading.CancellationToken cancellationToken, IProgress<BasicProgressData> progressUpdate)
        {
            var bucket = _bucketFactory.Create();
            
            // Marked as loaded with brick counting on before items are added, to match the palette
            // options set further down.
            bucket.IsLoaded = true;
            bucket.IsUsingBrickCounting = true;
            
            //Set palette name
            var paletteName = info.SetNumber + " " + info.SetName;
            
            // Appends underscores until the name is free. For example, if "1234 Name" and "1234
            // Name_" are both taken, the result is "1234 Name__".
            while(!_paletteDatabase.IsNewPaletteName(paletteName))
                paletteName+= "_";
            
            List<LEGOSetPartInfo> notImportedParts = new();
            foreach (var p in parts)
            {
                var newPart = p;
                if (replacementDict != null &&
                    replacementDict.TryGetValue(p.BLItemNumber, out var replacementPart))
                {
                    newPart = new LEGOSetPartInfo
                    {
                        BLItemNumber     = replacementPart.BLItemNumber,
                        LDrawItemNumber  = replacementPart.LDrawItemNumber,
                        LDrawColorID     = p.LDrawColorID,
                        PartDescription  = replacementPart.PartDescription,
                        Quantity         = p.Quantity
                    };
                }
                if (string.IsNullOrEmpty(newPart.LDrawItemNumber))
                {
                    // The original part entry, not its replacement, is what goes into the returned
                    // list.
                    notImportedParts.Add(p);
                    continue;
                }

                // ModelName takes the BrickLink item number, while ModelFileName takes the LDraw
                // item number.
                var item = new BucketItem
                {
                    ColorCode       = newPart.LDrawColorID,
                    Description     = newPart.PartDescription,
                    ModelFileName   = newPart.LDrawItemNumber,
                    ModelName       = newPart.BLItemNumber,
                    qty             = newPart.Quantity,
                };
                
                bucket.AddItem(item);
            }
            
            // Created as a custom, non-category palette with colours and brick counting enabled
            // and forced into the modified state.
            var palette = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
            {
                PaletteName          = paletteName,
                IsCategory           = false,
                EnableBrickColors    = true,
                EnableBrickCounting  = true,
                ForceToSetModified   = true,
                IsCustomPalette      = true,
                BrickSortingType     = BrickPaletteInitializationData.BrickSortingT.Default,
            });
            _paletteDatabase.AddPalette(palette);
            
            // The default palette is set by name, so it refers to the unique name chosen above.
            _belleMexConfig.DefaultPalette = palette.Name;

            return UniTask.FromResult(notImportedParts);
        }
    }
}
