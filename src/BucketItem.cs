/*
 * Models one bucket entry: a model file in a given color code, with quantities, flags and
 * number-based matching on its description. Setting Description rebuilds two caches: a count of
 * each digit run, and a list of numbers taken from "a x b" or "a x b x c" patterns.
 * isValidForNumberCount reads the first cache. Equality and the cached hash both combine the model
 * file name, the color code and the group-representative flag. Color code 16 has no StudioColor,
 * and the copy constructor replaces it with the building palette's code.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Studio.Application.Services;
using Studio.DataModel.Info;

public class BucketItem
{
    /// <summary>
    /// Starts at 16, which IsUsingCurrentColor and StudioColor both treat specially.
    /// </summary>
    int colorCode;

    string description = "";
    string descriptionLowerCase;
    int hashCode = 0;
    bool m_IsExpanding;

    Studio.DataModel.Info.StudioColor m_StudoiColor;
    string modelFileName = "";
    string modelName = "";
    /// <summary>
    /// Maps each digit run in the description to how many times it occurs.
    /// </summary>
    Dictionary<string, int> numberCountMap;

    List<int> numberList;
    public BucketItem()
    {
        colorCode = 16;
        hashCode = 0;
    }

    //for making a copy
    public BucketItem(BucketItem other)
    {
        Description = other.Description;
        // A copy never keeps code 16; it takes the building palette's current color code, so the
        // copy is pinned to a concrete color.
        if (other.ColorCode == 16)
            ColorCode = BelleMex.Instance.BuildingPaletteColor.Value.LDrawColorCode;
        else
            ColorCode = other.ColorCode;

        modelName = other.modelName;
        ModelFileName = other.ModelFileName;
        IsGroupRepresentative = other.IsGroupRepresentative;
        IsASubmodelItem = other.IsASubmodelItem;
        IsPin = other.IsPin;
    }

    public int qty { get; set; }

    public int usedQty { get; set; }

    public Bucket ParentCategory { get; set; }

    public string ModelFileName
    {
        get => modelFileName;
        set
        {
            modelFileName = value;
            updateHashCode();
        }
    }

    public string ModelName
    {
        get => modelName;
        set
        {
            modelName = value;
            if (modelName == null) modelName = "";
        }
    }

    public string Description
    {
        get => description;
        set
        {
            description = value;
            if (description == null) description = "";

            // Clearing both number caches before the rebuild matters because updateNumberCountMap
            // only fills caches that are null, so the old description's numbers would otherwise
            // survive.
            descriptionLowerCase = null;

            numberCountMap = null;
            numberList = null;
            updateNumberCountMap();
        }
    }

    public string DescriptionLowerCase
    {
        get
        {
            if (descriptionLowerCase == null)
            {
                if (description == null || description == "")
                    descriptionLowerCase = "";
                else
                    descriptionLowerCase = description.ToLower();
            }

            return descriptionLowerCase;
        }
    }

    public Dictionary<string, int> NumberCountMap
    {
        get
        {
            if (numberCountMap == null) updateNumberCountMap();
            return numberCountMap;
        }
    }

    public List<int> NumberList
    {
        get
        {
            if (numberList == null) updateNumberCountMap();
            return numberList;
        }
    }

    public bool IsGroupRepresentative { get; set; }

    public bool IsASubmodelItem { get; set; }

    public bool IsPin { get; set; }

    public bool IsExpanding
    {
        get => m_IsExpanding;
        set
        {
            // Fires onCollapsingStateChanged only on an actual change, so setting the same value
            // again raises no event.
            if (m_IsExpanding == value) return;

            m_IsExpanding = value;

            if (onCollapsingStateChanged != null) onCollapsingStateChanged();
        }
    }

    public bool IsUsingCurrentColor
    {
        get => ColorCode == 16;
    }

    public int ColorCode
    {
        get => colorCode;
        set
        {
            colorCode = value;
            m_StudoiColor = null;
            updateHashCode();
        }
    }

    public StudioColor StudioColor
    {
        get
        {
            if (colorCode == 16)
                //dummy color
                return null;

            // Cached after the first lookup; ColorCode changes clear it.
            if (m_StudoiColor == null)
                m_StudoiColor = IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
            return m_StudoiColor;
        }
    }

    /// <summary>
    /// True when every number in numCountMap appears in this description at least as often. For
    /// example, requiring {"2": 2} passes for "2 x 2" but fails for "2 x 4", whose map is {"2": 1,
    /// "4": 1}. An empty requirement map returns true.
    /// </summary>
    public bool isValidForNumberCount(Dictionary<string, int> numCountMap)
    {
        int count;

        foreach (var number in numCountMap.Keys)
            if (NumberCountMap.TryGetValue(number, out count))
            {
                if (numCountMap[number] > count) return false;
            }
            else
            {
                return false;
            }

        return true;
    }

    void updateNumberCountMap()
    {
        if (numberCountMap == null)
        {
            numberCountMap = new Dictionary<string, int>();

            // Keys are the matched strings, so "1 x 01" yields keys "1" and "01", not one key
            // counted twice.
            var matches = Regex.Matches(Description, @"\d+");
            int count = 0;
            foreach (Match m in matches)
            {
                string numStr = m.Value;
                //no need to trim, it's already in correct form: \d+

                if (numberCountMap.TryGetValue(numStr, out count))
                    numberCountMap[numStr] = count + 1;
                else
                    numberCountMap[numStr] = 1;
            }
        }

        if (numberList == null)
        {
            numberList = new List<int>();

            // The three-part form is tried first, so "2 x 3 x 4" yields 2, 3 and 4.
            var matches = Regex.Matches(Description, @"\d+ x \d+ x \d+|\d+ x \d+");
            // Each match is split on 'x' and trimmed, so "2 x 4" adds 2 and 4, and "1 x 2 x 3"
            // adds 1, 2 and 3 in order.
            foreach (Match m in matches)
            foreach (var number in m.Value.Split('x'))
                numberList.Add(int.Parse(number.Trim()));
        }
    }

    void updateHashCode()
    {
        // Reads IsGroupRepresentative as it stands at the moment ModelFileName or ColorCode is
        // set.
        hashCode = (modelFileName + "_" + colorCode + "_" + IsGroupRepresentative).GetHashCode();
    }

    public override bool Equals(object obj)
    {
        var rhs = obj as BucketItem;
        // Compares the same three values that feed the cached hash, using ordinal string equality
        // for the file name.
        return rhs != null && ModelFileName.Equals(rhs.ModelFileName) && ColorCode == rhs.ColorCode &&
               IsGroupRepresentative == rhs.IsGroupRepresentative;
    }

    public override int GetHashCode()
    {
        return hashCode;
    }

    public delegate void VoidDelegate();

    /// <summary>
    /// Invoked by the IsExpanding setter; when it is null, no callback runs.
    /// </summary>
    public VoidDelegate onCollapsingStateChanged;
}
