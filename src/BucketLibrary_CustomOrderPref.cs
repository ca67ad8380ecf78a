/*
 * Keeps two ordered lists of (index, subindex) bucket pairs, one for BL mode and one for XP mode,
 * and converts both to and from a single comma-separated string. UpadateCustomOrder copies the
 * palette's current bucket order for whichever mode the global preferences name, and
 * ResetToDefaultCustomOrder empties the list for the mode passed in. The parsing constructor sorts
 * entries by how many colon-separated fields they have: two fields go to BL and three go to XP.
 * ToString writes XP entries with an extra ":0" so that the string parses back into the same
 * lists. The properties hand out the live lists, so callers share and can change them.
 */
using Studio.DataModel;
using System.Collections.Generic;
using Studio.PreferencesFramework;

public class BucketLibrary_CustomOrderPref
{
    private List<KeyValuePair<int, int>> m_customOrderBucketList_BL;
    private List<KeyValuePair<int, int>> m_customOrderBucketList_XP;

    public List<KeyValuePair<int, int>> CustomOrderBuckets_BL { get { return m_customOrderBucketList_BL; } }
    public List<KeyValuePair<int, int>> CustomOrderBuckets_XP { get { return m_customOrderBucketList_XP; } }

    /// <summary>
    /// BL/XP모드에 따라서 커스텀 버킷 순서를 재정돈한다.
    /// </summary>
    public void UpadateCustomOrder(BrickPalette palette)
    {
        // The mode comes from global preferences rather than a parameter, and only that mode's
        // list is rebuilt; the other list is left as it was.
        if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.BL_Mode)
        {
            // Clearing first makes the list match the palette order exactly, with no stale or
            // repeated pairs.
            m_customOrderBucketList_BL.Clear();
            foreach (Bucket b in palette.CategoriesForBLMode)
            {
                m_customOrderBucketList_BL.Add(new KeyValuePair<int, int>(b.Index, b.SubIndex));
            }
        }
        else
        {
            m_customOrderBucketList_XP.Clear();
            foreach (Bucket b in palette.CategoriesForXPMode)
            {
                m_customOrderBucketList_XP.Add(new KeyValuePair<int, int>(b.Index, b.SubIndex));
            }
        }
    }

    /// <summary>
    /// 커스텀 버킷 데이터를 초기화한다.(리셋 효과)
    /// </summary>
    public void ResetToDefaultCustomOrder(BuildingPaletteMode mode)
    {
        if (mode == BuildingPaletteMode.BL_Mode)
        {
            m_customOrderBucketList_BL.Clear();
        }
        else
        {
            m_customOrderBucketList_XP.Clear();
        }
    }

    /// <summary>
    /// 생성자
    /// </summary>
    public BucketLibrary_CustomOrderPref()
    {
        m_customOrderBucketList_BL = new List<KeyValuePair<int, int>>();
        m_customOrderBucketList_XP = new List<KeyValuePair<int, int>>();
    }

    /// <summary>
    /// 생성자(파싱용)
    /// </summary>
    public BucketLibrary_CustomOrderPref(string contents)
        : this()
    {
        // Null or empty input leaves both lists empty, as this() created them.
        if (string.IsNullOrEmpty(contents) == true)
            return;

        string[] arrIndexPair = contents.Split(',');

        if (arrIndexPair.Length < 1)
            return;

        for (int i = 0; i < arrIndexPair.Length; ++i)
        {
            // For example, "3:1" splits into 2 parts and becomes BL (3,1), while "5:2:0" splits
            // into 3 parts and becomes XP (5,2) with the third field ignored; any other part count
            // is dropped.
            string[] arrIndices = arrIndexPair[i].Split(':');
            if (arrIndices.Length < 1)
                continue;

            // A non-numeric or out-of-range number makes int.Parse throw; the catch skips only
            // that entry and keeps the rest.
            try
            {
                if (arrIndices.Length == 2)
                {
                    m_customOrderBucketList_BL.Add(new KeyValuePair<int, int>(int.Parse(arrIndices[0]), int.Parse(arrIndices[1])));
                }
                else if (arrIndices.Length == 3)
                {
                    m_customOrderBucketList_XP.Add(new KeyValuePair<int, int>(int.Parse(arrIndices[0]), int.Parse(arrIndices[1])));
                }
            }
            catch
            {

            }
        }
    }

    /// <summary>
    /// 문자열변환
    /// </summary>
    public override string ToString()
    {
        string result = "";
        // For example, BL [(3,1)] and XP [(5,2)] build "3:1,5:2:0," before the trailing comma is
        // cut.
        foreach (KeyValuePair<int, int> v in m_customOrderBucketList_BL)
        {
            result += v.Key.ToString() + ":" + v.Value.ToString() + ",";
        }
        foreach (KeyValuePair<int, int> v in m_customOrderBucketList_XP)
        {
            result += v.Key.ToString() + ":" + v.Value.ToString() + ":0,";
        }
        if (result.Length > 0)
        {
            // Drops the last comma, giving "3:1,5:2:0"; two empty lists give "".
            return result.Substring(0, result.Length - 1);
        }

        return result;
    }
}
