/*
 * Describes one part from a tab-separated catalog line: its item numbers in several systems,
 * category indices, flags, flexible kind and render angle. initWithLine fills the fields from a
 * line, and ToString writes them out in the same column order. TryParse wraps initWithLine and
 * hands out the part only on success. Identity rests on the numeric item number alone, which both
 * Equals and GetHashCode use.
 */
using UnityEngine;

/// <summary>
/// None marks a rigid part. Each alias at the end has the same underlying value as the member it
/// names, so == treats both spellings as one kind.
/// </summary>
public enum FlexiblePartType
{
    None,
    Chain,
    Chain_Short,
    Hose,
    Hose_3mm,
    Hose_2mm_Tab,
    Hose_Tab,
    Hose_751,
    Hose_2630,
    Hose_x64,
    Hose_8mm_Ribbed,
    Hose_8mm_Ribbed_57539,
    String,
    SoftAxle,

    // Kinds the manipulator map and the rigidbody rule name that no part-info string gives yet.
    Chain_6981,
    Hose4mm,
    CompleteFlexible,
    PartiallyDeformable,
    CompleteDeformableFlex,

    // Names other scripts use for the kinds above (the connectivity service names the 2630 hose
    // LongHose and the x64 hose Radius, after the manipulators it calls for them).
    ChainSpecial = Chain_Short,
    ChainShortLinkType = Chain_Short,
    Hose_93595 = Hose,
    Hose3mm = Hose_3mm,
    HoseWithTab = Hose_Tab,
    Hose2mmWithDoubleTab = Hose_2mm_Tab,
    Hose8mmRibbed = Hose_8mm_Ribbed,
    Hose8mmRibbed57539 = Hose_8mm_Ribbed_57539,
    StringWithEnds = String,
    LongHose = Hose_2630,
    Radius = Hose_x64
}

public class PartInfo
{
    /// <summary>
    /// Column 12 is lowercased before matching, so these lowercase strings match whatever casing
    /// the file uses.
    /// </summary>
    private const string k_FlexiblePartTypeChain = "chain";
    private const string k_FlexiblePartTypeChainShort = "chain_short";
    private const string k_FlexiblePartTypeHose = "hose";
    private const string k_FlexiblePartTypeHose3mm = "hose_3mm";
    private const string k_FlexiblePartTypeHose2mmTab = "hose_2mm_tab";
    private const string k_FlexiblePartTypeHoseTab = "hose_tab";
    private const string k_FlexiblePartTypeHose751 = "hose_751";
    private const string k_FlexiblePartTypeHose2630 = "hose_2630";
    private const string k_FlexiblePartTypeHoseX64 = "hose_x64";
    private const string k_FlexiblePartTypeHose8mmRibbed = "hose_8mm_ribbed";
    private const string k_FlexiblePartTypeHose8mmRibbed57539 = "hose_8mm_ribbed_57539";
    private const string k_FlexiblePartTypeString = "string";
    private const string k_FlexiblePartTypeSoftAxle = "softaxle";

    public string baseStudioItemNo;

    public int blCategoryIndex;
    public int blCategorySubIndex;
    public string blItemKey;

    public string blItemNo;
    public string description;
    public int easyCategoryIndex;
    /// <summary>
    /// None unless column 12 names one of the kinds in the switch in initWithLine.
    /// </summary>
    public FlexiblePartType flexiblePartType = FlexiblePartType.None;
    /// <summary>
    /// Raw lowercased text of column 12, kept even when it matches no kind; ToString writes it
    /// back.
    /// </summary>
    public string flexibleType = "";

    public bool isAssembly;
    public bool isDecorated;
    public bool isFlexible;
    public bool isNew;
    public string lddItemNo;
    public string ldrawItemNo;
    public float logoRotation;
    /// <summary>
    /// The same letter IsOfficialPart tests for; initWithLine overwrites it from column 7.
    /// </summary>
    public string option = "o";
    /// <summary>
    /// Two stored offsets; RenderAngleOffset reads and writes whichever one IsUsingCustomAngle
    /// selects.
    /// </summary>
    private Vector3 renderAngleOffset_Custom = Vector3.zero;

    private Vector3 renderAngleOffset_Default = Vector3.zero;

    // Major cache keys to optimize category filtering performance
    public string CachedBLCategoryKey { get; set; }
    public string CachedXPCategoryKey { get; set; }
    public string CachedEasyCategoryKey { get; set; }

    /// <summary>
    /// Switching IsUsingCustomAngle does not move values. Set (0,90,0) with the flag off, then turn
    /// the flag on, and the getter returns the custom offset, which stays zero until written.
    /// </summary>
    public Vector3 RenderAngleOffset
    {
        get
        {
            if (IsUsingCustomAngle)
            {
                return renderAngleOffset_Custom;
            }
            else
            {
                return renderAngleOffset_Default;
            }
        }
        set
        {
            if (IsUsingCustomAngle)
            {
                renderAngleOffset_Custom = value;
            }
            else
            {
                renderAngleOffset_Default = value;
            }
        }
    }

