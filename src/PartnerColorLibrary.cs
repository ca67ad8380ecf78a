using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Newtonsoft.Json;
using Path = System.IO.Path;
using Studio.DataModel.Info;
using Studio.Presentation.Map;
using Zenject;
using UnityEngine;
using Script.Supports;

/// <summary>
/// Color library for workspace used with partner APIs.
/// </summary>
public class PartnerColorLibrary : BaseColorLibrary, IInitializable
{
    /// <summary>
    /// Folder under the studio app folder that holds both built-in definition files.
    /// </summary>
    private const string DataFolder = "data";

    /// <summary>
    /// Name of json file (relative to studio folder) to load color definitions from.
    /// </summary>
    private const string OfficialColorDefinitionFile = "OfficialColorDefinition.json";

    /// <summary>
    /// Name of file (relative to studio folder) to load color mapping data from.
    /// </summary>
    private const string StudioColorDefinitionFile = "StudioColorDefinition.txt";

    private readonly string StudioAppFolderPath;
    private readonly IFileSystemService _fileSystemService;

    private readonly List<ColorMappingInfo> _colorMapping = new();
    private readonly Dictionary<int, int> _groupLookup = new();

    [Inject]
    public PartnerColorLibrary(StudioPath.AppDirectory studioAppDirectoryPath,
        StudioPath.CachedApplicationDataDirectory cachedApplicationDataDirectory, IFileSystemService fileSystemService)
    {
        StudioAppFolderPath = studioAppDirectoryPath.Path;
        // The cached path reuses the official JSON file name, but under the cached application
        // data folder rather than the app folder.
        CachedCustomColorDefinitionFilePath = Path.Combine(cachedApplicationDataDirectory.Path, OfficialColorDefinitionFile);
        _fileSystemService = fileSystemService;
        // The static instance is set on construction, so whichever library is constructed last
        // becomes IColorLibrary.Instance.
        IColorLibrary.Instance = this;
    }

    public void Initialize()
    {
        // Definitions must be loaded first because GenerateColorFamily is called only after the
        // tables are filled.
        LoadOfficialColorDefinition();
        GenerateColorFamily();
    }

