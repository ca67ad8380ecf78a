/*
 * Holds the InstructionMaker scene's settings in memory and persists each one through the base
 * class's player-preference helpers, under a key equal to an enum member name. The constructor
 * loads every value with a default. Each property setter writes its value back when it is
 * assigned, and flush rewrites all of them at once. Custom layouts and custom styles are each kept
 * in two places: an id-to-name map stored as a tab-and-newline string in preferences, and one XML
 * file per id under the application data directory. Loading keeps a map entry only when its file
 * exists, and for styles it also adopts style files that the map does not list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// Contains all preference related information for the InstructionMaker scene.
/// </summary>
public class InstructionMakerPref : KeyValuePreferences
{
    public delegate void VoidDelegate();

    /// <summary>
    /// Members become preference keys through ToString, so renaming a member makes previously
    /// stored values unreachable and their defaults apply again.
    /// </summary>
    private enum InstructionMakerPrefType
    {
        AutoFillOnTemplateChange,
        SaveCompPositionWithCustomLayout,
        CustomLayoutIdToName,
        CustomStyleIdToName,
        DefaultLengthUnit,
        PageSetupPaperType,
        PageSetupOrientation,
        PageSetupCustomSize,
        PageSetupCustomSizeUnit,
        PageSetupMargins,
        PageSetupMarginsUnit,
        ExportFormat,
        ExportFormatTransBg,
        ExportSize,
        ExportDir,
        AddFlipSymbolUponChangingOrientation,
        StepEditorPartListSortBy,
    }
        
    private bool m_isAutoFillOnTemplateChange;
    private bool m_isSaveCompPositionWithCustomLayout;
    /// <summary>
    /// Keys are layout ids and values are names, which IsExistCustomLayoutName checks when
    /// generating or loading names. It is kept alongside m_customLayoutDataList, but the stored
    /// preference string is built from that list rather than from this map.
    /// </summary>
    private Dictionary<string, string> m_customLayoutIdToName = new Dictionary<string, string>();
    private List<Ins_CustomLayoutData> m_customLayoutDataList = new List<Ins_CustomLayoutData>();
    /// <summary>
    /// Maps style id to display name. LoadCustomStyleNames seeds it with the default style, and
    /// that entry is left out when the map is written to preferences.
    /// </summary>
    private Dictionary<string, string> m_customStyleIdToName = new Dictionary<string, string>();
    private Ins_PageSetupData.PaperT m_pageSetupPaperType;
    private Ins_StyleHelper.LengthUnitT m_defaultLengthUnit;
    private bool m_pageSetupIsPortrait;
    private Vector2 m_pageSetupCustomSize;
    private Ins_StyleHelper.LengthUnitT m_pageSetupCustomSizeUnit;
    private Vector4 m_pageSetupMargins;
    private Ins_StyleHelper.LengthUnitT m_pageSetupMarginsUnit;
    /// <summary>
    /// The constructor overwrites this initial true with the stored value, which defaults to false
    /// when nothing is stored.
    /// </summary>
    private bool m_isAddFlipSymbolUponChangingOrientation = true;
    private string m_exportFormat;
    private bool m_exportFormatIsTransBg;
    private int m_exportSize;
    private string m_exportDir;

    private const string k_CustomLayoutPathName = "Instruction/CustomLayout/";
    /// <summary>
    /// Directory holding one XML file per custom layout, named by the layout id with no extension.
    /// </summary>
    private readonly string _customLayoutFullPath;

    private const string k_CustomStylePathName = "Instruction/CustomStyle/";
    /// <summary>
    /// Custom styles use the same scheme, and each style's image assets live in a directory derived
    /// from its file path by Ins_StyleData.GetExternalStyleImageDirectory.
    /// </summary>
    private readonly string _customStyleFullPath;

    // which sort button has been clicked on the per-step part list UI
    private int _stepEditorPartListSortBy;
    /// <summary>
    /// Raised only by the StepEditorPartListSortBy setter, after the new value has been stored, and
    /// not when the same value is assigned again.
    /// </summary>
    public VoidDelegate onStepEditorPartListSortBy;
    public InstructionMakerPref() : base("InstructionMaker")
    {
        // Both directories are fixed here, before LoadCustomLayouts and LoadCustomStyleNames below
        // use them to find files, so this order must be kept.
        _customLayoutFullPath = Path.Combine(Studio.Application.Configuration.Path.StudioPath.CachedApplicationDataDirectory.Instance.Path, k_CustomLayoutPathName);
        _customStyleFullPath = Path.Combine(Studio.Application.Configuration.Path.StudioPath.CachedApplicationDataDirectory.Instance.Path, k_CustomStylePathName);
        
#region PlayerPref Values
        m_isAutoFillOnTemplateChange = GetPlayerPrefBool(InstructionMakerPrefType.AutoFillOnTemplateChange.ToString(), true);
        m_isSaveCompPositionWithCustomLayout = GetPlayerPrefBool(InstructionMakerPrefType.SaveCompPositionWithCustomLayout.ToString(), false);
        LoadCustomLayouts(GetPlayerPrefString(InstructionMakerPrefType.CustomLayoutIdToName.ToString(), ""));
        LoadCustomStyleNames(GetPlayerPrefString(InstructionMakerPrefType.CustomStyleIdToName.ToString(), ""));
        m_pageSetupPaperType = (Ins_PageSetupData.PaperT)GetPlayerPrefInt(InstructionMakerPrefType.PageSetupPaperType.ToString(), 
            (int)Ins_PageSetupData.PaperT.Letter);
        m_defaultLengthUnit = (Ins_StyleHelper.LengthUnitT)GetPlayerPrefInt(InstructionMakerPrefType.DefaultLengthUnit.ToString(), (int)Ins_StyleHelper.LengthUnitT.Inches);
        m_pageSetupIsPortrait = GetPlayerPrefBool(InstructionMakerPrefType.PageSetupOrientation.ToString(), false);

        // The custom size is stored as "width height". An unset or malformed value does not split
        // into exactly two parts, so the A4 size from the millimeter table is used, matching the
        // Millimeters default of the unit read below.
        string[] strarr = GetPlayerPrefString(InstructionMakerPrefType.PageSetupCustomSize.ToString(), "").Split(' ');
        if (strarr.Length == 2)
        {
            m_pageSetupCustomSize = new Vector2(float.Parse(strarr[0]), float.Parse(strarr[1]));
        }
        else
        {
            m_pageSetupCustomSize = Ins_PageSetupData.PaperSizeTable_mm[Ins_PageSetupData.PaperT.A4];
        }
            
        m_pageSetupCustomSizeUnit = (Ins_StyleHelper.LengthUnitT)GetPlayerPrefInt(InstructionMakerPrefType.PageSetupCustomSizeUnit.ToString(), (int)Ins_StyleHelper.LengthUnitT.Millimeters);
        
        // Margins use the same space-separated format with four parts in x, y, z, w order, as
        // written by flush and the PageSetupMargins setter. Anything else falls back to zero
        // margins.
        strarr = GetPlayerPrefString(InstructionMakerPrefType.PageSetupMargins.ToString(), "").Split(' ');
        if (strarr.Length == 4)
        {
            m_pageSetupMargins = new Vector4(float.Parse(strarr[0]), float.Parse(strarr[1]), float.Parse(strarr[2]), float.Parse(strarr[3]));
        }
        else
        {
            m_pageSetupMargins = Vector4.zero;
        }
        m_pageSetupMarginsUnit = (Ins_StyleHelper.LengthUnitT)GetPlayerPrefInt(InstructionMakerPrefType.PageSetupMarginsUnit.ToString(), (int)Ins_StyleHelper.LengthUnitT.Inches);
        
        m_exportFormat = GetPlayerPrefString(InstructionMakerPrefType.ExportFormat.ToString(), "pdf");
        m_exportFormatIsTransBg = GetPlayerPrefBool(InstructionMakerPrefType.ExportFormatTransBg.ToString(), false);
        // MaxExportSizeForCurrentPaperSize returns this stored value when no instruction document
        // is current.
        m_exportSize = GetPlayerPrefInt(InstructionMakerPrefType.ExportSize.ToString(), 1);
        m_exportDir = GetPlayerPrefString(InstructionMakerPrefType.ExportDir.ToString(), "");

        m_isAddFlipSymbolUponChangingOrientation = GetPlayerPrefBool(InstructionMakerPrefType.AddFlipSymbolUponChangingOrientation.ToString(), false);
        
        _stepEditorPartListSortBy = GetPlayerPrefInt(InstructionMakerPrefType.StepEditorPartListSortBy.ToString(), 0);
#endregion        
    }
    
    /// <summary>
    /// Rewrites every in-memory value under its key, whether or not it changed, using the same
    /// string formats the constructor parses, so a later load restores the current state.
    /// </summary>
    public void flush()
    {
        SetPlayerPrefBool(InstructionMakerPrefType.AutoFillOnTemplateChange.ToString(), m_isAutoFillOnTemplateChange);
        SetPlayerPrefBool(InstructionMakerPrefType.SaveCompPositionWithCustomLayout.ToString(), m_isSaveCompPositionWithCustomLayout);
        SetPlayerPrefString(InstructionMakerPrefType.CustomLayoutIdToName.ToString(), ToStringCustomLayoutIdToNameMap());
        SetPlayerPrefString(InstructionMakerPrefType.CustomStyleIdToName.ToString(), ToStringCustomStyleIdToNameMap());
        SetPlayerPrefInt(InstructionMakerPrefType.PageSetupPaperType.ToString(), (int)m_pageSetupPaperType);
        SetPlayerPrefInt(InstructionMakerPrefType.DefaultLengthUnit.ToString(), (int)m_defaultLengthUnit);
        SetPlayerPrefBool(InstructionMakerPrefType.PageSetupOrientation.ToString(), IsPagePortrait);
        // The "{0} {1}" format must stay in step with the two-part split in the constructor, and
        // the margin format below with the four-part split.
        SetPlayerPrefString(InstructionMakerPrefType.PageSetupCustomSize.ToString(), string.Format("{0} {1}", m_pageSetupCustomSize.x, m_pageSetupCustomSize.y));
        SetPlayerPrefInt(InstructionMakerPrefType.PageSetupCustomSizeUnit.ToString(), (int)m_pageSetupCustomSizeUnit);
        SetPlayerPrefString(InstructionMakerPrefType.PageSetupMargins.ToString(), string.Format("{0} {1} {2} {3}", m_pageSetupMargins.x, m_pageSetupMargins.y, m_pageSetupMargins.z, m_pageSetupMargins.w));
        SetPlayerPrefInt(InstructionMakerPrefType.PageSetupMarginsUnit.ToString(), (int)m_pageSetupMarginsUnit);
        SetPlayerPrefString(InstructionMakerPrefType.ExportFormat.ToString(), m_exportFormat);
        SetPlayerPrefBool(InstructionMakerPrefType.ExportFormatTransBg.ToString(), m_exportFormatIsTransBg);
        SetPlayerPrefInt(InstructionMakerPrefType.ExportSize.ToString(), m_exportSize);
        SetPlayerPrefString(InstructionMakerPrefType.ExportDir.ToString(), m_exportDir);
        SetPlayerPrefBool(InstructionMakerPrefType.AddFlipSymbolUponChangingOrientation.ToString(), m_isAddFlipSymbolUponChangingOrientation);
        SetPlayerPrefInt(InstructionMakerPrefType.StepEditorPartListSortBy.ToString(), _stepEditorPartListSortBy);
    }
    
#region Auto Fill
    public bool IsAutoFillOnTemplateChange
    {
        get { return m_isAutoFillOnTemplateChange; }
        set
        {
            // Assigning the current value returns early and writes nothing. Every setter below
            // follows this pattern except PageSetupCustomSize and PageSetupMargins.
            if(m_isAutoFillOnTemplateChange == value) return;
            m_isAutoFillOnTemplateChange = value;
            
            SetPlayerPrefBool(InstructionMakerPrefType.AutoFillOnTemplateChange.ToString(), value);
        }
    }

    public bool IsSaveCompPositionWithCustomLayout
    {
        get { return m_isSaveCompPositionWithCustomLayout; }
        set
        {
            if(m_isSaveCompPositionWithCustomLayout == value) return;
            m_isSaveCompPositionWithCustomLayout = value;

            SetPlayerPrefBool(InstructionMakerPrefType.SaveCompPositionWithCustomLayout.ToString(), value);
        }
    }

    /// <summary>
    /// preference to automatically add flip symbols to steps
    /// if page is changed from landscape to portrait
    /// </summary>
    public bool IsAddFlipSymbolUponChangingOrientation
    {
        get { return m_isAddFlipSymbolUponChangingOrientation; }
        set
        {
            if(m_isAddFlipSymbolUponChangingOrientation == value) return;
            m_isAddFlipSymbolUponChangingOrientation = value;

            SetPlayerPrefBool(InstructionMakerPrefType.AddFlipSymbolUponChangingOrientation.ToString(), value);
        }
    }

    /// <summary>
    /// Holds which sort button was last chosen. The integer is stored as is, and is 0 when nothing
    /// is stored.
    /// </summary>
    public int StepEditorPartListSortBy
    {
        get { return _stepEditorPartListSortBy; }
        set
        {
            if (_stepEditorPartListSortBy == value) return;
            _stepEditorPartListSortBy = value;
            SetPlayerPrefInt(InstructionMakerPrefType.StepEditorPartListSortBy.ToString(), _stepEditorPartListSortBy);
            
            onStepEditorPartListSortBy?.Invoke();
        }
    }
#endregion

#region CustomLayout
    /// <summary>
    /// Returns the live list, so callers that change it directly bypass the preference string and
    /// layout files that AddCustomLayout and RemoveCustomLayout keep in step.
    /// </summary>
    public List<Ins_CustomLayoutData> CustomLayoutDataList
    {
        get { return m_customLayoutDataList; }
    }

    /// <summary>
    /// Returns the live map, which includes the default style entry added during loading.
    /// </summary>
    public Dictionary<string, string> CustomStyleIdToName
    {
        get { return m_customStyleIdToName; }
    }

    public Ins_PageSetupData.PaperT PageSetupPaperType
    {
        get { return m_pageSetupPaperType; }
        set
        {
            if(m_pageSetupPaperType == value) return;
            m_pageSetupPaperType = value;
            SetPlayerPrefInt(InstructionMakerPrefType.PageSetupPaperType.ToString(), (int)value);
        }
    }
    
    public Ins_StyleHelper.LengthUnitT DefaultLengthUnit
    {
        get { return m_defaultLengthUnit; }
        set
        {
            if(m_defaultLengthUnit == value) return;
            m_defaultLengthUnit = value;
            SetPlayerPrefInt(InstructionMakerPrefType.DefaultLengthUnit.ToString(), (int)value);
        }
    }

    public bool IsPagePortrait
    {
        get { return m_pageSetupIsPortrait; }
        set
        {
            if (m_pageSetupIsPortrait == value) return;
            m_pageSetupIsPortrait = value;
            SetPlayerPrefBool(InstructionMakerPrefType.PageSetupOrientation.ToString(), value);
        }
    }
    
    public Vector2 PageSetupCustomSize
    {
        get { return m_pageSetupCustomSize; }
        set
        {
            // Unlike most setters, this writes to preferences on every assignment, including an
            // unchanged value.
            m_pageSetupCustomSize = value;
            SetPlayerPrefString(InstructionMakerPrefType.PageSetupCustomSize.ToString(), string.Format("{0} {1}", value.x, value.y));
        }
    }

    public Vector4 PageSetupMargins
    {
        get { return m_pageSetupMargins; }
        set
        {
            m_pageSetupMargins = value;
            SetPlayerPrefString(InstructionMakerPrefType.PageSetupMargins.ToString(), string.Format("{0} {1} {2} {3}", value.x, value.y, value.z, value.w));
        }
    }

    public string ExportFormat
    {
        get { return m_exportFormat; }
        set
        {
            // Uses ordinal, case-sensitive string equality, so "PDF" and "pdf" count as different
            // values and both get stored.
            if(m_exportFormat.Equals(value)) return;
            m_exportFormat = value;
            SetPlayerPrefString(InstructionMakerPrefType.ExportFormat.ToString(), value);
        }
    }

    public bool ExportFormatIsTransBg
    {
        get { return m_exportFormatIsTransBg; }
        set
        {
            if (m_exportFormatIsTransBg == value) return;
            m_exportFormatIsTransBg = value;
            SetPlayerPrefBool(InstructionMakerPrefType.ExportFormatTransBg.ToString(), value);
        }
    }

    /// <summary>
    /// Maximum export size available for the current paper size.
    /// </summary>
    public int MaxExportSizeForCurrentPaperSize
    {
        get
        {
            // With no current instruction document there is no paper size to measure, so the
            // stored export size is returned unchanged.
            if (Ins_InsData.Current == null)
            {
                return m_exportSize;
            }
            else
            {
                // The pixel paper size is scaled by 8, and its longer side is compared with the
                // GPU's maximum texture size. With a limit of 16384, a longest side of 1000 px
                // gives 8000, which fits, so 4 is returned. A side of 2500 px gives 20000 and a
                // ratio of about 0.82, so 2. A side of 5000 px gives 40000 and a ratio of about
                // 0.41, so 1.
                Vector2 paperSizeNormalized = Ins_InsData.Current.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels) * 8f;
                float maxExportSize = Math.Max(paperSizeNormalized.x, paperSizeNormalized.y);
                var texSizeLimit = SystemInfo.maxTextureSize;
                if (maxExportSize > texSizeLimit)
                {
                    float ratio = texSizeLimit / maxExportSize;
                    if (ratio < 0.5f)
                    {
                        return 1;
                    }
                    else if (ratio < 1)
                    {
                        return 2;
                    }
                }
                // Reached when the scaled longer side fits within the texture limit.
                return 4;
            }
        }
    }

    public int ExportSize
    {
        get { return m_exportSize; }
        set
        {
            if (m_exportSize == value) return;
            m_exportSize = value;
            SetPlayerPrefInt(InstructionMakerPrefType.ExportSize.ToString(), value);
        }
    }

    public string ExportDir
    {
        get { return m_exportDir; }
        set
        {
            if(m_exportDir.Equals(value)) return;
            m_exportDir = value;
            SetPlayerPrefString(InstructionMakerPrefType.ExportDir.ToString(), value);
        }
    }
    
    /// <summary>
    /// Linear search by id in list order. It returns null when no layout matches, and
    /// RemoveCustomLayout then passes that null to List.Remove, which simply finds nothing.
    /// </summary>
    public Ins_CustomLayoutData GetCustomLayoutData(string id)
    {
        foreach (var layoutData in m_customLayoutDataList)
        {
            if (layoutData.id.Equals(id)) return layoutData;
        }
        return null;
    }
    
    /// <summary>
    /// Returns the id of the first layout whose name matches exactly, or an empty string when none
    /// does. In that case ReplaceCustomLayout's removal finds nothing to delete.
    /// </summary>
    public string GetCustomLayoutId(string name)
    {
        foreach (var layoutData in m_customLayoutDataList)
        {
            if(layoutData.name.Equals(name)) return layoutData.id;
        }

        return "";
    }
    
    /// <summary>
    /// Allocates a fresh id, updates the map and list, saves the map string, and only then writes
    /// the layout XML. An exception while writing the file reaches the caller after preferences
    /// already list the new id.
    /// </summary>
    public string AddCustomLayout(string name, List<Vector4> rectRefs)
    {
        string id = GetNewCustomLayoutId();
        Ins_CustomLayoutData customLayoutData = new Ins_CustomLayoutData(id, name, rectRefs);
        m_customLayoutIdToName.Add(id, name);
        m_customLayoutDataList.Add(customLayoutData);
        SetPlayerPrefString(InstructionMakerPrefType.CustomLayoutIdToName.ToString(), ToStringCustomLayoutIdToNameMap());
        WriteCustomLayoutToFile(customLayoutData);

        return id;
    }
    
    /// <summary>
    /// The id is removed from the map, the list and the preference string before the file is
    /// deleted. A failed delete is only logged, so the in-memory state and preferences stay
    /// updated.
    /// </summary>
    public void RemoveCustomLayout(string id)
    {
        m_customLayoutIdToName.Remove(id);
        m_customLayoutDataList.Remove(GetCustomLayoutData(id));
        SetPlayerPrefString(InstructionMakerPrefType.CustomLayoutIdToName.ToString(), ToStringCustomLayoutIdToNameMap());

        string custom_layout_file_path = Path.Combine(_customLayoutFullPath, id);

        if (File.Exists(custom_layout_file_path))
        {
            try
            {
                File.Delete(custom_layout_file_path);
            }
            catch (Exception exception)
            {
                Debug.LogError(exception);
            }
        }
    }
    
    /// <summary>
    /// The old id is not kept. The existing layout with this name, if any, is removed, and a new
    /// one is created and returned under a newly generated id.
    /// </summary>
    public string ReplaceCustomLayout(string name, List<Vector4> rectList)
    {
        string id = GetCustomLayoutId(name);
        RemoveCustomLayout(id);
        return AddCustomLayout(name, rectList);
    }
    
    public bool IsExistCustomLayoutName(string name)
    {
        return m_customLayoutIdToName.ContainsValue(name);
    }

    /// <summary>
    /// Appends an increasing counter to the prefix until the name is unused among map values,
    /// compared case-sensitively. For example, prefix "Layout" gives "Layout 1", or "Layout 2" when
    /// "Layout 1" already exists.
    /// </summary>
    public string GetNewCustomLayoutName(string prefix)
    {
        int uniqueNumber = 1;
        string name;
        do
        {
            name = prefix + " " + uniqueNumber++;
        }
        while (IsExistCustomLayoutName(name));

        return name;
    }

    public string GetNewCustomLayoutId()
    {
        // The id combines the device identifier with the UTC time to the second. If that id is
        // already taken, for example by a layout added in the same second, "_1", "_2" and so on
        // are appended until the key is free.
        string prefix = "Layout_" + SystemInfo.deviceUniqueIdentifier + "_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
        string id = prefix;
        int postFix = 1;
        while (m_customLayoutIdToName.ContainsKey(id))
        {
            id = prefix + "_" + postFix++;
        }

        return id;
    }

    /// <summary>
    /// Overwrites the passed object's ID, Name and IsModified before writing it. The file is
    /// written before the map and preferences change, so any exception leaves them untouched; the
    /// exception is logged and null is returned instead of an id.
    /// </summary>
    public string AddCustomStyle(string name, Ins_StyleData customStyleData)
    {
        string id = GetNewCustomStyleId();
        // Assign new unique id for custom style and update the name.
        customStyleData.ID = id;
        customStyleData.Name = name;
        customStyleData.IsModified = false;

        try
        {
            WriteCustomStyleToFile(customStyleData);
            m_customStyleIdToName.Add(id, name);
            SetPlayerPrefString(InstructionMakerPrefType.CustomStyleIdToName.ToString(), ToStringCustomStyleIdToNameMap());

            return id;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        return null;
    }

    /// <summary>
    /// The map entry and preference string are updated first. A failed style-file delete is only
    /// logged, but a failure deleting the image directory below propagates to the caller.
    /// </summary>
    public void RemoveCustomStyle(string id)
    {
        m_customStyleIdToName.Remove(id);
        SetPlayerPrefString(InstructionMakerPrefType.CustomStyleIdToName.ToString(), ToStringCustomStyleIdToNameMap());

        string custom_style_file_path = Path.Combine(_customStyleFullPath, id);

        if (File.Exists(custom_style_file_path))
        {
            try
            {
                File.Delete(custom_style_file_path);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        // The image directory is derived from the file path even when the style file did not
        // exist, and it is deleted recursively with all its contents.
        string image_dir = Ins_StyleData.GetExternalStyleImageDirectory(custom_style_file_path);

        // Delete image assets dir if exists.
        if (Directory.Exists(image_dir))
        {
            Directory.Delete(image_dir, true);
        }
    }

    /// <summary>
    /// GetCustomStyleId matches names exactly, so a stored name differing only in case is not
    /// removed here, even though IsExistCustomStyleName treats it as existing. The style is then
    /// added under a new id either way.
    /// </summary>
    public string ReplaceCustomStyle(string name, Ins_StyleData customStyleData)
    {
        string id = GetCustomStyleId(name);
        if (id != null)
            RemoveCustomStyle(id);
        return AddCustomStyle(name, customStyleData);
    }

    public string GetCustomStyleId(string name)
    {
        foreach (KeyValuePair<string, string> entry in m_customStyleIdToName)
        {
            // Returns the first match in dictionary enumeration order, or null when no name
            // matches.
            if (entry.Value.Equals(name)) return entry.Key;
        }

        return null;
    }
    
    public bool IsExistCustomStyleId(string id)
    {
        return m_customStyleIdToName.ContainsKey(id);
    }
    
    public bool IsExistCustomStyleName(string name)
    {
        // Both sides are lowered with the current culture, so "Blue" and "blue" count as the same
        // name.
        var nameLower = name.ToLower();
        foreach (KeyValuePair<string, string> entry in m_customStyleIdToName)
        {
            if (entry.Value.ToLower().Equals(nameLower))
                return true;
        }

        return false;
    }

    public string GetNewCustomStyleId()
    {
        // Same id scheme as layouts, except that the first suffix tried is "_2".
        string prefix = "Style_" + SystemInfo.deviceUniqueIdentifier + "_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
        string id = prefix;
        int postFix = 2;
        while (m_customStyleIdToName.ContainsKey(id))
        {
            id = prefix + "_" + postFix;
            postFix++;
        }

        return id;
    }
#endregion
    
    /// <summary>
    /// Writes one "id&lt;TAB&gt;name" line per layout, in list order, each ending in a newline. Two
    /// layouts give "idA\tA\nidB\tB\n", which LoadCustomLayouts parses back.
    /// </summary>
    private string ToStringCustomLayoutIdToNameMap()
    {
        string value = "";
        for (int i = 0; i < m_customLayoutDataList.Count; ++i)
        {
            value += m_customLayoutDataList[i].id + "\t" + m_customLayoutDataList[i].name + "\n";
        }
        return value;
    }

    /// <summary>
    /// A line is kept only if it contains a tab, its file exists, the file yields a non-empty id,
    /// and that file's name is not already loaded. Any exception, such as from a line without a
    /// tab, skips the line silently.
    /// </summary>
    private void LoadCustomLayouts(string str)
    {
        string[] tokens = str.Split('\n');
        if (tokens.Length < 1) return;

        foreach (string entry in tokens)
        {
            if (entry.Length == 0) continue;
            try
            {
                // Splitting into at most two parts keeps any further tabs inside the name.
                string[] dic_data = entry.Split(new[] {'\t'}, 2);
                string id = dic_data[0];
                string name = dic_data[1];

                string image_path = Path.Combine(_customLayoutFullPath, id);

                if (!File.Exists(image_path))
                {
                    continue;
                }
                
                // The map stores the id and name from the preference line, while the list holds
                // whatever id and name the file yields.
                var layoutData = new Ins_CustomLayoutData(File.ReadAllBytes(image_path));
                if (string.IsNullOrEmpty(layoutData.id))
                {
                    continue;
                }

                // Skip loading the layout with the name that was already loaded before.
                // This situation can happen when a user exported .stinscustomlayout file and
                // imported it on the same machine later on.
                if (IsExistCustomLayoutName(layoutData.name))
                {
                    continue;
                }

                m_customLayoutIdToName.Add(id, name);
                m_customLayoutDataList.Add(layoutData);
            }
            catch
            {
                // ignored
            }
        }
    }
    
    /// <summary>
    /// The default entry is skipped by name, because LoadCustomStyleNames always adds it before
    /// reading this string. Any other entry with that same name is skipped as well.
    /// </summary>
    private string ToStringCustomStyleIdToNameMap()
    {
        string value = "";
        foreach (var entry in m_customStyleIdToName)
        {
            // Default style is always there, so skip it.
            if (entry.Value.Equals(Ins_StyleData.INS_STYLEDATA_STYLE_NAME_DEFAULT))
                continue;
            value += entry.Key + "\t" + entry.Value + "\n";
        }

        return value;
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so this must run on a map that does not yet hold
    /// the default id; the constructor calls it once on the empty map. It then reads preference
    /// entries and finally adopts unlisted files from disk.
    /// </summary>
    public void LoadCustomStyleNames(string str)
    {
        // Add default instance.
        var defaultStyleId = Ins_StyleData.GetDefaultStyleId();
        m_customStyleIdToName.Add(defaultStyleId, Ins_StyleData.INS_STYLEDATA_STYLE_NAME_DEFAULT);
        string[] tokens = str.Split('\n');
        foreach (string entry in tokens)
        {
            if (entry.Length == 0) continue;
            try
            {
                // A line whose id is already in the map makes Add throw. That exception is caught
                // and logged, and the first entry is kept.
                string[] dic_data = entry.Split(new[] { '\t' }, 2);
                string id = dic_data[0];
                string name = dic_data[1];
                
                // Skip default entry
                if (name.Equals(Ins_StyleData.INS_STYLEDATA_STYLE_NAME_DEFAULT))
                    continue;

                // Entries whose style file is gone are dropped, and they disappear from
                // preferences the next time the map is saved.
                string style_path = Path.Combine(_customStyleFullPath, id);
                if (!File.Exists(style_path))
                {
                    continue;
                }

                m_customStyleIdToName.Add(id, name);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Adopts style files that exist on disk but are missing from the map, using the file name
        // as the id.
        if (Directory.Exists(_customStyleFullPath))
        {
            string[] files = Directory.GetFiles(_customStyleFullPath);
            bool mapping_changed = false;
            foreach (var file_name in files)
            {
                string id = Path.GetFileName(file_name);
                if (!m_customStyleIdToName.ContainsKey(id))
                {
                    try
                    {
                        var xmlDoc = new XmlDocument();
                        xmlDoc.Load(file_name);
                        // Only a document with exactly one GlobalStyle element, the root that
                        // WriteCustomStyleToFile creates, is adopted. Other files and any parse
                        // error are skipped silently.
                        XmlNodeList nodeList = xmlDoc.GetElementsByTagName("GlobalStyle");
                        if (nodeList.Count == 1)
                        {
                            var element = nodeList.Item(0) as XmlElement;
                            var original_id = element.GetAttribute("ID");
                            var original_name = element.GetAttribute("Name");
                            if (original_name.Length == 0)
                            {
                                original_name = Ins_StyleData.INS_STYLEDATA_STYLE_NAME_UNTITLED;
                            }

                            // check duplication
                            var targetName = original_name;
                            // Collisions get " (2)", " (3)" and so on, checked case-insensitively.
                            // For example, a file named "Blue" when "blue" is already loaded
                            // becomes "Blue (2)".
                            int postfix = 2;
                            while (IsExistCustomStyleName(targetName))
                            {
                                targetName = original_name + " (" + postfix + ")";
                                postfix += 1;
                            }

                            // The file is rewritten only when its stored ID or name differs from
                            // the id and name it is being registered under, so later loads read
                            // the same values.
                            if (!original_name.Equals(targetName) ||
                                !original_id.Equals(id))
                            {
                                element.SetAttribute("ID", id);
                                element.SetAttribute("Name", targetName);
                                xmlDoc.Save(file_name);
                            }

                            m_customStyleIdToName.Add(id, targetName);
                            mapping_changed = true;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // Preferences are saved only when at least one file was adopted.
            if (mapping_changed)
            {
                SetPlayerPrefString(InstructionMakerPrefType.CustomStyleIdToName.ToString(), ToStringCustomStyleIdToNameMap());
            }
        }
    }

    /// <summary>
    /// Returns the style from its file when the id is in the map and the file exists. An unknown
    /// id, a missing file, or any exception while reading falls back to a newly constructed
    /// Ins_StyleData.
    /// </summary>
    public Ins_StyleData LoadCustomStyle(string styleId)
    {
        try
        {
            var id = styleId;
            string name;
            if (m_customStyleIdToName.TryGetValue(styleId, out name))
            {
                string style_path = Path.Combine(_customStyleFullPath, id);
                if (File.Exists(style_path))
                {
                    return new Ins_StyleData(style_path);
                }
            }
        }
        catch
        {
            // ignored
        }

        return new Ins_StyleData();
    }

    /// <summary>
    /// Writes custom layout data to file.
    /// </summary>
    /// <param name="customLayoutData"></param>
    public void WriteCustomLayoutToFile(Ins_CustomLayoutData customLayoutData)
    {
        // The directory is created if missing, and any existing file at this path is deleted and
        // replaced.
        string custom_layout_filepath = Path.Combine(_customLayoutFullPath, customLayoutData.id);
        FileInfo fileInfo = new FileInfo(custom_layout_filepath);
        if (fileInfo.Directory.Exists == false)
        {
            fileInfo.Directory.Create();
        }
        if (File.Exists(custom_layout_filepath))
        {
            File.Delete(custom_layout_filepath);
        }
        
        // serialize custom layout as XML
        var docCustomLayout = new XmlDocument();
        // The document serves as both owner and parent node, so the layout's elements are written
        // at the document's top level.
        customLayoutData.WriteToXML(docCustomLayout, docCustomLayout);

        docCustomLayout.Save(custom_layout_filepath);
    }

    public void WriteCustomStyleToFile(Ins_StyleData styleData)
    {
        string custom_style_filepath = Path.Combine(_customStyleFullPath, styleData.ID);
        FileInfo fileInfo = new FileInfo(custom_style_filepath);
        if (fileInfo.Directory.Exists == false)
        {
            fileInfo.Directory.Create();
        }
        if (File.Exists(custom_style_filepath))
        {
            File.Delete(custom_style_filepath);
        }
        
        var xmlDoc = new XmlDocument();
        // LoadCustomStyleNames looks for this root element name when adopting files.
        var styleElement = xmlDoc.CreateElement("GlobalStyle");
        xmlDoc.AppendChild(styleElement);
        // The file path is passed along as well; RemoveCustomStyle derives the style's image
        // directory from that same path.
        styleData.WriteToExternalXML(xmlDoc, styleElement, custom_style_filepath);
        xmlDoc.Save(custom_style_filepath);
    }
}