    public bool IsUsingCustomAngle { get; set; }

    public string studioItemNo;
    /// <summary>
    /// Numeric form of studioItemNo, set at the end of initWithLine; equality and hashing use only
    /// this.
    /// </summary>
    public int studioItemNo_Int;
    public int xpCategoryIndex;
    public int xpCategorySubIndex;

    /// <summary>
    /// Example: option "o", blItemNo "3001" and blCategoryIndex 5 give true; a blank item number or
    /// a category index of 0 gives false.
    /// </summary>
    public bool IsOfficialPart => option == "o" && !string.IsNullOrEmpty(blItemNo) && blCategoryIndex > 0;

    //constructors
    public PartInfo()
    {
    }

    /// <summary>
    /// Copies the listed fields. flexibleType, flexiblePartType, isDecorated, isNew and the cached
    /// category keys stay at their defaults in the copy.
    /// </summary>
    public PartInfo(PartInfo original)
    {
        studioItemNo = original.studioItemNo;
        studioItemNo_Int = original.studioItemNo_Int;
        baseStudioItemNo = original.baseStudioItemNo;
        description = original.description;
        blItemNo = original.blItemNo;
        blItemKey = original.blItemKey;
        ldrawItemNo = original.ldrawItemNo;
        lddItemNo = original.lddItemNo;
        option = original.option;
        blCategoryIndex = original.blCategoryIndex;
        blCategorySubIndex = original.blCategorySubIndex;
        xpCategoryIndex = original.xpCategoryIndex;
        xpCategorySubIndex = original.xpCategorySubIndex;
        easyCategoryIndex = original.easyCategoryIndex;
        isAssembly = original.isAssembly;
        isFlexible = original.isFlexible;
        renderAngleOffset_Custom = original.renderAngleOffset_Custom;
        renderAngleOffset_Default = original.renderAngleOffset_Default;
        IsUsingCustomAngle = original.IsUsingCustomAngle;
        logoRotation = original.logoRotation;
    }