    private void LoadOfficialColorDefinition()
    {
        // IsLoaded is set before any early return, so a missing, empty or incomplete JSON file
        // still counts as loaded, with empty tables.
        IsLoaded = true;
        // Only the LDraw table is cleared here; m_colorTableByCode keeps any earlier entries, and
        // TryAdd below will not replace them.
        m_ldrawColorTableByCode.Clear();

        var filePath = Path.Combine(StudioAppFolderPath, DataFolder, OfficialColorDefinitionFile);
        if (!_fileSystemService.FileExists(filePath))
            return;

        string jsonText = _fileSystemService.ReadAllText(filePath);
        if (string.IsNullOrEmpty(jsonText))
            return;

        // Parse throws on malformed JSON, and nothing here catches it, so the exception leaves
        // Initialize.
        var json = JObject.Parse(jsonText);
        var response = json["response"];
        if (response == null)
            return;

        var items = response["items"];
        if (items == null)
            return;

        // Get color codes, names and rgba values from file.
        List<PartnerColor> partnerColors = new List<PartnerColor>();
        foreach (var item in items)
        {
            var color = item.ToObject<PartnerColor>();
            partnerColors.Add(color);

            // isActive will (usually) be false for legacy colors. Try to identify these.
            // Note: legacy color families follow a naming convention of [Family Name [(YYYY - ]YYYY]].
            //       (Also worth noting is that they're all at the end of the full color list.)
            // Note: Some inactive colors are legacy colors that don't follow naming convention.)
            // Note: There isn't a chrome violet, so that's one legacy color family that stands out.
            color.isActive = color.inPortfolio && !color.name.Contains("legacy", StringComparison.OrdinalIgnoreCase);
        }

        // Mappings must exist before the loop below, which looks each partner color up by its
        // colorId.
        LoadMappingData(partnerColors);

        foreach (var color in partnerColors)
        {
            // The fallback in LoadMappingData adds an LDD entry for every partner colorId, so this
            // lookup finds a mapping for each color.
            if (m_colorMappingMapFromLDD.TryGetValue(color.colorId, out var mapping))
            {
                var studioColor = new StudioColor
                {
                    ColorCode = mapping.studioColorCode,
                    BLColorID = mapping.blColorId,
                    LDrawColorCode = mapping.ldrawColorCode,
                    LDDColorCode = mapping.lddColorCode,
                    ColorName = color.name,
                    IsCustomColor = !color.isActive
                };

                // Partner color rgba values are all 0-255.
                studioColor.SetRGBByFloatArray(new[] { color.rgba.r / 255f, color.rgba.g / 255f, color.rgba.b / 255f});
                // Built from the normalised 0-1 values, so an rgba.r of 255 becomes 1.0 and 128
                // becomes about 0.502.
                studioColor.RGBColor = new RGBColor(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2]);
                studioColor.Alpha = color.rgba.a / 255f;
                studioColor.IsShowOnColorPalette = true;
                
                // An unrecognised materialType throws, which stops loading every color that comes
                // after it.
                studioColor.CategoryName = PartnerMaterialTypeToCategoryName(color.materialType);
                studioColor.ColorType = ColorUtils.GetColorTypeFromCategoryName(studioColor.CategoryName);
                // The group comes from the mapping file when the LDD code is listed there;
                // otherwise the hue classification below supplies it.
                studioColor.ColorGroupIndex = ColorGroupIndexLookup(studioColor);

                // Setup LDraw and normal tables.
                m_ldrawColorTableByCode.TryAdd(studioColor.LDrawColorCode, studioColor);
                // TryAdd keeps the first color for a given LDraw code, so a later duplicate is
                // dropped from both tables.
                m_colorTableByCode.TryAdd(studioColor.LDrawColorCode, new(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2], studioColor.Alpha));
            }
        }
    }

    private void LoadMappingData(List<PartnerColor> partnerColors)
    {
        // Everything is reset so a repeated load never mixes old and new mappings.
        _colorMapping.Clear();
        _groupLookup.Clear();

        m_colorMappingMapFromLDD = new Dictionary<int, ColorMappingInfo>();
        m_colorMappingMapFromBL = new Dictionary<int, ColorMappingInfo>();
        m_colorMappingMapFromLDraw = new Dictionary<int, ColorMappingInfo>();
        m_colorMappingMapFromStudio = new Dictionary<int, ColorMappingInfo>();

        var filePath = Path.Combine(StudioAppFolderPath, DataFolder, StudioColorDefinitionFile);
        if (!_fileSystemService.FileExists(filePath))
            return;

        var lines = _fileSystemService.ReadAllLines(filePath);
        for (var i = 1; i < lines.Length; i++) // Start at 1 to skip header.
        {
            if (ParseMapFileLine(lines, i, out var mapping, out var colorGroup))
            {
                _colorMapping.Add(mapping);
                // Only the first group seen for an LDD code is kept.
                _groupLookup.TryAdd(mapping.lddColorCode, colorGroup);
            }
        }

        foreach (var color in partnerColors)
            if (m_colorMappingMapFromLDD.TryGetValue(color.colorId, out var mapping))
                mapping.lddColorName = color.name;

        foreach (var mapping in _colorMapping)
        {
            // With TryAdd, the first mapping row wins for each code in every lookup.
            m_colorMappingMapFromLDD.TryAdd(mapping.lddColorCode, mapping);
            m_colorMappingMapFromBL.TryAdd(mapping.blColorId, mapping);
            m_colorMappingMapFromLDraw.TryAdd(mapping.ldrawColorCode, mapping);
            m_colorMappingMapFromStudio.TryAdd(mapping.studioColorCode, mapping);
        }

        // Fallback: Generate missing mappings from partner colors.
        foreach (var color in partnerColors)
        {
            if (m_colorMappingMapFromLDD.ContainsKey(color.colorId))
                continue;

            // Each generated mapping takes the current StudioColor.CustomColor value and then
            // decrements that shared counter, so every fallback gets a distinct LDraw code.
            var mapping = new ColorMappingInfo()
            {
                ldrawColorCode = StudioColor.CustomColor--,
                lddColorCode = color.colorId,
                ldrawColorName = color.name, // Need something to group by name when looking for custom duplicates.
                lddColorName = color.name
            };

            // Generated mappings go only into the LDD and LDraw maps, because they have no BL or
            // studio code.
            m_colorMappingMapFromLDD.TryAdd(mapping.lddColorCode, mapping);
            m_colorMappingMapFromLDraw.TryAdd(mapping.ldrawColorCode, mapping);
        }
    }

    /// <summary>
    /// Fields are indexed by tab position: 0 studio, 1 BL, 2 LDraw, 3 LDD, 4-7 names and 11 group.
    /// A line with fewer than 12 fields, or a non-numeric code, throws, and nothing catches it.
    /// </summary>
    private bool ParseMapFileLine(string[] lines, int i, out ColorMappingInfo mappingInfo, out int colorGroup)
    {
        mappingInfo = null;
        colorGroup = -1;

        // For StudioColorDefinition.txt files, based on LDCfgalt.ldr format:
        // 0 !COLOUR StudioCode	BlCode	LDCode	LDDCode	StudioName	BLName	LDName	LDDName	SortName Alpha  BlickedColor ColorGroupIndex   Custom? RGBValue CMYKValue
        // 0 !COLOUR 001		2571 	1			Electric_Blue	Blue		Blue		Electric_Blue	Blue		1				Blue Metallic			100	B4CDFF		
        // 0 !COLOUR 022		2566 	5			Dark_Purple		Purple		Magenta		Dark_Purple		Purple		5				Violet Metallic			100	8320B0		
        // 0 !COLOUR -111		0 		5			Dark_Purple		Purple		Magenta		Dark_Purple		Purple		5				Violet Metallic			100			7,48,83,21,0		
        // 0 !COLOUR -1	
        // Lines are tab separated since some field values contain spaces.
        var line = lines[i];

        if (string.IsNullOrEmpty(line))
            return false;

        var p = line.Split('\t');

        // Rows with no LDD code are skipped, because this library is keyed by the partner's
        // LDD-style colorId.
        if (string.IsNullOrEmpty(p[3]))
            return false;

        colorGroup = int.Parse(p[11]);
        mappingInfo = new ColorMappingInfo
        {
            studioColorCode = int.Parse(p[0]),
            blColorId = string.IsNullOrEmpty(p[1]) ? 0 : int.Parse(p[1]),
            ldrawColorCode = int.Parse(p[2]),
            lddColorCode = int.Parse(p[3]),
            studioColorName = p[4],
            blColorName = p[5],
            ldrawColorName = p[6],
            lddColorName = p[7]
        };

        return true;
    }

    public override bool LoadCustomColorDefinitionFromUserLocalPaths()
    {
        // This variant loads no user custom colors and still reports success.
        return true;
    }

    private string PartnerMaterialTypeToCategoryName(string materialType)
    {
        // Each partner material type maps to one of the studio category names; matching ignores
        // case.
        return materialType.ToLowerInvariant() switch
        {
            "standard" => "Solid Colors",
            "transparent" => "Transparent Colors",
            "glitter" => "Glitter Colors",
            "metallic" => "Metallic Colors",
            "illumination" => "Milky Colors",
            "lacquered" => "Chrome Colors",
            "opalescent" => "Pearl Colors",
            _ => throw new Exception($"Unknown material type: {materialType}")
        };
    }

    private int ColorGroupIndexLookup(StudioColor color)
    {
        // Groups taken from the mapping file take precedence over the hue estimate.
        if (_groupLookup.TryGetValue(color.LDDColorCode, out var colorGroup))
            return colorGroup;

        // Colors not mapped to LDD will not have direct info available.
        // Will need to analyze the color for classification.
        // (Name-analysis works as well, but assumes the LDD name is correct.)
        Color.RGBToHSV(new Color(color.RGBValue[0], color.RGBValue[1], color.RGBValue[2]),
            out float h, out float s, out float v);
        
        // Low saturation or low brightness (greys, black, near-white) gets no group, shown as -1.
        if (s < 0.2f || v < 0.2f)
            return -1;

        // Hue runs from 0 to 1 and red wraps around both ends, so h = 0.95 also gives group 1.
        if (h is < 0.04f or >= 0.92f)
            return 1;
        
        // Worked bands: pure yellow has h ≈ 0.167, which gives 8; green 0.333 gives 12; cyan 0.5
        // gives 17; blue 0.667 falls through to 20.
        if (h < 0.11f)
            return 5;

        if (h < 0.19f)
            return 8;

        if (h < 0.42f)
            return 12;

        if (h < 0.58f)
            return 17;

        return 20;
    }
}
