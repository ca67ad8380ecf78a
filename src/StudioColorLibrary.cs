/*
 * Builds the color lookup tables from tab-separated definition files, in three passes: the bundled
 * studio definition under the app folder, then the user's custom color file, then a cached
 * definition file that can override existing colors. Initialize runs the bundled pass first; that
 * pass ends by calling the custom loader, and GenerateColorFamily runs only after all three. Each
 * row gives a ColorMappingInfo, registered in the four base-class mapping dictionaries keyed by
 * Studio, BL, LDraw and LDD codes. Each row also gives a StudioColor and a UnityEngine.Color,
 * keyed by LDraw code. The flags column decides which of these a row enters. A row that fails to
 * parse is logged and skipped without stopping the load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using Studio.DataModel.Info;
using Studio.Application.Configuration.Path;
using Zenject;
using UnityEngine;
using Studio.Application.Services;
using Script.Supports;

/// <summary>
/// The constructor stores itself in IColorLibrary.Instance, so whichever library is constructed
/// last is the one that static property returns.
/// </summary>
public class StudioColorLibrary : BaseColorLibrary, IInitializable
{
    public const int CurrentColorCode = 16;
    /// <summary>
    /// The same file name is used in two places: the user custom color directory
    /// (CustomColorDefinitionPath) and the cached application data directory
    /// (CachedCustomColorDefinitionFilePath).
    /// </summary>
    public const string CustomColorDefinitionFile = "CustomColorDefinition.txt";
    public const string StudioColorDefinitionFile = "StudioColorDefinition.txt";
    /// <summary>
    /// Subfolder of StudioAppFolderPath that holds the bundled StudioColorDefinition.txt.
    /// </summary>
    public const string StudioColorDefinitionFolder = "data";

    /// <summary>
    /// Full path of CustomColorDefinition.txt inside the user's custom color directory, built once
    /// in the constructor.
    /// </summary>
    public readonly string CustomColorDefinitionPath;
    public readonly string CustomColorPath;
    public readonly string StudioAppFolderPath;


    /// <summary>
    /// Existence checks and line reads go through this service, but the directory creation and file
    /// copying in LoadDefinitionFromCustomColorDefinitionPath call System.IO directly.
    /// </summary>
    IFileSystemService _fileSystemService;

    /// <summary>
    /// The paths come from injected wrapper types, so each directory is resolved by the container
    /// rather than computed here.
    /// </summary>
    [Inject]
    public StudioColorLibrary(StudioPath.CustomColorDirectory customColorPath, StudioPath.AppDirectory studioAppDirectoryPath,
        StudioPath.CachedApplicationDataDirectory cachedApplicationDataDirectory, IFileSystemService fileSystemService)
    {
        StudioAppFolderPath = studioAppDirectoryPath.Path;
        CustomColorPath = customColorPath.Path;
        CustomColorDefinitionPath = Path.Combine(CustomColorPath, CustomColorDefinitionFile);

        CachedCustomColorDefinitionFilePath = Path.Combine(cachedApplicationDataDirectory.Path, CustomColorDefinitionFile);
        _fileSystemService = fileSystemService;
        IColorLibrary.Instance = this;
    }

    /// <summary>
    /// Called by Zenject after construction; loading must finish before GenerateColorFamily so that
    /// it sees the filled tables.
    /// </summary>
    public void Initialize()
    {
        LoadColorDefinitionFromLocal();
        GenerateColorFamily();
    }

    /// <summary>
    /// IsLoaded is set before any file is read, so a missing bundled file still leaves the library
    /// marked loaded, with four new empty mapping dictionaries.
    /// </summary>
    private void LoadColorDefinitionFromLocal()
    {
        IsLoaded = true;
        m_colorMappingMapFromLDD = new Dictionary<int, ColorMappingInfo>();
        m_colorMappingMapFromBL = new Dictionary<int, ColorMappingInfo>();
        m_colorMappingMapFromLDraw = new Dictionary<int, ColorMappingInfo>();
        m_colorMappingMapFromStudio = new Dictionary<int, ColorMappingInfo>();

        string path = Path.Combine(StudioAppFolderPath, StudioColorDefinitionFolder, StudioColorDefinitionFile);

        // Returning here also skips LoadCustomColorDefinitionFromUserLocalPaths, so without the
        // bundled file no custom or cached colors are loaded either.
        if (!_fileSystemService.FileExists(path))
            return;
        
        var lines = _fileSystemService.ReadAllLines(path);

        int studioColorCode, blColorID, ldrawColorCode, colorGroupIndex, lddColorCode;
        string colorName, blColorName, ldrawColorName, RGBValue, categoryName, lddColorName;
        float alpha;
        // Both optional-column values are reset at the top of every row, so a row with only 13
        // columns does not inherit columns 13 and 14 from the row before it.
        string haveLegacyName = "";
        string haveCategoryNickName = "";

        // Index 0 is the header line and is skipped; with an empty or header-only file the loop
        // does nothing.
        for (int i = 1; i < lines.Length; ++i)
        {
            haveLegacyName = "";
            haveCategoryNickName = "";

            // Trim also removes tabs at the ends of the line, so empty trailing columns disappear
            // from the split. Any row left with fewer than 13 columns throws on indexing and is
            // logged and skipped by the catch below.
            string item = lines[i].Trim();

            if (!string.IsNullOrEmpty(item))
            {
                // Column order: 0 studio code, 1 BL id, 2 LDraw code, 3 LDD code, 4 to 7 the
                // studio, BL, LDraw and LDD names, 8 RGB hex, 9 alpha, 10 category, 11 color group
                // index, 12 flags, then the optional columns 13 and 14.
                string[] columnData = item.Split('\t');
                try
                {
                    studioColorCode = int.Parse(columnData[0]);
                    // An empty BL id becomes 0, and 0 later means no BL mapping in the flags
                    // branch. A non-empty value that is not a number throws and drops the row.
                    if (string.IsNullOrEmpty(columnData[1]))
                        blColorID = 0;
                    else
                        blColorID = int.Parse(columnData[1]);
                    ldrawColorCode = int.Parse(columnData[2]);
                    // An empty LDD code likewise becomes 0, which keeps the row out of the LDD map
                    // in both branches.
                    if (!string.IsNullOrEmpty(columnData[3]))
                        lddColorCode = int.Parse(columnData[3]);
                    else
                        lddColorCode = 0;
                    colorName = columnData[4];
                    blColorName = columnData[5];
                    ldrawColorName = columnData[6];
                    lddColorName = columnData[7];
                    RGBValue = columnData[8];
                    // Invariant culture makes "0.5" parse the same on machines whose locale uses a
                    // comma decimal separator.
                    alpha = float.Parse(columnData[9], CultureInfo.InvariantCulture);
                    categoryName = columnData[10];
                    colorGroupIndex = int.Parse(columnData[11]);
                    // Flags are lowercased, so "O" and "From_BL" match the comparisons below.
                    string flags = columnData[12].ToLower();
                    if (columnData.Length > 13)
                    {
                        // When present, column 13 is applied after the main RGB through
                        // SetRGBByHexString with the second argument true, and column 14 goes to
                        // SetCMYKByString; an empty column is skipped.
                        haveLegacyName = columnData[13].ToLower();
                    }
                    if (columnData.Length > 14)
                    {
                        haveCategoryNickName = columnData[14].ToLower();
                    }

                    // The mapping gets no studio code or studio name here; the studio code is used
                    // only as the key of m_colorMappingMapFromStudio.
                    ColorMappingInfo mappingInfo = new ColorMappingInfo();
                    mappingInfo.blColorId = blColorID;
                    mappingInfo.blColorName = blColorName;
                    mappingInfo.ldrawColorCode = ldrawColorCode;
                    mappingInfo.ldrawColorName = ldrawColorName;
                    mappingInfo.lddColorCode = lddColorCode;
                    mappingInfo.lddColorName = lddColorName;

                    StudioColor studioColor = new StudioColor();
                    studioColor.ColorCode = studioColorCode;
                    studioColor.BLColorID = blColorID;
                    studioColor.LDrawColorCode = ldrawColorCode;
                    studioColor.LDDColorCode = lddColorCode;
                    studioColor.ColorName = colorName;
                    studioColor.SetRGBByHexString(RGBValue);
                    studioColor.Alpha = alpha;
                    studioColor.CategoryName = categoryName;
                    studioColor.ColorType = ColorUtils.GetColorTypeFromCategoryName(categoryName);
                    studioColor.ColorGroupIndex = colorGroupIndex;

                    if (!string.IsNullOrEmpty(haveLegacyName))
                    {
                        studioColor.SetRGBByHexString(haveLegacyName, true);
                    }

                    if (!string.IsNullOrEmpty(haveCategoryNickName))
                    {
                        studioColor.SetCMYKByString(haveCategoryNickName);
                    }
                    
                    // Rows whose category gives ColorType.Unknown are dropped after the objects
                    // are built, so they reach no map or table.
                    if (ColorUtils.GetColorTypeFromCategoryName(categoryName) == ColorType.Unknown)
                        continue;
                    
                    // A negative studio code still registers the row in the maps but hides it from
                    // the palette; for example, code -111 can be found by its LDraw code but is
                    // not offered for selection.
                    if (studioColorCode >= 0)
                    {
                        studioColor.IsShowOnColorPalette = true;
                    }
                    else
                    {
                        // These studio colors shouldn't show on color palette
                        studioColor.IsShowOnColorPalette = false;
                    }

                    // An "o" row is registered in every map without checks, including the BL map
                    // under key 0 when the BL id was empty. A duplicate LDraw or BL key makes Add
                    // throw; the catch logs the row, and entries already added for it stay. The
                    // Studio map uses the indexer, so a later row with the same studio code
                    // replaces the earlier one.
                    if (flags.Equals("o"))
                    {
                        m_colorMappingMapFromLDraw.Add(ldrawColorCode, mappingInfo);
                        m_colorMappingMapFromBL.Add(blColorID, mappingInfo);
                        if (lddColorCode != 0)
                        {
                            m_colorMappingMapFromLDD.Add(lddColorCode, mappingInfo);
                        }

                        m_colorMappingMapFromStudio[studioColorCode] = mappingInfo;

                        m_ldrawColorTableByCode.Add(studioColor.LDrawColorCode, studioColor);
                        m_colorTableByCode.Add(studioColor.LDrawColorCode, new UnityEngine.Color(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2], studioColor.Alpha));
                    }
                    else
                    {
                        // Any other flags value is a comma-separated token list such as
                        // "from_bl,to_lego"; tokens not listed below are ignored.
                        string[] flagValues = flags.Split(',');
                        bool isFromLEGO = false;
                        bool isFromBL = false;
                        bool isToLEGO = false;
                        bool istoBL = false;
                        bool isIgnore = false;

                        foreach (string value in flagValues)
                        {
                            if (value == "from_lego")
                                isFromLEGO = true;
                            if (value == "from_bl")
                                isFromBL = true;
                            if (value == "to_lego")
                                isToLEGO = true;
                            if (value == "to_bl")
                                istoBL = true;
                            if (value == "ignore")
                                isIgnore = true;
                        }

                        // "ignore" can only hide a color that would otherwise show; it never makes
                        // a negative-code row visible.
                        if (studioColor.IsShowOnColorPalette)
                        {
                            studioColor.IsShowOnColorPalette = !isIgnore;
                        }

                        // A row marked from_lego or from_bl defines no color and no LDraw or
                        // Studio mapping; it only adds entries to the BL and LDD maps. For
                        // example, a from_bl row with BL id 5 makes a BL lookup of 5 find this
                        // mapping, while its LDraw code gets no entry from this row.
                        if (!isFromLEGO && !isFromBL)
                        {
                            m_colorMappingMapFromLDraw.Add(ldrawColorCode, mappingInfo);
                            // Unlike "o" rows, the first row to claim a studio code keeps it here,
                            // and later rows with that code are skipped.
                            if (!m_colorMappingMapFromStudio.ContainsKey(studioColorCode))
                            {
                                m_colorMappingMapFromStudio.Add(studioColorCode, mappingInfo);
                            }

                            m_ldrawColorTableByCode.Add(studioColor.LDrawColorCode, studioColor);
                            m_colorTableByCode.Add(studioColor.LDrawColorCode, new UnityEngine.Color(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2], studioColor.Alpha));
                        }

                        // to_bl keeps the row out of the BL map, so its BL id is not found here;
                        // BL id 0 is never registered in this branch.
                        if (blColorID != 0 && !istoBL)
                        {
                            m_colorMappingMapFromBL.Add(blColorID, mappingInfo);
                        }

                        // to_lego likewise keeps the row out of the LDD map. A duplicate key on
                        // either Add throws and is caught per row, as above.
                        if (lddColorCode != 0 && !isToLEGO)
                        {
                            m_colorMappingMapFromLDD.Add(lddColorCode, mappingInfo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.Log(ex);
                    Debug.Log(item);
                }
            }
        }

        // A failure in the custom or cached pass is logged and does not undo the bundled colors
        // already loaded.
        try
        {
            LoadCustomColorDefinitionFromUserLocalPaths();
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
            Debug.Log(ex.StackTrace);
        }
    }

    /// <summary>
    /// Loads the user custom file first, then clears the two m_ins tables, then applies the cached
    /// definition file as overrides. It returns true in every path, including after an exception,
    /// so callers cannot tell whether anything loaded.
    /// </summary>
    public override bool LoadCustomColorDefinitionFromUserLocalPaths()
    {
        try
        {
            LoadDefinitionFromCustomColorDefinitionPath();
            m_insCMYKColorTableByCode.Clear();
            m_insColorTableByCode.Clear();
        
            // The cached file is optional; without it only the user custom file contributes.
            if (_fileSystemService.FileExists(CachedCustomColorDefinitionFilePath))
            {
                int studioColorCode, blColorID, ldrawColorCode, colorGroupIndex, lddColorCode;
                string colorName, blColorName, ldrawColorName, RGBValue, categoryName, lddColorName;
                float alpha;

                var lines = _fileSystemService.ReadAllLines(CachedCustomColorDefinitionFilePath);

                for (int i = 1; i < lines.Length; ++i)
                {
                    string item = lines[i].Trim();

                    if (!string.IsNullOrEmpty(item))
                    {
                        string[] columnData = item.Split('\t');
                        try
                        {
                            studioColorCode = int.Parse(columnData[0]);
                            // TryParse turns a non-numeric BL id or LDD code into 0 instead of
                            // dropping the row, which is more lenient than the bundled pass. The
                            // studio and LDraw codes still use int.Parse and throw.
                            if(!int.TryParse(columnData[1], out blColorID))
                            {
                                blColorID = 0;
                            }
                            ldrawColorCode = int.Parse(columnData[2]);
                            if(!int.TryParse(columnData[3], out lddColorCode))
                            {
                                lddColorCode = 0;
                            }
                            colorName = columnData[4];
                            blColorName = columnData[5];
                            ldrawColorName = columnData[6];
                            lddColorName = columnData[7];
                            RGBValue = columnData[8];
                            alpha = float.Parse(columnData[9], CultureInfo.InvariantCulture);
                            categoryName = columnData[10];
                            colorGroupIndex = int.Parse(columnData[11]);
                            string flags = columnData[12].ToLower();
                            string haveLegacyName = columnData.Length > 13 ? columnData[13].ToLower() : String.Empty;
                            string haveCategoryNickName = columnData.Length > 14 ? columnData[14].ToLower() : String.Empty;

                            ColorMappingInfo mappingInfo = new ColorMappingInfo();
                            mappingInfo.blColorId = blColorID;
                            mappingInfo.blColorName = blColorName;
                            mappingInfo.ldrawColorCode = ldrawColorCode;
                            mappingInfo.ldrawColorName = ldrawColorName;
                            mappingInfo.lddColorCode = lddColorCode;
                            mappingInfo.lddColorName = lddColorName;

                            StudioColor studioColor = new StudioColor();
                            studioColor.ColorCode = studioColorCode;
                            studioColor.BLColorID = blColorID;
                            studioColor.LDrawColorCode = ldrawColorCode;
                            studioColor.LDDColorCode = lddColorCode;
                            // If the LDraw code already exists, the existing name is kept, so a
                            // cached row cannot rename a loaded color.
                            if(m_ldrawColorTableByCode.ContainsKey(studioColor.LDrawColorCode))
                            {
                                colorName = m_ldrawColorTableByCode[studioColor.LDrawColorCode].ColorName;
                            }
                            studioColor.ColorName = colorName;
                            studioColor.SetRGBByHexString(RGBValue);
                            studioColor.Alpha = alpha;
                            studioColor.CategoryName = categoryName;
                            studioColor.ColorType = ColorUtils.GetColorTypeFromCategoryName(categoryName); ;
                            studioColor.ColorGroupIndex = colorGroupIndex;

                            if (!string.IsNullOrEmpty(haveLegacyName))
                            {
                                studioColor.SetRGBByHexString(haveLegacyName, true);
                            }
                            if (!string.IsNullOrEmpty(haveCategoryNickName))
                            {
                                studioColor.SetCMYKByString(haveCategoryNickName);
                            }
                            // Unknown-category rows are dropped, as in the other passes.
                            if (ColorUtils.GetColorTypeFromCategoryName(categoryName) == ColorType.Unknown)
                                continue;
                            // Only "o" rows have any effect in the cached file; rows with any
                            // other flags value are parsed and then discarded.
                            if (flags.Equals("o"))
                            {
                                if (studioColorCode >= 0)
                                {
                                    studioColor.IsShowOnColorPalette = true;
                                }
                                else
                                {
                                    // These studio colors shouldn't show on color palette
                                    studioColor.IsShowOnColorPalette = false;
                                }
                                // Overriden
                                if (m_colorMappingMapFromStudio.ContainsKey(studioColorCode))
                                {
                                    // An existing mapping is edited in place, and only when its
                                    // LDraw code is already in the color table. The other maps
                                    // hold the same object under their old keys, so those keys now
                                    // return the new codes. No new keys are added for the new BL,
                                    // LDD or LDraw values.
                                    ColorMappingInfo existedMappingInfo = m_colorMappingMapFromStudio[studioColorCode];
                                    if (m_ldrawColorTableByCode.ContainsKey(ldrawColorCode))
                                    {
                                        existedMappingInfo.blColorId = mappingInfo.blColorId;
                                        existedMappingInfo.blColorName = mappingInfo.blColorName;
                                        existedMappingInfo.lddColorCode = mappingInfo.lddColorCode;
                                        existedMappingInfo.lddColorName = mappingInfo.lddColorName;
                                        existedMappingInfo.ldrawColorCode = mappingInfo.ldrawColorCode;
                                        existedMappingInfo.ldrawColorName = mappingInfo.ldrawColorName;
                                    }
                                }
                                else
                                {
                                    // A studio code not seen before is added only to the Studio
                                    // map; the LDraw, BL and LDD maps get nothing from this row.
                                    m_colorMappingMapFromStudio[studioColorCode] = mappingInfo;
                                }
                                // Only RGB, alpha and the column 13 and 14 values of an existing
                                // color change; its name, category, group index and palette
                                // visibility stay as loaded.
                                if (m_ldrawColorTableByCode.ContainsKey(ldrawColorCode))
                                {
                                    // Overriden from official definition, only can change RGBA and CMYK
                                    StudioColor overriddedColor = m_ldrawColorTableByCode[ldrawColorCode];
                                    overriddedColor.SetRGBByHexString(RGBValue);
                                    overriddedColor.Alpha = alpha;

                                    if (!string.IsNullOrEmpty(haveLegacyName))
                                    {
                                        overriddedColor.SetRGBByHexString(haveLegacyName, true);
                                    }
                                    if (!string.IsNullOrEmpty(haveCategoryNickName))
                                    {
                                        overriddedColor.SetCMYKByString(haveCategoryNickName);
                                    }
                                }
                                // Only LDraw codes already in the table are updated, so a cached
                                // row cannot add a new Unity color. The new value is taken from
                                // this row's StudioColor.
                                if (m_colorTableByCode.ContainsKey(ldrawColorCode))
                                {
                                    // Overriden from official definition, only can change RGBA
                                    m_colorTableByCode[studioColor.LDrawColorCode] = new UnityEngine.Color(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2], studioColor.Alpha);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.Log(ex);
                            Debug.Log(item);
                        }
                    }
                }
            }
        
            // Rows that fail inside the loop are logged individually; this line is reached even if
            // some rows were skipped.
            return true;
        }
        catch (Exception ex)
        {
            // Errors such as an unreadable cached file end the pass here; colors overridden before
            // the error keep their new values.
            Debug.LogException(ex);
            return true;
        }
    }

    /// <summary>
    /// Load settings in (Studio folder/data/CustomColors/CustomColorDefinition.txt)
    /// </summary>
    private void LoadDefinitionFromCustomColorDefinitionPath()
    {
        // The user directory is seeded only when it does not exist: it is created, and every file
        // in the app folder's data/CustomColors is copied into it. If a copy fails partway, the
        // directory already exists, so later runs do not seed it again.
        if(!Directory.Exists(CustomColorPath))
        {
            string customColorPath = CustomColorPath;
            try
            {
                Directory.CreateDirectory(customColorPath);
                foreach (string file in Directory.GetFiles(StudioAppFolderPath + "/data/CustomColors/"))
                {
                    string test = Path.Combine(customColorPath, Path.GetFileName(file));
                    // File.Copy without overwrite throws if the target exists; the exception is
                    // logged and the remaining files are not copied.
                    File.Copy(file, test);
                }
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }

        }
        
        // This check runs after seeding, so on a first run it reads the copy of
        // CustomColorDefinition.txt if the app folder provided one.
        if (_fileSystemService.FileExists(CustomColorDefinitionPath))
        {
            var lines = _fileSystemService.ReadAllLines(CustomColorDefinitionPath);
            int studioColorCode, blColorID, ldrawColorCode, colorGroupIndex, lddColorCode;
            string colorName, blColorName, ldrawColorName, RGBValue, categoryName, lddColorName;
            float alpha;
            string haveLegacyName = "";
            string haveCategoryNickName = "";
            string customCategoryPath = "";

            for (int i = 1; i < lines.Length; ++i)
            {
                haveLegacyName = "";
                haveCategoryNickName = "";
                // All three optional-column values are reset for every row, for the same reason as
                // in the bundled pass.
                customCategoryPath = "";

                string item = lines[i].Trim();

                if (!string.IsNullOrEmpty(item))
                {
                    string[] columnData = item.Split('\t');
                    try
                    {
                        // Studio and LDraw codes from this file are shifted by 500000; for
                        // example, custom code 12 becomes 500012. A custom code of -3 becomes
                        // 499997, which is not negative and so shows on the palette; only codes
                        // below -500000 stay hidden. BL ids and LDD codes are not shifted.
                        studioColorCode = int.Parse(columnData[0]) + 500000;
                        if (string.IsNullOrEmpty(columnData[1]))
                            blColorID = 0;
                        else
                            blColorID = int.Parse(columnData[1]);
                        ldrawColorCode = int.Parse(columnData[2]) + 500000;
                        if (!string.IsNullOrEmpty(columnData[3]))
                            lddColorCode = int.Parse(columnData[3]);
                        else
                            lddColorCode = 0;
                        colorName = columnData[4];
                        blColorName = columnData[5];
                        ldrawColorName = columnData[6];
                        lddColorName = columnData[7];
                        RGBValue = columnData[8];
                        alpha = float.Parse(columnData[9], CultureInfo.InvariantCulture);
                        categoryName = columnData[10];
                        colorGroupIndex = int.Parse(columnData[11]);
                        string flags = columnData[12].ToLower();
                        if (columnData.Length > 13)
                        {
                            haveLegacyName = columnData[13].ToLower();
                        }
                        if (columnData.Length > 14)
                        {
                            haveCategoryNickName = columnData[14].ToLower();
                        }
                        // Column 15 is kept with its original case, unlike columns 12 to 14, and
                        // is stored in CategoryNickName.
                        if(columnData.Length > 15)
                        {
                            customCategoryPath = columnData[15];
                        }

                        ColorMappingInfo mappingInfo = new ColorMappingInfo();
                        mappingInfo.blColorId = blColorID;
                        mappingInfo.blColorName = blColorName;
                        mappingInfo.ldrawColorCode = ldrawColorCode;
                        mappingInfo.ldrawColorName = ldrawColorName;
                        mappingInfo.lddColorCode = lddColorCode;
                        mappingInfo.lddColorName = lddColorName;

                        StudioColor studioColor = new StudioColor();
                        studioColor.ColorCode = studioColorCode;
                        studioColor.BLColorID = blColorID;
                        studioColor.LDrawColorCode = ldrawColorCode;
                        studioColor.LDDColorCode = lddColorCode;
                        studioColor.ColorName = colorName;
                        studioColor.SetRGBByHexString(RGBValue);
                        studioColor.Alpha = alpha;
                        studioColor.CategoryName = categoryName;

                        studioColor.ColorType = ColorUtils.GetColorTypeFromCategoryName(categoryName);
                        studioColor.ColorGroupIndex = colorGroupIndex;
                        if (!string.IsNullOrEmpty(haveLegacyName))
                        {
                            studioColor.SetRGBByHexString(haveLegacyName, true);
                        }

                        if (!string.IsNullOrEmpty(haveCategoryNickName))
                        {
                            studioColor.SetCMYKByString(haveCategoryNickName);
                        }

                        if (ColorUtils.GetColorTypeFromCategoryName(categoryName) == ColorType.Unknown)
                            continue;

                        // Set these show on color palette
                        if (studioColorCode >= 0)
                        {
                            studioColor.IsShowOnColorPalette = true;
                        }
                        else
                        {
                            // These studio colors shouldn't show on color palette
                            studioColor.IsShowOnColorPalette = false;
                        }

                        studioColor.CategoryNickName = customCategoryPath;
                        // Every color from this file is marked custom, whatever its flags.
                        studioColor.IsCustomColor = true;

                        // Unlike the bundled pass, every insert here checks ContainsKey first. The
                        // first entry wins, and a duplicate is skipped quietly instead of
                        // throwing, so a custom row cannot replace a bundled BL or LDD mapping
                        // with the same unshifted id. An "o" row adds BL id 0 if no entry holds
                        // that key yet.
                        if (flags.Equals("o"))
                        {
                            if (!m_colorMappingMapFromLDraw.ContainsKey(ldrawColorCode))
                            {
                                m_colorMappingMapFromLDraw.Add(ldrawColorCode, mappingInfo);
                            }

                            if (!m_colorMappingMapFromBL.ContainsKey(blColorID))
                            {
                                m_colorMappingMapFromBL.Add(blColorID, mappingInfo);
                            }

                            if (lddColorCode != 0 && !m_colorMappingMapFromLDD.ContainsKey(lddColorCode))
                            {
                                m_colorMappingMapFromLDD.Add(lddColorCode, mappingInfo);
                            }

                            if (!m_colorMappingMapFromStudio.ContainsKey(studioColorCode))
                            {
                                m_colorMappingMapFromStudio.Add(studioColorCode, mappingInfo);
                            }

                            if (!m_ldrawColorTableByCode.ContainsKey(studioColor.LDrawColorCode))
                            {
                                m_ldrawColorTableByCode.Add(studioColor.LDrawColorCode, studioColor);
                            }
                            if (!m_colorTableByCode.ContainsKey(studioColor.LDrawColorCode))
                            {
                                m_colorTableByCode.Add(studioColor.LDrawColorCode, 
                                    new UnityEngine.Color(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2], studioColor.Alpha));
                            }

                        }
                        else
                        {
                            // Flag tokens have the same meaning as in the bundled pass; only the
                            // duplicate handling differs.
                            string[] flagValues = flags.Split(',');
                            bool isFromLEGO = false;
                            bool isFromBL = false;
                            bool isToLEGO = false;
                            bool istoBL = false;
                            bool isIgnore = false;

                            foreach (string value in flagValues)
                            {
                                if (value == "from_lego")
                                    isFromLEGO = true;
                                if (value == "from_bl")
                                    isFromBL = true;
                                if (value == "to_lego")
                                    isToLEGO = true;
                                if (value == "to_bl")
                                    istoBL = true;
                                if (value == "ignore")
                                    isIgnore = true;
                            }

                            if (studioColor.IsShowOnColorPalette)
                            {
                                studioColor.IsShowOnColorPalette = !isIgnore;
                            }

                            // As in the bundled pass, from_lego and from_bl rows add no color and
                            // no LDraw or Studio mapping.
                            if (!isFromLEGO && !isFromBL)
                            {
                                if (!m_colorMappingMapFromLDraw.ContainsKey(ldrawColorCode))
                                {
                                    m_colorMappingMapFromLDraw.Add(ldrawColorCode, mappingInfo);
                                }

                                if (!m_colorMappingMapFromStudio.ContainsKey(studioColorCode))
                                {
                                    m_colorMappingMapFromStudio.Add(studioColorCode, mappingInfo);
                                }

                                if (!m_ldrawColorTableByCode.ContainsKey(studioColor.LDrawColorCode))
                                {
                                    m_ldrawColorTableByCode.Add(studioColor.LDrawColorCode, studioColor);
                                }
                                if (!m_colorTableByCode.ContainsKey(studioColor.LDrawColorCode))
                                {
                                    m_colorTableByCode.Add(studioColor.LDrawColorCode,
                                        new UnityEngine.Color(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2], studioColor.Alpha));
                                }
                            }

                            // An unshifted BL id that is already mapped, for example by a bundled
                            // row, keeps its existing mapping.
                            if (blColorID != 0 && !istoBL)
                            {
                                if (!m_colorMappingMapFromBL.ContainsKey(blColorID))
                                {
                                    m_colorMappingMapFromBL.Add(blColorID, mappingInfo);
                                }
                            }

                            if (lddColorCode != 0 && !isToLEGO)
                            {
                                if (!m_colorMappingMapFromLDD.ContainsKey(lddColorCode))
                                {
                                    m_colorMappingMapFromLDD.Add(lddColorCode, mappingInfo);
                                }
                            }
                        }

                        
                    }
                    catch (Exception ex)
                    {
                        // Any parse or indexing failure drops only this row; later rows are still
                        // read.
                        Debug.Log(ex);
                        Debug.Log(item);
                    }
                }
            }
        }
    }
}
