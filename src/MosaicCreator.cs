/*
 * Turns an image into a grid of LDraw-colored cells and prices it, optionally merging same-colored
 * cells into larger parts. Static lists hold the candidate parts for each brick type.
 * IsBrickInfoReady fills those lists with per-color unit prices, and InitCustomPalette narrows
 * them into per-color tables for a named palette. Each BrickType assignment points the shared
 * candidateInfoList and customPaletteListDic at the matching tables. An instance is configured by
 * a constructor or updateMosaic; createMosaic then crops the original image, scales it to one
 * pixel per cell, applies HSV and contrast, matches each cell to a color, renders the mosaic
 * texture and runs OptimizeBricks. Color matches are cached by RGB value until the next
 * createMosaic.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using System;
using Studio.Application.Services.Backend;
using Studio.Application.Utility;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Studio.DataModel.BackendData;
using Studio.Application;
using Studio.Application.Preferences;

public class MosaicCreator
{
    // 모자이크에 사용 가능한 블록 리스트들
    static List<MosaicBrickInfo> candidateBrickInfoList = null;
    static List<MosaicBrickInfo> candidatePlateInfoList = null;
    static List<MosaicBrickInfo> candidateTileInfoList = null;
    static List<MosaicBrickInfo> candidateRoundPlateInfoList = null;
    static List<MosaicBrickInfo> candidateRoundTileInfoList = null;
    /// <summary>
    /// Points at one of the five lists above, chosen by UpdateCandidateList from the brick type;
    /// being static, it follows the last BrickType assigned on any instance.
    /// </summary>
    static List<MosaicBrickInfo> candidateInfoList = null;

    // 사용 가능한 블럭들이 가능한 '색' 리스트들
    static List<int> customPaletteBrickColorList = null;
    /// <summary>
    /// LDraw color codes the custom palette offers for each brick type, holding only colors in
    /// which the type's one-by-one part has a nonzero unit price; the custom theme's color matching
    /// searches these lists.
    /// </summary>
    static List<int> customPalettePlateColorList = null;
    static List<int> customPaletteTileColorList = null;
    static List<int> customPaletteRoundPlateColorList = null;
    static List<int> customPaletteRoundTileColorList = null;

    /// <summary>
    /// Per brick type, maps an LDraw color code to the parts the custom palette has in that color;
    /// each list starts with the type's one-by-one part and is sorted by Size.
    /// customPaletteBrickListDic doubles as the built flag: it is nulled when the palette name
    /// changes and checked before calling InitCustomPalette.
    /// </summary>
    static Dictionary<int, List<MosaicBrickInfo>> customPaletteBrickListDic = null;
    static Dictionary<int, List<MosaicBrickInfo>> customPalettePlateListDic = null;
    static Dictionary<int, List<MosaicBrickInfo>> customPaletteTileListDic = null;
    static Dictionary<int, List<MosaicBrickInfo>> customPaletteRoundPlateListDic = null;
    static Dictionary<int, List<MosaicBrickInfo>> customPaletteRoundTileListDic = null;
    static Dictionary<int, List<MosaicBrickInfo>> customPaletteListDic = null;

    /// <summary>
    /// Loaded from the color library on first use by any constructor or updateMosaic, then kept for
    /// all instances.
    /// </summary>
    static Dictionary<int, Color> availableColorDic;

    /// <summary>
    /// Name of the palette the custom tables were built from; comparing it with the config's name
    /// is how a palette switch is detected.
    /// </summary>
    static string customPaletteName = "";
    /// <summary>
    /// Set by the custom-palette branch of getSimilarColorCodeForColor_CIE_ when the current brick
    /// type's color list is empty, and cleared by createMosaicMap before each run.
    /// </summary>
    public bool IsColorPaletteEmpty { get; set; }

    // 모자이크 Config 관련
    private MosaicConfig.BrickTypeT m_brickType;
    /// <summary>
    /// Every assignment, even of the same value, reruns UpdateCandidateList; the constructors and
    /// updateMosaic all go through this setter.
    /// </summary>
    private MosaicConfig.BrickTypeT BrickType
    {
        get
        {
            return m_brickType;
        }
        set
        {
            m_brickType = value;
            UpdateCandidateList();
        }
    }
    /// <summary>
    /// When false, OptimizeBricks stops after pricing every cell as a one-by-one part.
    /// </summary>
    private bool bOptimizeParts = false;
    /// <summary>
    /// Chooses the color matching path: All_BL_Color uses the color library's matcher,
    /// Available_BL_Color the colors the one-by-one part comes in, and other themes the custom
    /// palette lists.
    /// </summary>
    private MosaicConfig.ColorPaletteT nColorTheme;
    /// <summary>
    /// Set only by the path-based constructor and updateMosaic overload; image loading falls back
    /// to it when no texture was supplied.
    /// </summary>
    private string imagePath = null;

    /// <summary>
    /// Mosaic size in cells; the scaled image, brickMap and mosaic texture are all m_width by
    /// m_height, and createCroppedImage() recomputes m_height from the crop's aspect ratio.
    /// </summary>
    private int m_width;
    private int m_height;
    /// <summary>
    /// Color distance limit, as a fraction of 100 delta E, for snapping a cell to a major color; 0
    /// turns smoothing off. For example 0.1 lets a cell snap to a major color within delta E 10.
    /// </summary>
    private float m_ColorSmoothing_Threshold = 0;
    private float m_ColorSmoothing_Range = 0; // 전체 대비 비율

    private bool useBaseplate = false;

    /// <summary>
    /// Crop rectangle in TextureOriginalResizedImage pixels; X2 and Y2 are the far edges, so the
    /// width is X2 minus X1. X2 and Y2 both at 0 means no crop has been set yet.
    /// </summary>
    private int cropPosX1 = 0;
    private int cropPosX2 = 0;
    private int cropPosY1 = 0;
    private int cropPosY2 = 0;

    // 모자이크 Map
    public BrickPixel[,] brickMap;

    // Texture
    public Texture2D TextureOriginalImage { get; set; } = null;

    /// <summary>
    /// TextureOriginalResizedImage is the working image that crop coordinates refer to, while
    /// TextureOriginalImage is the full image the crop is cut from.
    /// </summary>
    public Texture2D TextureOriginalResizedImage { get; set; } = null;
    public Texture2D TexturePreProcessedImage { get; set; } = null;
    public Texture2D TextureScaledImg { get; set; } = null;
    public Texture2D TextureCroppedImg { get; set; } = null;
    public Texture2D TexturePreProcessedAfterScaledImg { get; set; } = null;

    public Texture2D TextureScaledImg_Point { get; set; } = null;

    /// <summary>
    /// Rendered by createMosaicImageCIE with one texel per cell.
    /// </summary>
    public Texture2D TextureMosaicImg { get; set; } = null;
    public Texture2D TextureMosaicImg_Point { get; set; } = null;

    // 가격 정보
    public double OriginalPrice { get; set; } = 0;
    /// <summary>
    /// OriginalPrice is the total with every cell as a one-by-one part, and OptimizedPrice the
    /// total after merging. Both are converted with the default currency's ExRate and set to -1
    /// when an opaque cell lacks a price.
    /// </summary>
    public double OptimizedPrice { get; set; } = 0;

    // Image Preprocess
    private float m_HSV_H = 1;
    /// <summary>
    /// Multipliers where 1 leaves the image unchanged: H shifts hue by H*180-180 degrees, while S
    /// and V scale saturation and value.
    /// </summary>
    private float m_HSV_S = 1;
    private float m_HSV_V = 1;
    private float m_Contrast = 1;

    /// <summary>
    /// Passed to color matching as 1 minus this value, the price tolerance; at 1 only the nearest
    /// color is picked.
    /// </summary>
    private float m_CheapestColor = 1;
    /// <summary>
    /// True after an HSV pass leaves every pixel with zero saturation. Color matching then keeps to
    /// gray-family colors on the Available_BL_Color path and hands the flag to the library matcher
    /// for All_BL_Color.
    /// </summary>
    public bool IsGrayScaleImage { get; set; } = false;

    /// <summary>
    /// Replacing the lists drops any MetaInfo and UnitPrice that IsBrickInfoReady attached; each
    /// caller here runs it only while a list is still null.
    /// </summary>
    public static void Init()
    {
        candidateBrickInfoList = new List<MosaicBrickInfo>();
        // Each list starts with its one-by-one part: OptimizeBricks prices every cell with entry
        // 0, MapOptimizedBrick skips entry 0, and InitCustomPalette seeds every per-color list
        // with it. Part names must also stay unique within a list, since InitCustomPalette adds
        // them as dictionary keys.
        candidateBrickInfoList.Add(new MosaicBrickInfo("3005.dat", 1, 1));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3004.dat", 2, 1));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3622.dat", 3, 1));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3010.dat", 4, 1));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3009.dat", 6, 1));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3008.dat", 8, 1));

        candidateBrickInfoList.Add(new MosaicBrickInfo("6111.dat", 10, 1));
        candidateBrickInfoList.Add(new MosaicBrickInfo("6112.dat", 12, 1));

        candidateBrickInfoList.Add(new MosaicBrickInfo("2465.dat", 16, 1));

        candidateBrickInfoList.Add(new MosaicBrickInfo("3003.dat", 2, 2));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3002.dat", 3, 2));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3001.dat", 4, 2));
        candidateBrickInfoList.Add(new MosaicBrickInfo("2456.dat", 6, 2));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3007.dat", 8, 2));
        candidateBrickInfoList.Add(new MosaicBrickInfo("3006.dat", 10, 2));

        candidateBrickInfoList.Add(new MosaicBrickInfo("2356.dat", 6, 4));

        candidateBrickInfoList.Add(new MosaicBrickInfo("6212.dat", 10, 4));

        candidateBrickInfoList.Add(new MosaicBrickInfo("4202.dat", 12, 4));

        candidateBrickInfoList.Add(new MosaicBrickInfo("30400.dat", 18, 4));

        candidateBrickInfoList.Add(new MosaicBrickInfo("4201.dat", 8, 8));

        candidateBrickInfoList.Add(new MosaicBrickInfo("4204.dat", 16, 8));

        candidateBrickInfoList.Add(new MosaicBrickInfo("30072.dat", 24, 12));

        candidatePlateInfoList = new List<MosaicBrickInfo>();
        candidatePlateInfoList.Add(new MosaicBrickInfo("3024.dat", 1, 1));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3023b.dat", 2, 1));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3623.dat", 3, 1));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3710.dat", 4, 1));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3666.dat", 6, 1));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3460.dat", 8, 1));
        candidatePlateInfoList.Add(new MosaicBrickInfo("4477.dat", 10, 1));
        candidatePlateInfoList.Add(new MosaicBrickInfo("60479.dat", 12, 1));

        candidatePlateInfoList.Add(new MosaicBrickInfo("3022.dat", 2, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3021.dat", 3, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3020.dat", 4, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3795.dat", 6, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3034.dat", 8, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3832.dat", 10, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("2445.dat", 12, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("91988.dat", 14, 2));
        candidatePlateInfoList.Add(new MosaicBrickInfo("4282.dat", 16, 2));

        candidatePlateInfoList.Add(new MosaicBrickInfo("11212.dat", 3, 3));

        candidatePlateInfoList.Add(new MosaicBrickInfo("3031.dat", 4, 4));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3032.dat", 6, 4));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3035.dat", 8, 4));
        candidatePlateInfoList.Add(new MosaicBrickInfo("3030.dat", 10, 4));

        candidateTileInfoList = new List<MosaicBrickInfo>();
        candidateTileInfoList.Add(new MosaicBrickInfo("3070b.dat", 1, 1));
        candidateTileInfoList.Add(new MosaicBrickInfo("3069b.dat", 2, 1));
        candidateTileInfoList.Add(new MosaicBrickInfo("63864.dat", 3, 1));
        candidateTileInfoList.Add(new MosaicBrickInfo("2431.dat", 4, 1));
        candidateTileInfoList.Add(new MosaicBrickInfo("6636.dat", 6, 1));
        candidateTileInfoList.Add(new MosaicBrickInfo("4162.dat", 8, 1));

        candidateTileInfoList.Add(new MosaicBrickInfo("3068b.dat", 2, 2));
        candidateTileInfoList.Add(new MosaicBrickInfo("26603.dat", 3, 2));
        candidateTileInfoList.Add(new MosaicBrickInfo("87079.dat", 4, 2));


        candidateRoundPlateInfoList = new List<MosaicBrickInfo>();
        candidateRoundPlateInfoList.Add(new MosaicBrickInfo("6141.dat", 1, 1));

        candidateRoundTileInfoList = new List<MosaicBrickInfo>();
        candidateRoundTileInfoList.Add(new MosaicBrickInfo("98138.dat", 1, 1));
    }

    /// <summary>
    /// Builds the per-type custom color lists and color-to-parts tables from the named palette's
    /// items. Three parallel lists keep one type order (brick, tile, plate, round plate, round
    /// tile), so index i picks the same type's color list, table, name lookup and candidate list. A
    /// palette item counts only if its model file is a candidate part of that type and the type's
    /// one-by-one part has a nonzero price in the item's color, so this depends on IsBrickInfoReady
    /// having priced the parts.
    /// </summary>
    public void InitCustomPalette()
    {
        if (candidateBrickInfoList == null)
        {
            Init();
        }

        customPaletteBrickColorList = new List<int>();
        customPalettePlateColorList = new List<int>();
        customPaletteTileColorList = new List<int>();
        customPaletteRoundPlateColorList = new List<int>();
        customPaletteRoundTileColorList = new List<int>();

        List<List<int>> customPaletteColorLists = new List<List<int>>();
        customPaletteColorLists.Add(customPaletteBrickColorList);
        customPaletteColorLists.Add(customPaletteTileColorList);
        customPaletteColorLists.Add(customPalettePlateColorList);
        customPaletteColorLists.Add(customPaletteRoundPlateColorList);
        customPaletteColorLists.Add(customPaletteRoundTileColorList);

        customPaletteBrickListDic = new Dictionary<int, List<MosaicBrickInfo>>();
        customPaletteTileListDic = new Dictionary<int, List<MosaicBrickInfo>>();
        customPalettePlateListDic = new Dictionary<int, List<MosaicBrickInfo>>();
        customPaletteRoundPlateListDic = new Dictionary<int, List<MosaicBrickInfo>>();
        customPaletteRoundTileListDic = new Dictionary<int, List<MosaicBrickInfo>>();

        List<Dictionary<int, List<MosaicBrickInfo>>> customPaletteListDics = new List<Dictionary<int, List<MosaicBrickInfo>>>();
        customPaletteListDics.Add(customPaletteBrickListDic);
        customPaletteListDics.Add(customPaletteTileListDic);
        customPaletteListDics.Add(customPalettePlateListDic);
        customPaletteListDics.Add(customPaletteRoundPlateListDic);
        customPaletteListDics.Add(customPaletteRoundTileListDic);

        Dictionary<string, MosaicBrickInfo> mosaicBrickInfoDic = new Dictionary<string, MosaicBrickInfo>();
        Dictionary<string, MosaicBrickInfo> mosaicTileInfoDic = new Dictionary<string, MosaicBrickInfo>();
        Dictionary<string, MosaicBrickInfo> mosaicPlateInfoDic = new Dictionary<string, MosaicBrickInfo>();
        Dictionary<string, MosaicBrickInfo> mosaicRoundPlateInfoDic = new Dictionary<string, MosaicBrickInfo>();
        Dictionary<string, MosaicBrickInfo> mosaicRoundTileInfoDic = new Dictionary<string, MosaicBrickInfo>();

        List<Dictionary<string, MosaicBrickInfo>> mosaicInfoDics = new List<Dictionary<string, MosaicBrickInfo>>();
        mosaicInfoDics.Add(mosaicBrickInfoDic);
        mosaicInfoDics.Add(mosaicTileInfoDic);
        mosaicInfoDics.Add(mosaicPlateInfoDic);
        mosaicInfoDics.Add(mosaicRoundPlateInfoDic);
        mosaicInfoDics.Add(mosaicRoundTileInfoDic);

        List<List<MosaicBrickInfo>> mosaicCandidateInfoLists = new List<List<MosaicBrickInfo>>();
        mosaicCandidateInfoLists.Add(candidateBrickInfoList);
        mosaicCandidateInfoLists.Add(candidateTileInfoList);
        mosaicCandidateInfoLists.Add(candidatePlateInfoList);
        mosaicCandidateInfoLists.Add(candidateRoundPlateInfoList);
        mosaicCandidateInfoLists.Add(candidateRoundTileInfoList);

        for (int i = 0; i < mosaicCandidateInfoLists.Count; ++i)
        {
            foreach (MosaicBrickInfo mosaicInfo in mosaicCandidateInfoLists[i])
            {
                // Dictionary.Add throws on a repeated part name.
                mosaicInfoDics[i].Add(mosaicInfo.partName, mosaicInfo);
            }
        }
        // With no palette name, every color list and table is left empty but non-null, and
        // UpdateCandidateList is not rerun.
        if (string.IsNullOrEmpty(customPaletteName))
        {
            return;
        }
        // Each palette item supplies a model file name and an LDraw color code.
        var palette = PaletteDataBase.Instance.GetPalette(customPaletteName, true);
        List<MosaicBrickInfo> mosaicInfoList = null;
        double unitPrice = 0;

        foreach (var brickData in palette.AllBucketItemList)
        {
            for (int i = 0; i < mosaicInfoDics.Count; ++i)
            {
                // The price check looks at entry 0, the type's one-by-one part, so a color without
                // a one-by-one price is left out even when larger parts in it are offered. An item
                // whose file name appears in several candidate lists qualifies under each of those
                // types.
                if (mosaicInfoDics[i].ContainsKey(brickData.ModelFileName) == true
                    && mosaicCandidateInfoLists[i][0].UnitPrice.TryGetValue(brickData.ColorCode, out unitPrice)
                    && unitPrice != 0)
                {
                    // The color code is normalized through the color library, so list entries and
                    // table keys use the code it reports.
                    Studio.DataModel.Info.StudioColor color = Studio.Application.Services.IColorLibrary.Instance.GetStudioColorForLDrawCode(brickData.ColorCode);

                    if (customPaletteColorLists[i].Contains(color.LDrawColorCode) == false)
                    {
                        customPaletteColorLists[i].Add(color.LDrawColorCode);
                    }
                    // The first time a color shows up, its list is created with the one-by-one
                    // part at the front, so every per-color list has a one-by-one fallback whether
                    // or not the palette holds that part.
                    if (customPaletteListDics[i].TryGetValue(color.LDrawColorCode, out mosaicInfoList) == false)
                    {
                        mosaicInfoList = new List<MosaicBrickInfo>();
                        customPaletteListDics[i].Add(color.LDrawColorCode, mosaicInfoList);
                        mosaicInfoList.Add(mosaicCandidateInfoLists[i][0]);
                    }
                    // Keeps a part from being listed twice when the palette has it more than once.
                    if (mosaicInfoList.Contains(mosaicInfoDics[i][brickData.ModelFileName]) == false)
                    {
                        mosaicInfoList.Add(mosaicInfoDics[i][brickData.ModelFileName]);
                    }
                }
            }
        }

        for (int i = 0; i < customPaletteListDics.Count; ++i)
        {
            foreach (var colorInfo in customPaletteListDics[i])
            {
                // Ordered by ascending Size; MapOptimizedBrick skips index 0, taking it to be the
                // one-by-one part.
                colorInfo.Value.Sort((x, y) => x.Size - y.Size);
            }
        }

        // Reruns the table choice now that the custom tables exist, since the BrickType setter ran
        // before they were built.
        UpdateCandidateList();
    }
	
	/// <summary>
	/// Points the shared candidateInfoList, and for the custom theme the shared
	/// customPaletteListDic, at the tables for the current brick type. It runs from the BrickType
	/// setter, so nColorTheme is set before that assignment. InitCustomPalette calls it again once
	/// the tables exist.
	/// </summary>
	private void UpdateCandidateList()
	{
		if (nColorTheme == MosaicConfig.ColorPaletteT.Custom)
        {
            if (m_brickType == MosaicConfig.BrickTypeT.Plate)
            {
                customPaletteListDic = customPalettePlateListDic;
            }
            else if (m_brickType == MosaicConfig.BrickTypeT.Tile)
            {
                customPaletteListDic = customPaletteTileListDic;
            }
            else if (m_brickType == MosaicConfig.BrickTypeT.Brick)
            {
                customPaletteListDic = customPaletteBrickListDic;
            }
            else if (m_brickType == MosaicConfig.BrickTypeT.RoundPlate)
            {
                customPaletteListDic = customPaletteRoundPlateListDic;
            }
            else if (m_brickType == MosaicConfig.BrickTypeT.RoundTile)
            {
                customPaletteListDic = customPaletteRoundTileListDic;
            }
        }

        // The candidate list is set for every theme; a brick type matching no branch leaves both
        // shared fields as they were.
        if (m_brickType == MosaicConfig.BrickTypeT.Plate)
        {
            candidateInfoList = candidatePlateInfoList;
        }
        else if (m_brickType == MosaicConfig.BrickTypeT.Tile)
        {
            candidateInfoList = candidateTileInfoList;
        }
        else if (m_brickType == MosaicConfig.BrickTypeT.Brick)
        {
            candidateInfoList = candidateBrickInfoList;
        }
		else if (m_brickType == MosaicConfig.BrickTypeT.RoundPlate)
        {
            candidateInfoList = candidateRoundPlateInfoList;
        }
        else if (m_brickType == MosaicConfig.BrickTypeT.RoundTile)
        {
            candidateInfoList = candidateRoundTileInfoList;
        }
	}

    /// <summary>
    /// Checks that every candidate part has metadata and a price for every color it comes in, and
    /// fills MetaInfo and per-color UnitPrice on parts not yet filled. Missing prices are requested
    /// through GetBLBrickPriceInfo and the method reports false. Once one part fails, isReady stays
    /// false for the rest of the pass; later parts are still checked and their missing prices
    /// requested, but they are not filled in.
    /// </summary>
    public static bool IsBrickInfoReady(IPriceGuidePreferences priceGuidePreferences)
	{
		if (candidatePlateInfoList == null)
		{
			Init();
		}

		bool isReady = true;

		List<List<MosaicBrickInfo>> mosaicCandidateInfoLists = new List<List<MosaicBrickInfo>>();
		mosaicCandidateInfoLists.Add(candidateBrickInfoList);
		mosaicCandidateInfoLists.Add(candidateTileInfoList);
		mosaicCandidateInfoLists.Add(candidatePlateInfoList);
		mosaicCandidateInfoLists.Add(candidateRoundPlateInfoList);
		mosaicCandidateInfoLists.Add(candidateRoundTileInfoList);

		for (int i = 0; i < mosaicCandidateInfoLists.Count; ++i)
		{
			foreach (MosaicBrickInfo mosaicInfo in mosaicCandidateInfoLists[i])
			{
				// Part file names are mapped to the BL item number used by the metadata service.
				string itemNo = PartInfoService.Instance.GetBLItemNoFromLDraw(mosaicInfo.partName);
				BrickMetaInfo brickInfo = IBrickMetaInfoService.Instance.GetMetaInfo(itemNo);

				if (brickInfo == null)
				{
					isReady = false;
					continue;
				}

				if (brickInfo.AvailableColors == null)
				{
					isReady = false;
					continue;
				}

				foreach (BrickColorInfo colorInfo in brickInfo.AvailableColors)
				{
					// One unpriced color is enough: the remaining colors of this part are not
					// requested on this pass.
					if (colorInfo.PriceInfo == null)
					{
						IBrickMetaInfoService.Instance.GetBLBrickPriceInfo(itemNo, colorInfo.ColorId);
						isReady = false;
						break;
					}
				}

				// A null MetaInfo marks a part not yet filled, so a filled part keeps its first
				// prices on later calls even if the price preferences change.
				if (isReady && mosaicInfo.MetaInfo == null)
				{
					mosaicInfo.MetaInfo = brickInfo;
					mosaicInfo.UnitPrice = new Dictionary<int, double>();

					foreach (BrickColorInfo colorInfo in brickInfo.AvailableColors)
					{
						double price = colorInfo.PriceInfo.GetPriceWithConfig(priceGuidePreferences);
						// Prices are keyed by LDraw code and divided by Size; for example, a part
						// with Size 4 priced 0.20 in a color gets 0.05 there.
						mosaicInfo.UnitPrice[IColorLibrary.Instance.GetLDrawColorCodeFromBLId(colorInfo.ColorId)] = price / mosaicInfo.Size;
					}
				}
			}
		}
		if (isReady)
		{
			Debug.Log("Ready!!");
		}

		return isReady;
	}

    // 캐싱된 색 코드 리스트 (모드가 변경되면 초기화되어야 함)
    Dictionary<RGBColor, int> cachedSimilarColorCode_CIE = new Dictionary<RGBColor, int>();

    /// <summary>
    /// Separate cache for lookups that receive a major-color list. Both caches key on the RGB value
    /// alone, so they hold results for the thresholds, theme and gray flag of the run that filled
    /// them, and createMosaic clears them first.
    /// </summary>
    Dictionary<RGBColor, int> cachedSimilarColorCodeColorSmoothing_CIE = new Dictionary<RGBColor, int>();


    /// <summary>
    /// Copies the config into fields, using a default MosaicConfig when none is given, and sets the
    /// crop to the whole resized image. The static lists and custom tables are then built only if
    /// they are missing.
    /// </summary>
    public MosaicCreator(Texture2D originalImage, Texture2D resizedImage, MosaicConfig config)
    {
        if (availableColorDic == null)
        {
            availableColorDic = Studio.Application.Services.IColorLibrary.Instance.GetLDrawColorCodeToColorDic();
        }

        if(config == null)
        {
            config = new MosaicConfig();
        }

        nColorTheme = config.ColorPalette;
        BrickType = config.BrickType;
        bOptimizeParts = config.OptimizeParts;

        // A different palette name nulls the brick table and brick color list, which makes the
        // next Custom-theme check rebuild all custom tables from the new palette.
        if (customPaletteName != config.CustomColorPaletteName)
        {
            customPaletteBrickListDic = null;
            customPaletteBrickColorList = null;
            customPaletteName = config.CustomColorPaletteName;
        }

        m_width = config.Width;
        m_height = config.Height;

        useBaseplate = config.GenerateABase;
        m_HSV_H = config.H;
        m_HSV_S = config.S;
        m_HSV_V = config.V;
        m_Contrast = config.Contrast;

        m_ColorSmoothing_Threshold = config.ColorSmoothing_Threshold;
        m_ColorSmoothing_Range = config.ColorSmoothing_Range;
        m_CheapestColor = config.CheapestColor;

        TextureOriginalImage = originalImage;
        TextureOriginalResizedImage = resizedImage;

        // Without a resized image, the crop stays at zero until loading sets it.
        if (resizedImage != null)
        {
            setMosaicCropPos(0, 0, resizedImage.width, resizedImage.height);
        }

        if (candidateBrickInfoList == null)
        {
            Init();
        }

        if (nColorTheme == MosaicConfig.ColorPaletteT.Custom && customPaletteBrickListDic == null)
        {
            InitCustomPalette();
        }
    }

    // 색상을 받아와서 생성하는 함수
    public MosaicCreator(string strImgPath, int n4MosaicWidth, int n4MosaicHeight, MosaicConfig.BrickTypeT bType, MosaicConfig.ColorPaletteT nColorTheme,
        List<int> selectedColors, bool bOptimizeParts, bool useBaseplate, float h, float s, float v)
    {
        // Path-based setup: the image is loaded later from strImgPath, contrast is fixed at 1,
        // smoothing is off, and m_CheapestColor keeps its default of 1, so matching picks the
        // nearest color.
        if (availableColorDic == null)
        {
            availableColorDic = Studio.Application.Services.IColorLibrary.Instance.GetLDrawColorCodeToColorDic();
        }

        // The theme is set first, since the BrickType setter reads it.
        this.nColorTheme = nColorTheme;
        BrickType = bType;
        this.bOptimizeParts = bOptimizeParts;
        imagePath = strImgPath;
        m_width = n4MosaicWidth;
        m_height = n4MosaicHeight;

        this.useBaseplate = useBaseplate;
        m_HSV_H = h;
        m_HSV_S = s;
        m_HSV_V = v;
        m_Contrast = 1;

        m_ColorSmoothing_Threshold = 0;
        m_ColorSmoothing_Range = 0;

        if (candidateBrickInfoList == null)
        {
            Init();
        }

        if (nColorTheme == MosaicConfig.ColorPaletteT.Custom && customPaletteBrickListDic == null)
        {
            InitCustomPalette();
        }
    }

    /// <summary>
    /// Applies a new config to an existing creator and recomputes the crop. Texture arguments
    /// replace the stored ones only when non-null; a null config stops after that, leaving every
    /// setting unchanged.
    /// </summary>
    public void updateMosaic(MosaicConfig config, Texture2D originalImage = null, Texture2D resizedImage = null)
    {
        if (originalImage != null)
        {
            TextureOriginalImage = originalImage;
        }

        if (resizedImage != null)
        {
            TextureOriginalResizedImage = resizedImage;
        }

        if (availableColorDic == null)
        {
            availableColorDic = Studio.Application.Services.IColorLibrary.Instance.GetLDrawColorCodeToColorDic();
        }

        if(config == null)
        {
            return;
        }

        nColorTheme = config.ColorPalette;
        BrickType = config.BrickType;
        bOptimizeParts = config.OptimizeParts;

        if (customPaletteName != config.CustomColorPaletteName)
        {
            customPaletteBrickListDic = null;
            customPaletteBrickColorList = null;
            customPaletteName = config.CustomColorPaletteName;
        }

        m_width = config.Width;
        m_height = config.Height;

        useBaseplate = config.GenerateABase;
        m_HSV_H = config.H;
        m_HSV_S = config.S;
        m_HSV_V = config.V;
        m_Contrast = config.Contrast;

        m_ColorSmoothing_Threshold = config.ColorSmoothing_Threshold;
        m_ColorSmoothing_Range = config.ColorSmoothing_Range;
        m_CheapestColor = config.CheapestColor;

        // A nonzero saturation multiplier clears the gray flag at once; with S at 0, the flag
        // stays as the last ApplyImageProcess left it.
        if (m_HSV_S != 0)
        {
            IsGrayScaleImage = false;
        }

        if (candidateBrickInfoList == null)
        {
            Init();
        }

        if (nColorTheme == MosaicConfig.ColorPaletteT.Custom && customPaletteBrickListDic == null)
        {
            InitCustomPalette();
        }

        if (config.IsCrop)
        {
            // CropRect holds the crop's center and size in preview units around the preview's
            // center, and adjustedSize is the preview's size in those units. For example, with a
            // 200 by 150 preview, a 400 by 300 texture and CropRect (0, 0, 100, 75): x1 is (0 - 50
            // + 100) / 200 * 400 = 100 and the width is 200, so x runs 100 to 300, and y likewise
            // runs 75 to 225. adjustedSize.x / 2 divides integers, so an odd preview size loses
            // half a unit.
            Vector2Int adjustedSize = Mosaic_Preview.GetAdjutedTetureSize(TextureOriginalResizedImage);

            int cropX1 = Mathf.RoundToInt((config.CropRect[0] - config.CropRect[2] / 2f + adjustedSize.x / 2) / adjustedSize.x * TextureOriginalResizedImage.width);
            int cropWidth = Mathf.RoundToInt(config.CropRect[2] / adjustedSize.x * TextureOriginalResizedImage.width);
            int cropY1 = Mathf.RoundToInt((config.CropRect[1] - config.CropRect[3] / 2f + adjustedSize.y / 2) / adjustedSize.y * TextureOriginalResizedImage.height);
            int cropHeight = Mathf.RoundToInt(config.CropRect[3] / adjustedSize.y * TextureOriginalResizedImage.height);
            int cropX2 = cropX1 + cropWidth;
            int cropY2 = cropY1 + cropHeight;

            // Each edge is clamped into the texture separately, so a crop hanging off one side is
            // trimmed rather than shifted.
            cropX1 = Mathf.Max(0, cropX1);
            cropX1 = Mathf.Min(cropX1, TextureOriginalResizedImage.width);
            cropY1 = Mathf.Max(0, cropY1);
            cropY1 = Mathf.Min(cropY1, TextureOriginalResizedImage.height);
            cropX2 = Mathf.Max(0, cropX2);
            cropX2 = Mathf.Min(cropX2, TextureOriginalResizedImage.width);
            cropY2 = Mathf.Max(0, cropY2);
            cropY2 = Mathf.Min(cropY2, TextureOriginalResizedImage.height);

            setMosaicCropPos(cropX1, cropY1, cropX2, cropY2);
        }
        else
        {
            if (TextureOriginalResizedImage != null)
            {
                setMosaicCropPos(0, 0, TextureOriginalResizedImage.width, TextureOriginalResizedImage.height);
            }
        }
    }

    // 색을 받아와서 생성하는 함수
    public void updateMosaic(string strImgPath, int n4MosaicWidth, int n4MosaicHeight, MosaicConfig.BrickTypeT bType, MosaicConfig.ColorPaletteT nColorTheme,
        List<int> selectedColors, bool bOptimizeParts, bool useBaseplate, float h, float s, float v)
    {
        // Path-based counterpart of the constructor above; unlike it, this leaves contrast,
        // smoothing and the crop untouched.
        if (availableColorDic == null)
        {
            availableColorDic = Studio.Application.Services.IColorLibrary.Instance.GetLDrawColorCodeToColorDic();
        }

        this.nColorTheme = nColorTheme;
        BrickType = bType;
        this.bOptimizeParts = bOptimizeParts;
        imagePath = strImgPath;
        m_width = n4MosaicWidth;
        m_height = n4MosaicHeight;

        this.useBaseplate = useBaseplate;
        m_HSV_H = h;
        m_HSV_S = s;
        m_HSV_V = v;


        if (candidateBrickInfoList == null)
        {
            Init();
        }

        if (nColorTheme == MosaicConfig.ColorPaletteT.Custom && customPaletteBrickListDic == null)
        {
            InitCustomPalette();
        }
    }

    /// <summary>
    /// Builds only the cropped texture, then sets m_height so the cells keep the crop's aspect
    /// ratio: an 800 by 600 crop with m_width 48 gives round(0.75 * 48) = 36.
    /// </summary>
    public void createCroppedImage()
    {
        if (TextureOriginalResizedImage == null)
        {
            // Loading through loadImage also resets the crop to the whole resized image; the
            // original is loaded from the same path only when it is not already set.
            TextureOriginalResizedImage = loadImage(imagePath);
            if (TextureOriginalImage == null)
            {
                TextureOriginalImage = LoadImage(imagePath);
            }
        }

        if (TextureCroppedImg != null)
        {
            UnityEngine.Object.DestroyImmediate(TextureCroppedImg, true);
        }

        TextureCroppedImg = createCroppedImage(TextureOriginalResizedImage);
        m_height = Mathf.RoundToInt(1f * TextureCroppedImg.height / TextureCroppedImg.width * m_width);
    }

    /// <summary>
    /// Runs the full pipeline, destroying each texture it regenerates before replacing it. The
    /// steps depend on this order: the crop feeds the scale, the scaled image is processed, the
    /// processed texture becomes brickMap, and pricing reads brickMap.
    /// </summary>
    public void createMosaic(Texture2D originalImage = null, Texture2D resizedImage = null)
    {
        // Matches depend on theme, brick type and thresholds, none of which are in the cache key,
        // so old results are dropped before any new ones are made.
        cachedSimilarColorCode_CIE.Clear();
        cachedSimilarColorCodeColorSmoothing_CIE.Clear();

        if (originalImage != null)
        {
            TextureOriginalImage = originalImage;
        }

        if (resizedImage != null)
        {
            TextureOriginalResizedImage = resizedImage;
        }

        if (TextureOriginalResizedImage == null)
        {
            TextureOriginalImage = LoadImage(imagePath);
            TextureOriginalResizedImage = ResizeImage(TextureOriginalImage);
            // The crop is set to the whole image only when none was ever set, so a crop chosen
            // before the image loaded is kept.
            if (cropPosX2 == 0 && cropPosY2 == 0)
            {
                setMosaicCropPos(0, 0, TextureOriginalResizedImage.width, TextureOriginalResizedImage.height);
            }
        }
        if (TextureCroppedImg != null)
        {
            UnityEngine.Object.DestroyImmediate(TextureCroppedImg, true);
        }

        TextureCroppedImg = createCroppedImage(TextureOriginalResizedImage);

        if (TextureScaledImg != null)
        {
            UnityEngine.Object.DestroyImmediate(TextureScaledImg, true);
        }

        // Scales straight to the cell grid with one texel per cell, which createMosaicMap relies
        // on.
        TextureScaledImg = createScaledImage2(TextureCroppedImg, m_width, m_height);

        if (TexturePreProcessedAfterScaledImg != null)
        {
            UnityEngine.Object.DestroyImmediate(TexturePreProcessedAfterScaledImg, true);
        }

        // Preprocessing runs after scaling, so it touches only m_width by m_height pixels; it can
        // change IsGrayScaleImage, which createMosaicMap reads next.
        TexturePreProcessedAfterScaledImg = ApplyImageProcess(TextureScaledImg);

        brickMap = createMosaicMap(TexturePreProcessedAfterScaledImg);

        if (TextureMosaicImg != null)
        {
            UnityEngine.Object.DestroyImmediate(TextureMosaicImg, true);
        }

        TextureMosaicImg = createMosaicImageCIE(brickMap);

        // Reads the unit prices on the candidate parts; a cell color without a price makes the
        // reported prices -1.
        OptimizeBricks();
    }

    /// <summary>
    /// Produces the preview-sized processed texture from the whole resized image, independent of
    /// the crop and the mosaic size.
    /// </summary>
    public void createPreProcessedImage()
    {
        if (TextureOriginalResizedImage == null)
        {
            TextureOriginalResizedImage = LoadImageWithResize(imagePath, 400);
        }
        if (TexturePreProcessedImage != null)
        {
            UnityEngine.Object.DestroyImmediate(TexturePreProcessedImage, true);
        }

        TexturePreProcessedImage = ApplyImageProcess(TextureOriginalResizedImage);
    }

    /// <summary>
    /// Prices the map in two stages. First, every opaque cell becomes the one-by-one part in its
    /// color, giving OriginalPrice. Then, if optimizing and the type is not round, each
    /// still-uncovered cell is tried as the top-left of a cheaper larger part, and the per-cell
    /// prices are summed again for OptimizedPrice. Transparent cells get no part and a price of 0.
    /// </summary>
    private void OptimizeBricks()
    {
        double totalPrice = 0;
        Studio.DataModel.Info.CurrencyInfo currencyInfo = Studio.Application.Services.Backend.ICurrencyInfoService.Instance.DefaultCurrency;
        bool isPriceReady = true;

        for (int i = 0; i < m_width; i++)
        {
            for (int j = 0; j < m_height; j++)
            {
                if (brickMap[i, j].isTransparent)
                {
                    brickMap[i, j].UnitPrice = 0;
                    brickMap[i, j].partName = "";
                    brickMap[i, j].brickPos = new Vector2(i, j);
                }
                else
                {
                    // A missing price leaves 0 for the cell and marks the total as unknown.
                    if (candidateInfoList[0].UnitPrice.TryGetValue(brickMap[i, j].ldrawColorCodeCIE, out brickMap[i, j].UnitPrice) == false)
                    {
                        brickMap[i, j].UnitPrice = 0;
                        isPriceReady = false;
                    }

                    brickMap[i, j].partName = candidateInfoList[0].partName;
                    brickMap[i, j].brickPos = new Vector2(i, j);

                    totalPrice += brickMap[i, j].UnitPrice;
                }
            }
        }

        // Both totals start equal, so when merging is skipped OptimizedPrice matches
        // OriginalPrice.
        OptimizedPrice = OriginalPrice = isPriceReady ? totalPrice * currencyInfo.ExRate : -1;

        if (bOptimizeParts == false)
        {
            return;
        }

        // Round types have only one part each, so there is nothing to merge.
        if (BrickType == MosaicConfig.BrickTypeT.RoundTile || BrickType == MosaicConfig.BrickTypeT.RoundPlate)
        {
            return;
        }

        // Columns are scanned left to right, each from row 0 up; a cell covered by an earlier part
        // has isPartTopLeft cleared and is skipped.
        for (int i = 0; i < m_width; i++)
        {
            for (int j = 0; j < m_height; j++)
            {
                if (brickMap[i, j].isPartTopLeft && !brickMap[i, j].isTransparent)
                {
                    MapOptimizedBrick(i, j);
                }
            }
        }

        isPriceReady = true;
        totalPrice = 0;

        for (int i = 0; i < m_width; i++)
        {
            for (int j = 0; j < m_height; j++)
            {
                totalPrice += brickMap[i, j].UnitPrice;
                // After merging, a zero price on an opaque cell shows that a price was missing.
                if (brickMap[i, j].UnitPrice == 0 && brickMap[i, j].isTransparent == false)
                {
                    isPriceReady = false;
                }
            }
        }

        OptimizedPrice = isPriceReady ? totalPrice * currencyInfo.ExRate : -1;
    }

    /// <summary>
    /// For the cell at (x, y), picks the part with the lowest per-cell price that fits in either
    /// orientation and beats the cells' current prices, then writes that choice into the map.
    /// Custom themes take candidates from the cell color's list, and other themes from the full
    /// candidate list. When no part fits, the cell keeps its one-by-one part.
    /// </summary>
    private void MapOptimizedBrick(int x, int y)
    {
        BrickPixel pixel = brickMap[x, y];
        double leastPrice = double.MaxValue;
        MosaicBrickInfo selectedBrick = null;
		bool selectedRotated = false;

        bool isRotated = false;

        List<MosaicBrickInfo> currInfoList = candidateInfoList;
        if (nColorTheme == MosaicConfig.ColorPaletteT.Custom)
        {
            // With no custom tables built, nothing is merged.
            if (customPaletteListDic == null || customPaletteListDic.Count == 0)
                return;

            // Indexing throws KeyNotFoundException when the cell's color has no entry in the
            // table.
            currInfoList = customPaletteListDic[pixel.ldrawColorCodeCIE];
        }

        // Index 0 is the one-by-one part already in place.
        for (int i = 1; i < currInfoList.Count; i++)
        {
            MosaicBrickInfo candidateBrick = currInfoList[i];

            if (candidateBrick.UnitPrice.ContainsKey(pixel.ldrawColorCodeCIE) == false)
            {
                continue;
            }

            // Parts no cheaper per cell than the best so far skip the fit test, so the price
            // reached is the lowest per-cell price among fitting parts.
            if (candidateBrick.UnitPrice[pixel.ldrawColorCodeCIE] >= leastPrice)
            {
                continue;
            }

            if (IsFit(pixel, x, y, candidateBrick, out isRotated))
            {
                leastPrice = candidateBrick.UnitPrice[pixel.ldrawColorCodeCIE];
                selectedBrick = candidateBrick;
				selectedRotated = isRotated;
            }
        }

		if (selectedBrick == null)
			return;

		int sX = selectedBrick.SizeX;
		int sY = selectedBrick.SizeY;

		// A rotated part covers SizeY columns and SizeX rows.
		if (selectedRotated)
		{
			sX = selectedBrick.SizeY;
			sY = selectedBrick.SizeX;
		}

		// Every covered cell, the anchor included, loses top-left status so later scans and fit
		// tests skip it, and takes the chosen per-cell price so the totals stay a simple sum.
		for (int i = x; i < x + sX; i++)
		{
			for (int j = y; j < y + sY; j++)
			{
				brickMap[i, j].isPartTopLeft = false;
				brickMap[i, j].UnitPrice = leastPrice;
			}
		}

		// The anchor is marked top-left again and holds the part's name, orientation and center.
		pixel.isPartTopLeft = true;
		pixel.partName = selectedBrick.partName;
		pixel.IsRotated = selectedRotated;

		if (selectedRotated == false)
		{
			// The center is in cell units: a 4 by 2 part at (3, 5) sits at (4.5, 5.5), and rotated
			// it sits at (3.5, 6.5).
			pixel.brickPos = new Vector2(x + (selectedBrick.SizeX - 1) / 2f, y + (selectedBrick.SizeY - 1) / 2f);
		}
		else
		{
			pixel.brickPos = new Vector2(x + (selectedBrick.SizeY - 1) / 2f, y + (selectedBrick.SizeX - 1) / 2f);
		}
	}

    /// <summary>
    /// Tests the unrotated footprint and then the rotated one. A footprint fits when it lies inside
    /// the map, every cell is opaque, still top-left and the anchor's color, and the cells' summed
    /// current price divided by Size is strictly above the candidate's per-cell price. For example,
    /// two cells at 0.08 under a two-by-one part with Size 2 and price 0.05 give 0.16 / 2 = 0.08
    /// &gt; 0.05, a fit. isRotated is true whenever the unrotated test failed, including on a false
    /// return.
    /// </summary>
    private bool IsFit(BrickPixel topLeftPixel, int x, int y, MosaicBrickInfo candidateBrick, out bool isRotated)
    {
        bool isFit = true;
        isRotated = false;
        double sumOfUnitPrice = 0;

        // Bounds are checked before indexing, so a part reaching past the map edge in this
        // orientation is rejected without reading any cells.
        if (x + candidateBrick.SizeX <= m_width && y + candidateBrick.SizeY <= m_height)
        {
            for (int i = x; i < x + candidateBrick.SizeX; i++)
            {
                for (int j = y; j < y + candidateBrick.SizeY; j++)
                {
                    BrickPixel pixel = brickMap[i, j];

                    if (pixel.isTransparent || !pixel.isPartTopLeft || pixel.ldrawColorCodeCIE != topLeftPixel.ldrawColorCodeCIE)
                    {
                        isFit = false;
                        break;
                    }

                    sumOfUnitPrice += pixel.UnitPrice;
                }
                if (isFit == false)
                {
                    break;
                }

            }

            if (isFit)
            {
                // An equal price is not a fit, so a merge happens only when it lowers the total.
                if (sumOfUnitPrice / candidateBrick.Size >
                    candidateBrick.UnitPrice[topLeftPixel.ldrawColorCodeCIE])
                {
                    return true;
                }
            }
        }


        // For square parts, the rotated test repeats the same footprint.
        isRotated = true;
        isFit = true;
        sumOfUnitPrice = 0;

        if (x + candidateBrick.SizeY <= m_width && y + candidateBrick.SizeX <= m_height)
        {
            for (int i = x; i < x + candidateBrick.SizeY; i++)
            {
                for (int j = y; j < y + candidateBrick.SizeX; j++)
                {
                    BrickPixel pixel = brickMap[i, j];

                    if (pixel.isTransparent || !pixel.isPartTopLeft || pixel.ldrawColorCodeCIE != topLeftPixel.ldrawColorCodeCIE)
                    {
                        isFit = false;
                        break;
                    }

                    sumOfUnitPrice += pixel.UnitPrice;
                }
                if (isFit == false)
                {
                    break;
                }
            }

            if (isFit)
            {
                if (sumOfUnitPrice / candidateBrick.Size >
                    candidateBrick.UnitPrice[topLeftPixel.ldrawColorCodeCIE])
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Loads a texture by extension, compared case-insensitively: BMP and TGA go through their own
    /// loaders, and anything else through Texture2D.LoadImage, which reads PNG and JPG data. A null
    /// path returns null, and for other extensions a missing file returns null. The BMP branch
    /// reads the file without an existence check, so a missing BMP throws.
    /// </summary>
    public static Texture2D LoadImage(string textureFilePath)
    {
        if (textureFilePath == null)
        {
            return null;
        }

        Texture2D tex = null;
        if (textureFilePath.ToLower().EndsWith(".bmp"))
        {
            tex = new Studio.Application.Utility.BMPLoader().LoadBMP(File.ReadAllBytes(textureFilePath)).ToTexture2D();
        }
        else if (textureFilePath.ToLower().EndsWith(".tga"))
        {
            tex = Import3DModel.LoadTGA(textureFilePath);
        }
        else
        {
            if (File.Exists(textureFilePath))
            {
                // LoadImage resizes the 1 by 1 placeholder to the file's dimensions.
                tex = new Texture2D(1, 1);
                tex.LoadImage(File.ReadAllBytes(textureFilePath));
            }
        }

        return tex;
    }

    /// <summary>
    /// Scales so the shorter side equals scaledTo, keeping the aspect ratio and rounding each side
    /// up; images whose shorter side is already at most scaledTo are returned as the same object.
    /// For example, 1000 by 800 with 400 gives a ratio of 0.5 and a 500 by 400 copy. Both paths set
    /// the source texture to point filtering.
    /// </summary>
    public static Texture2D ResizeImage(Texture2D textureOriginalImg, int scaledTo = 400)
    {
        Texture2D tex = textureOriginalImg;
        if (textureOriginalImg != null && Mathf.Min(textureOriginalImg.width, textureOriginalImg.height) > scaledTo)
        {
            float ratio = 1f * scaledTo / Mathf.Min(textureOriginalImg.width, textureOriginalImg.height);
            int newWidth = Mathf.CeilToInt(textureOriginalImg.width * ratio);
            int newHeight = Mathf.CeilToInt(textureOriginalImg.height * ratio);

            textureOriginalImg.filterMode = FilterMode.Point;

            // The copy goes through a render texture: Blit draws the source into it with point
            // sampling, and ReadPixels copies it back from the active render texture into a
            // CPU-side texture.
            RenderTexture rt = new RenderTexture(newWidth, newHeight, 24);
            rt.antiAliasing = 1;
            rt.filterMode = FilterMode.Point;
            rt.anisoLevel = 1;
            rt.wrapMode = TextureWrapMode.Clamp;
            RenderTexture.active = rt;
            Graphics.Blit(textureOriginalImg, rt);

            tex = new Texture2D(newWidth, newHeight, textureOriginalImg.format, true);
            tex.filterMode = FilterMode.Point;
            tex.anisoLevel = 1;
            tex.wrapMode = TextureWrapMode.Clamp;

            tex.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
            tex.Apply();

            // Clearing the active target before Release leaves no released texture bound.
            RenderTexture.active = null;

            rt.Release();
        }
        else if (textureOriginalImg != null)
        {
            textureOriginalImg.filterMode = FilterMode.Point;
            textureOriginalImg.anisoLevel = 1;
            textureOriginalImg.wrapMode = TextureWrapMode.Clamp;
        }

        return tex;
    }

    /// <summary>
    /// Loads and then resizes with ResizeImage; a failed load passes null through and returns null.
    /// </summary>
    public static Texture2D LoadImageWithResize(string textureFilePath, int scaledTo = 400)
    {
        return ResizeImage(LoadImage(textureFilePath), 400);
    }

    /// <summary>
    /// Falls back to a blank 10 by 10 texture when loading fails, so later steps always get a
    /// texture, and resets the crop to cover the whole loaded image.
    /// </summary>
    private Texture2D loadImage(string textureFilePath)
    {
        Texture2D originalImg = LoadImageWithResize(textureFilePath);

        if (originalImg == null)
        {
            originalImg = new Texture2D(10, 10);
        }

        setMosaicCropPos(0, 0, originalImg.width, originalImg.height);
        return originalImg;
    }

    /// <summary>
    /// Only negative starts are clamped to 0; far edges beyond the image are left for
    /// createCroppedImage to clamp.
    /// </summary>
    public void setMosaicCropPos(int x1, int y1, int x2, int y2)
    {
        if (x1 < 0)
        {
            x1 = 0;
        }
        if (y1 < 0)
        {
            y1 = 0;
        }

        cropPosX1 = x1;
        cropPosX2 = x2;
        cropPosY1 = y1;
        cropPosY2 = y2;
    }

    #region ImageProcess
    /// <summary>
    /// Returns a new point-filtered copy with HSV and contrast applied per pixel; when every
    /// setting is 1, the copy is returned unchanged. The caller owns the returned texture.
    /// </summary>
    public Texture2D ApplyImageProcess(Texture2D originalImage)
    {
        Texture2D tex = new Texture2D(originalImage.width, originalImage.height, originalImage.format, true);
        Graphics.CopyTexture(originalImage, tex);
        tex.Apply();

        tex.filterMode = FilterMode.Point;
        tex.anisoLevel = 1;

        Color[] pixels = tex.GetPixels();

        bool ImageNeedsProcess = false;
        bool HSV_NeedsProcess = (m_HSV_H != 1.0f || m_HSV_S != 1.0f || m_HSV_V != 1.0f);

        if (HSV_NeedsProcess)
        {
            ImageNeedsProcess = true;
        }
        if (m_Contrast != 1.0f)
        {
            ImageNeedsProcess = true;
        }

        if (!ImageNeedsProcess)
        {
            return tex;
        }
        // The gray flag is set before the loop and cleared by the first pixel that keeps any
        // saturation, so it ends true only when S scaling leaves every pixel gray.
        if (HSV_NeedsProcess)
        {
            IsGrayScaleImage = true;
        }

        float iH, iS, iV;
        for (int i = 0; i < pixels.Length; i++)
        {
            if (HSV_NeedsProcess)
            {
                Script.Supports.ColorUtils.RGBToHSV(pixels[i].r, pixels[i].g, pixels[i].b, out iH, out iS, out iV);
                // Hue shifts by H*180-180 degrees and wraps with %360: H 1.5 adds 90, so hue 300
                // becomes 390 % 360 = 30. A negative sum stays negative after %.
                iH += m_HSV_H * 180f - 180f;
                iH %= 360;
                iS *= m_HSV_S;
                iV *= m_HSV_V;

                if (iS != 0)
                {
                    IsGrayScaleImage = false;
                }

                Script.Supports.ColorUtils.HSVToRGB(iH, iS, iV, out pixels[i].r, out pixels[i].g, out pixels[i].b);
            }
            if (m_Contrast != 1.0f)
            {
                // Contrast scales the distance from mid-gray by the square of the setting, then
                // clamps to 0..1: with 1.2 the factor is 1.44, so 0.7 becomes 0.2 * 1.44 + 0.5 =
                // 0.788. Only red, green and blue change; alpha is kept for the transparency test.
                for (int j = 0; j < 3; j++)
                {
                    pixels[i][j] -= 0.5f;
                    pixels[i][j] *= m_Contrast * m_Contrast;
                    pixels[i][j] += 0.5f;

                    if (pixels[i][j] < 0)
                    {
                        pixels[i][j] = 0;
                    }
                    if (pixels[i][j] > 1)
                    {
                        pixels[i][j] = 1;
                    }
                }
            }
        }

        tex.SetPixels(pixels);
        tex.Apply();

        return tex;
    }
    #endregion

    // 크롭된 이미지를 생성
    private Texture2D createCroppedImage(Texture2D originalResizedImage, bool biLinear = true)
    {
        // Maps the crop from resized-image pixels to original-image pixels with the width ratio,
        // clamps each edge into the original, and copies that block from the full-size original.
        // For example, an original 1000 wide resized to 500 gives a ratio of 2, so crop x 50..450
        // becomes 100..900.
        float ratio = 1f * TextureOriginalImage.width / originalResizedImage.width;

        int x1 = Mathf.FloorToInt(cropPosX1 * ratio);
        int x2 = Mathf.FloorToInt(cropPosX2 * ratio);
        int y1 = Mathf.FloorToInt(cropPosY1 * ratio);
        int y2 = Mathf.FloorToInt(cropPosY2 * ratio);

        if (x1 < 0)
            x1 = 0;
        if (x2 < 0)
            x2 = 0;
        if (y1 < 0)
            y1 = 0;
        if (y2 < 0)
            y2 = 0;

        if (x1 > TextureOriginalImage.width)
            x1 = TextureOriginalImage.width;
        if (x2 > TextureOriginalImage.width)
            x2 = TextureOriginalImage.width;
        if (y1 > TextureOriginalImage.height)
            y1 = TextureOriginalImage.height;
        if (y2 > TextureOriginalImage.height)
            y2 = TextureOriginalImage.height;

        // CopyTexture copies a tex.width by tex.height block starting at (x1, y1), mip 0 and
        // element 0 on both sides.
        Texture2D tex = new Texture2D(Mathf.Min(x2 - x1, TextureOriginalImage.width), Mathf.Min(y2 - y1, TextureOriginalImage.height), TextureOriginalImage.format, true);
        Graphics.CopyTexture(TextureOriginalImage, 0, 0, x1, y1, tex.width, tex.height, tex, 0, 0, 0, 0);
        tex.Apply();

        return tex;
    }

    /// <summary>
    /// Copies the source and resizes the copy in place with TextureScale.ThreadedScale, then sets
    /// point filtering; the source is left as it is.
    /// </summary>
    public static Texture2D createScaledImage(Texture2D originalImage, int newWidth, int newHeight, bool biLinear = true)
    {
        Texture2D tex = new Texture2D(originalImage.width, originalImage.height, originalImage.format, true);
        Graphics.CopyTexture(originalImage, 0, 0, 0, 0, tex.width, tex.height, tex, 0, 0, 0, 0);
        tex.Apply();

        TextureScale.ThreadedScale(tex, newWidth, newHeight, true);
        tex.filterMode = FilterMode.Point;
        tex.anisoLevel = 1;

        return tex;
    }
    /// <summary>
    /// Resizes on the GPU with point sampling, so each output texel takes the color of one source
    /// texel rather than an average. The result is a new texture the caller owns, and the source's
    /// filter mode is changed to Point.
    /// </summary>
    public static Texture2D createScaledImage2(Texture2D originalImage, int newWidth, int newHeight)
    {
        originalImage.filterMode = FilterMode.Point;
        RenderTexture rt = new RenderTexture(newWidth, newHeight, 24);
        rt.antiAliasing = 1;
        rt.filterMode = FilterMode.Point;
        rt.anisoLevel = 1;
        rt.wrapMode = TextureWrapMode.Clamp;

        RenderTexture.active = rt;
        Graphics.Blit(originalImage, rt);
        Texture2D tex = new Texture2D(newWidth, newHeight, originalImage.format, true);
        tex.filterMode = FilterMode.Point;
        tex.anisoLevel = 1;
        tex.wrapMode = TextureWrapMode.Clamp;

        tex.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
        tex.Apply();

        RenderTexture.active = null;
        rt.Release();

        return tex;
    }

    // 브릭 값들을 저장할 배열을 만든다
    private BrickPixel[,] createMosaicMap(Texture2D scaledImage)
    {
        // Cleared here and set again by color matching if the current palette turns out empty.
        IsColorPaletteEmpty = false;

        // The map is sized from m_width and m_height while the loops below use the image's size,
        // so the two must match, as createScaledImage2 makes them.
        BrickPixel[,] brickMap = new BrickPixel[m_width, m_height];

        if (scaledImage == null)
        {
            return null;
        }

        List<int> majorColorCodeList = null;

        Color[] pixels = scaledImage.GetPixels();

        // Smoothing pass: every pixel is matched once without a major-color list and the matches
        // are counted; codes covering at least m_ColorSmoothing_Range of all pixels become the
        // major colors. These first-pass lookups use the cache without smoothing.
        if (m_ColorSmoothing_Threshold > 0)
        {
            Dictionary<int, int> colorCodeCount = new Dictionary<int, int>();

            for (int i = 0; i < pixels.Length; i++)
            {
                Color color = pixels[i];
                int colorcode = 0;
                if (nColorTheme != MosaicConfig.ColorPaletteT.All_BL_Color)
                {
                    colorcode = getSimilarColorCodeForColor_CIE(color, IsGrayScaleImage);
                }
                else
                {
                    colorcode = Studio.Application.Services.IColorLibrary.Instance.GetSimilarColorCodeForColor_CIE(color, IsGrayScaleImage, null, 0f);
                }
                int matchedCount = 0;
                if (colorCodeCount.TryGetValue(colorcode, out matchedCount) == false)
                {
                    matchedCount = 0;
                }
                colorCodeCount[colorcode] = matchedCount + 1;
            }

            majorColorCodeList = new List<int>();

            // For example, a 48 by 36 grid with a range of 0.05 gives round(86.4) = 86, so a color
            // needs 86 pixels; a range of 0 makes every matched color major.
            int threshold = Mathf.RoundToInt(scaledImage.width * scaledImage.height * m_ColorSmoothing_Range);

            foreach (var item in colorCodeCount)
            {
                if (item.Value >= threshold)
                {
                    majorColorCodeList.Add(item.Key);
                }
            }


        }

        for (int i = 0; i < scaledImage.width; i++)
        {
            for (int j = 0; j < scaledImage.height; j++)
            {
                // GetPixels returns rows from the bottom, left to right, so i is the column and j
                // the row counting up from the bottom.
                Color color = pixels[i + j * scaledImage.width];

                brickMap[i, j] = new BrickPixel();
                brickMap[i, j].originalColor = color;
                // Alpha under 0.6 makes a cell empty; it still gets a color code but is drawn
                // clear and never priced.
                brickMap[i, j].isTransparent = color.a < 0.6f;

                if (nColorTheme != MosaicConfig.ColorPaletteT.All_BL_Color)
                {
                    // With smoothing off, majorColorCodeList is null here. The price tolerance is
                    // 1 - m_CheapestColor, while the library matcher for All_BL_Color gets no
                    // price tolerance.
                    brickMap[i, j].ldrawColorCodeCIE = getSimilarColorCodeForColor_CIE(color, IsGrayScaleImage, majorColorCodeList, m_ColorSmoothing_Threshold, 1 - m_CheapestColor);
                }
                else
                {
                    brickMap[i, j].ldrawColorCodeCIE = Studio.Application.Services.IColorLibrary.Instance.GetSimilarColorCodeForColor_CIE(color, IsGrayScaleImage, majorColorCodeList, m_ColorSmoothing_Threshold);
                }

                brickMap[i, j].nWidth = 1;
                brickMap[i, j].nHeight = 1;
            }
        }
        return brickMap;
    }

    /// <summary>
    /// Draws one texel per cell in its matched LDraw color, clear for transparent cells; with no
    /// argument, it draws the instance's brickMap.
    /// </summary>
    private Texture2D createMosaicImageCIE(BrickPixel[,] brickMap = null)
    {
        if (brickMap == null)
        {
            brickMap = this.brickMap;
        }

        Texture2D tex = new Texture2D(m_width, m_height);
        tex.filterMode = FilterMode.Point;
        tex.anisoLevel = 1;

        for (int i = 0; i < m_width; i++)
        {
            for (int j = 0; j < m_height; j++)
            {
                if (brickMap[i, j].isTransparent)
                {
                    tex.SetPixel(i, j, Color.clear);
                }
                else
                {
                    tex.SetPixel(i, j, Studio.Application.Services.IColorLibrary.Instance.GetColorForLDrawCode(brickMap[i, j].ldrawColorCodeCIE));
                }
            }
        }

        tex.Apply();

        return tex;
    }

    /// <summary>
    /// Cached front end to getSimilarColorCodeForColor_CIE_: a call with no major-color list uses
    /// one cache and any list uses the other. Both are keyed only by the RGB value, so alpha and
    /// the other arguments do not change a cached result.
    /// </summary>
    public int getSimilarColorCodeForColor_CIE(Color color, bool onlyUseGrayColor = false, List<int> majorColorCodeList = null, float threshold = 0, float threshold_price = 0)
    {
        RGBColor ci = new RGBColor(color.r, color.g, color.b);
        int colorCode = 0;
        if (majorColorCodeList == null)
        {
            if (cachedSimilarColorCode_CIE.TryGetValue(ci, out colorCode) == false)
            {
                colorCode = getSimilarColorCodeForColor_CIE_(ci, onlyUseGrayColor, majorColorCodeList, threshold, threshold_price);
                cachedSimilarColorCode_CIE[ci] = colorCode;
            }
        }
        else
        {
            if (cachedSimilarColorCodeColorSmoothing_CIE.TryGetValue(ci, out colorCode) == false)
            {
                colorCode = getSimilarColorCodeForColor_CIE_(ci, onlyUseGrayColor, majorColorCodeList, threshold, threshold_price);
                cachedSimilarColorCodeColorSmoothing_CIE[ci] = colorCode;
            }
        }


        return colorCode;
    }

    /// <summary>
    /// Picks an LDraw color code for an RGB color. With a major-color list and a threshold above 0,
    /// the nearest major color within threshold * 100 delta E wins outright. Otherwise, among the
    /// theme's solid colors, the one with the cheapest one-by-one price within threshold_price *
    /// 100 delta E is taken. When none qualifies, it falls back to the nearest color.
    /// </summary>
    public int getSimilarColorCodeForColor_CIE_(RGBColor colorA, bool onlyUseGrayColor = false, List<int> majorColorCodeList = null, float threshold = 0, float threshold_price = 0)
    {
        // 15 is returned when no color is considered at all, as with an empty palette.
        int selectedColorCode = 15;
        int similarColor = 15;

        float delta= float.MaxValue;
        double currPrice = double.MaxValue;

        if (majorColorCodeList != null && threshold > 0)
        {
            foreach (int colorCode in majorColorCodeList)
            {
                var studioColor = IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);

                if (studioColor.RGBColor == null)
                {
                    // The RGB value is built once and stored on the shared color object for later
                    // lookups.
                    studioColor.RGBColor = new RGBColor(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2]);
                }

                float deltaE = Script.Supports.ColorUtils.GetColorDeltaE(colorA, studioColor.RGBColor);
                if (deltaE < threshold * 100 && deltaE < delta)
                {
                    delta = deltaE;
                    selectedColorCode = studioColor.LDrawColorCode;
                }
            }
            // When no major color is within range, the search falls through to the normal search
            // below.
            if (delta != float.MaxValue)
            {
                return selectedColorCode;
            }
        }
        delta = float.MaxValue;
        if (nColorTheme == MosaicConfig.ColorPaletteT.Available_BL_Color)
        {
            // Available colors are those the type's one-by-one part comes in, according to its
            // metadata.
            string itemNo = PartInfoService.Instance.GetBLItemNoFromLDraw(candidateInfoList[0].partName);
            var metaInfo = IBrickMetaInfoService.Instance.GetMetaInfo(itemNo);

            foreach (BrickColorInfo colorInfo in metaInfo.AvailableColors)
            {
                int colorCode = IColorLibrary.Instance.GetLDrawColorCodeFromBLId(colorInfo.ColorId);
                var studioColor = IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);

                // Only colors in the library's "Solid Colors" category are matched.
                if (studioColor.CategoryName != "Solid Colors")
                {
                    continue;
                }

                // A gray-only image restricts this path to the Gray family.
                if (onlyUseGrayColor && !IColorLibrary.Instance.ColorFamilyDic[StudioColorFamily.Gray].Contains(studioColor))
                {
                    continue;
                }

                if (studioColor.RGBColor == null)
                {
                    studioColor.RGBColor = new RGBColor(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2]);
                }

                var deltaE = Script.Supports.ColorUtils.GetColorDeltaE(colorA, studioColor.RGBColor);

                //Check Price
                double price = 0;
                // A color without a price on the one-by-one part gets double.MaxValue, so it can
                // be the nearest match but never the cheap one.
                if (candidateInfoList[0].UnitPrice.TryGetValue(colorCode, out price) == false)
                {
                    price = double.MaxValue;
                }

                if (deltaE < delta)
                {
                    delta = deltaE;
                    similarColor = studioColor.LDrawColorCode;
                }

                // For example, with threshold_price 0.1, a color at delta E 8 that is cheaper than
                // the current pick replaces it, while one at delta E 12 cannot, however cheap.
                if (price < currPrice && deltaE < threshold_price * 100)
                {
                    selectedColorCode = studioColor.LDrawColorCode;
                    currPrice = price;
                }
            }

            // An untouched currPrice means no priced color was within tolerance, so the nearest
            // color is used.
            if (currPrice == double.MaxValue)
            {
                selectedColorCode = similarColor;
            }
        }
        else
        {
            // Every other theme searches the custom palette's colors for the current brick type;
            // this path has no gray filter.
            List<int> currentPaletteColorList = null;
            if (m_brickType == MosaicConfig.BrickTypeT.Brick)
            {
                currentPaletteColorList = customPaletteBrickColorList;
            }
            else if (m_brickType == MosaicConfig.BrickTypeT.Plate)
            {
                currentPaletteColorList = customPalettePlateColorList;
            }
            else if (m_brickType == MosaicConfig.BrickTypeT.Tile)
            {
                currentPaletteColorList = customPaletteTileColorList;
            }
            else if (m_brickType == MosaicConfig.BrickTypeT.RoundPlate)
            {
                currentPaletteColorList = customPaletteRoundPlateColorList;
            }
            else if (m_brickType == MosaicConfig.BrickTypeT.RoundTile)
            {
                currentPaletteColorList = customPaletteRoundTileColorList;
            }

            IsColorPaletteEmpty = (currentPaletteColorList.Count == 0);

            foreach (int colorCode in currentPaletteColorList)
            {
                var studioColor = IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);

                if (studioColor.CategoryName != "Solid Colors")
                {
                    continue;
                }

                if (studioColor.RGBColor == null)
                {
                    studioColor.RGBColor = new RGBColor(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2]);
                }

                var deltaE = Script.Supports.ColorUtils.GetColorDeltaE(colorA, studioColor.RGBColor);

                //Check Price
                double price = 0;
                if (candidateInfoList[0].UnitPrice.TryGetValue(colorCode, out price) == false)
                {
                    price = double.MaxValue;
                }

                if (deltaE < delta)
                {
                    delta = deltaE;
                    similarColor = studioColor.LDrawColorCode;
                }

                if (price < currPrice && deltaE < threshold_price * 100)
                {
                    selectedColorCode = studioColor.LDrawColorCode;
                    currPrice = price;
                }
            }
            if (currPrice == double.MaxValue)
            {
                selectedColorCode = similarColor;
            }
        }

        return selectedColorCode;
    }

    /// <summary>
    /// Destroys the cropped, scaled, processed and mosaic textures; the original, resized,
    /// preprocessed and point-sampled textures are not destroyed here. The properties still
    /// reference the destroyed objects, which Unity's == null then treats as null, so the null
    /// checks elsewhere skip them.
    /// </summary>
    public void ReleaseResources()
    {
        if (TextureCroppedImg != null)
        {
            UnityEngine.Object.DestroyImmediate(TextureCroppedImg, true);
        }

        if (TextureScaledImg != null)
        {
            UnityEngine.Object.DestroyImmediate(TextureScaledImg, true);
        }

        if (TexturePreProcessedAfterScaledImg != null)
        {
            UnityEngine.Object.DestroyImmediate(TexturePreProcessedAfterScaledImg, true);
        }

        if (TextureMosaicImg != null)
        {
            UnityEngine.Object.DestroyImmediate(TextureMosaicImg, true);
        }
    }
}