    /// <summary>
    /// Reads the tab-separated columns by position. Lines under ten columns are rejected at once.
    /// Any later failure, such as a non-numeric index or an absent required column, is caught, logs
    /// the raw line and returns false, and fields already set keep their new values.
    /// </summary>
    public bool initWithLine(string line)
    {
        var splitline = line.Split('\t');
        if (splitline.Length < 10) return false;

        try
        {
            // Item numbers are trimmed and lowercased so that lookups do not depend on the file's
            // casing.
            studioItemNo = splitline[0].Trim().ToLower();
            baseStudioItemNo = splitline[1].Trim().ToLower();

            blItemNo = splitline[2].Trim().ToLower();
            blItemKey = splitline[3].Trim().ToLower();
            ldrawItemNo = splitline[4].Trim().ToLower();

            // Example: "3001" becomes "3001.dat", while "3001.dat" and an empty value stay as they
            // are.
            if (!string.IsNullOrEmpty(ldrawItemNo) && !ldrawItemNo.EndsWith(".dat"))
            {
                ldrawItemNo += ".dat";
            }

            lddItemNo = splitline[5].Trim().ToLower();

            // The description keeps its casing; only the identifier columns are lowercased.
            description = splitline[6].Trim();
            option = splitline[7].Trim().ToLower();

            // int.Parse accepts surrounding spaces, so these columns need no Trim; an empty or
            // non-numeric value throws.
            blCategoryIndex = int.Parse(splitline[8]);
            blCategorySubIndex = int.Parse(splitline[9]);
            easyCategoryIndex = int.Parse(splitline[10]);

            if (splitline.Length > 11)
            {
                // Only an exact "true" after trimming and lowercasing counts, unlike the decorated
                // column below.
                isAssembly = splitline[11].Trim().ToLower().Equals("true");
            }

            if (splitline.Length > 12)
            {
                // Reset so that only a recognized kind sets it; unknown text such as "rope" gives
                // None and false.
                isFlexible = false; //Initialize default value
                flexibleType = splitline[12].Trim().ToLower();

                flexiblePartType = flexibleType switch
                {
                    k_FlexiblePartTypeChain => FlexiblePartType.Chain,
                    k_FlexiblePartTypeChainShort => FlexiblePartType.Chain_Short,
                    k_FlexiblePartTypeHose => FlexiblePartType.Hose,
                    k_FlexiblePartTypeHose3mm => FlexiblePartType.Hose_3mm,
                    k_FlexiblePartTypeHose2mmTab => FlexiblePartType.Hose_2mm_Tab,
                    k_FlexiblePartTypeHoseTab => FlexiblePartType.Hose_Tab,
                    k_FlexiblePartTypeHose8mmRibbed => FlexiblePartType.Hose_8mm_Ribbed,
                    k_FlexiblePartTypeHose8mmRibbed57539 => FlexiblePartType.Hose_8mm_Ribbed_57539,
                    k_FlexiblePartTypeHose751 => FlexiblePartType.Hose_751,
                    k_FlexiblePartTypeHose2630 => FlexiblePartType.Hose_2630,
                    k_FlexiblePartTypeHoseX64 => FlexiblePartType.Hose_x64,
                    k_FlexiblePartTypeString => FlexiblePartType.String,
                    k_FlexiblePartTypeSoftAxle => FlexiblePartType.SoftAxle,
                    _ => FlexiblePartType.None
                };

                if (flexiblePartType != FlexiblePartType.None)
                {
                    isFlexible = true;
                }
            }

            if (splitline.Length > 13)
            {
                // Uses StartsWith, so "true" followed by more text still marks the part as
                // decorated.
                isDecorated = splitline[13].Trim().ToLower().StartsWith("true");
            }

            // Missing or empty xp columns default to index 0 and sub-index -1.
            if (splitline.Length > 14 && !string.IsNullOrEmpty(splitline[14]))
            {
                xpCategoryIndex = int.Parse(splitline[14]);
            }
            else
            {
                xpCategoryIndex = 0;
            }

            if (splitline.Length > 15 && !string.IsNullOrEmpty(splitline[15]))
                xpCategorySubIndex = int.Parse(splitline[15]);
            else
                xpCategorySubIndex = -1;

            // Parsed last, so a non-numeric id such as "3001a" fails the whole line only after
            // every other field is filled.
            studioItemNo_Int = int.Parse(studioItemNo);
        }
        catch
        {
            Debug.Log(line);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Writes sixteen columns in the order initWithLine reads them. Bools come out as "True" or
    /// "False", which initWithLine lowercases before testing.
    /// </summary>
    public override string ToString()
    {
        return studioItemNo + "\t" + baseStudioItemNo + "\t" +
               blItemNo + "\t" + blItemKey + "\t" +
               ldrawItemNo + "\t" + lddItemNo + "\t" + description + "\t" + option + "\t" +
               blCategoryIndex + "\t" + blCategorySubIndex + "\t" + easyCategoryIndex + "\t" +
               isAssembly + "\t" + flexibleType + "\t" + isDecorated + "\t" + xpCategoryIndex + "\t" + xpCategorySubIndex;
    }

    /// <summary>
    /// Two parts are equal when their numeric ids match, whatever their other fields hold.
    /// GetHashCode returns the same id, so hashed collections agree with Equals.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        return studioItemNo_Int.Equals(((PartInfo)obj).studioItemNo_Int);
    }

    public override int GetHashCode()
    {
        return studioItemNo_Int;
    }

    /// <summary>
    /// Leaves both offsets at zero with the default offset selected.
    /// </summary>
    public void ClearRenderAngleInfo()
    {
        IsUsingCustomAngle = false;
        renderAngleOffset_Custom = Vector3.zero;
        renderAngleOffset_Default = Vector3.zero;
    }
    // The data-model callers read and write the same values under these names.
    public string StudioItemNo { get => studioItemNo; set => studioItemNo = value; }
    public int StudioItemNoInt { get => studioItemNo_Int; set => studioItemNo_Int = value; }
    public string BaseStudioItemNo { get => baseStudioItemNo; set => baseStudioItemNo = value; }
    public string BLItemNo { get => blItemNo; set => blItemNo = value; }
    public string BLItemKey { get => blItemKey; set => blItemKey = value; }
    public string LDrawItemNo { get => ldrawItemNo; set => ldrawItemNo = value; }
    public string LDDItemNo { get => lddItemNo; set => lddItemNo = value; }
    public string Description { get => description; set => description = value; }
    public string Option { get => option; set => option = value; }
    public int BLCategoryIndex { get => blCategoryIndex; set => blCategoryIndex = value; }
    public int BLCategorySubIndex { get => blCategorySubIndex; set => blCategorySubIndex = value; }
    public int EasyCategoryIndex { get => easyCategoryIndex; set => easyCategoryIndex = value; }
    public int XPCategoryIndex { get => xpCategoryIndex; set => xpCategoryIndex = value; }
    public int XPCategorySubIndex { get => xpCategorySubIndex; set => xpCategorySubIndex = value; }
    public FlexiblePartType FlexiblePartType { get => flexiblePartType; set => flexiblePartType = value; }
    public bool IsAssembly { get => isAssembly; set => isAssembly = value; }
    public bool IsFlexible { get => isFlexible; set => isFlexible = value; }
    public bool IsDecorated { get => isDecorated; set => isDecorated = value; }
    public float LogoRotation { get => logoRotation; set => logoRotation = value; }

    /// <summary>
    /// A new PartInfo from one tab-separated line, or false (and null) when initWithLine rejects it.
    /// </summary>
    public static bool TryParse(string line, out PartInfo partInfo)
    {
        partInfo = new PartInfo();
        if (partInfo.initWithLine(line))
        {
            return true;
        }
        // Cleared so that a caller never gets the partly filled object from a failed parse.
        partInfo = null;
        return false;
    }
}
