using System.Collections.Generic;
using Studio.DataModel;

// BL, XP, Color - favorite 리스트
public class BucketLibrary_FavoritePref
{
    /// <summary>
    /// BL모드에서 UI 표시된 favorite 인덱스 리스트
    /// </summary>
    private List<KeyValuePair<int, int>> m_favoriteBucketIndexList_BL;

    /// <summary>
    /// XP모드에서 UI 표시된 favorite 인덱스 리스트
    /// </summary>
    private List<KeyValuePair<int, int>> m_favoriteBucketIndexList_XP;

    /// <summary>
    /// BL모드와 XP모드 모두에서 UI 표시된 "색상별로" favorite 인덱스 리스트
    /// </summary>
    private List<int> m_favoriteBucketIndexList_Color;

    /// <summary>
    /// These getters hand out the live lists, so callers' edits change the saved state directly.
    /// </summary>
    public List<KeyValuePair<int, int>> FavoriteBucketIndexList_BL { get { return m_favoriteBucketIndexList_BL; } }
    public List<KeyValuePair<int, int>> FavoriteBucketIndexList_XP { get { return m_favoriteBucketIndexList_XP; } }
    public List<int> FavoriteBucketIndexList_Color { get { return m_favoriteBucketIndexList_Color; } }

    /// <summary>
    /// 생성자
    /// </summary>
    public BucketLibrary_FavoritePref() 
    {
        m_favoriteBucketIndexList_BL = new List<KeyValuePair<int, int>>();
        m_favoriteBucketIndexList_XP = new List<KeyValuePair<int, int>>();
        m_favoriteBucketIndexList_Color = new List<int>();
    }

    /// <summary>
    /// 생성자(파싱용)
    /// </summary>
    public BucketLibrary_FavoritePref(string contents)
        : this()
    {
        if (string.IsNullOrEmpty(contents) == true)
            return;

        // Field count picks the list: 2 fields is a BL pair, 3 a colour code, 4 an XP pair, so
        // "3:1,14:0:0,5:2:0:0" gives BL (3,1), colour 14, XP (5,2).
        string[] arrIndexPair = contents.Split(',');
        if (arrIndexPair.Length < 1)
        {
            return;
        }

        for (int i = 0; i < arrIndexPair.Length; ++i)
        {
            string[] arrIndices = arrIndexPair[i].Split(':');

            if (arrIndices.Length < 1)
                continue;

            // Entries that fail to parse or have other field counts are dropped without affecting
            // the rest of the string.
            try
            {
                if (arrIndices.Length == 2)
                {
                    m_favoriteBucketIndexList_BL.Add(new KeyValuePair<int, int>(int.Parse(arrIndices[0]), int.Parse(arrIndices[1])));
                }
                else if (arrIndices.Length == 3)
                {
                    // Only the first field is kept; the two zeros are padding that marks the entry
                    // as a colour.
                    m_favoriteBucketIndexList_Color.Add(int.Parse(arrIndices[0]));
                }
                else if (arrIndices.Length == 4)
                {
                    m_favoriteBucketIndexList_XP.Add(new KeyValuePair<int, int>(int.Parse(arrIndices[0]), int.Parse(arrIndices[1])));
                }
            }
            catch
            {
                continue;
            }
        }
    }

    /// <summary>
    /// BL 모드에서 !섹션 타이틀!(Category) 버킷을 favorite에 추가한다.
    /// </summary>
    public void AddToFavorite_BL(int index, int subIndex)
    {
        KeyValuePair<int, int> tarKvp = new KeyValuePair<int, int>(index, subIndex);
        // Lists are kept free of duplicates so a pair is written once and one Remove fully clears
        // it.
        if (m_favoriteBucketIndexList_BL.Contains(tarKvp) == false)
        {
            m_favoriteBucketIndexList_BL.Add(tarKvp);
        }
    }

    /// <summary>
    /// BL 모드에서 !섹션 타이틀!(Category) 버킷을 favorite에서 삭제한다.
    /// </summary>
    public void RemoveToFavorite_BL(int index, int subIndex)
    {
        KeyValuePair<int, int> tarKvp = new KeyValuePair<int, int>(index, subIndex);
        // Removing a pair that is not in the list does nothing.
        m_favoriteBucketIndexList_BL.Remove(tarKvp);
    }

    /// <summary>
    /// XP 모드에서 !섹션 타이틀!(Category) 버킷을 favorite에 추가한다.
    /// </summary>
    public void AddToFavorite_XP(int index, int subIndex)
    {
        KeyValuePair<int, int> tarKvp = new KeyValuePair<int, int>(index, subIndex);
        if (m_favoriteBucketIndexList_XP.Contains(tarKvp) == false)
        {
            m_favoriteBucketIndexList_XP.Add(tarKvp);
        }
    }

    /// <summary>
    /// XP 모드에서 !섹션 타이틀!(Category) 버킷을 favorite에서 삭제한다.
    /// </summary>
    public void RemoveToFavorite_XP(int index, int subIndex)
    {
        KeyValuePair<int, int> tarKvp = new KeyValuePair<int, int>(index, subIndex);
        m_favoriteBucketIndexList_XP.Remove(tarKvp);
    }

    /// <summary>
    /// 컬러별로 보기 모드에서 비트릭 섹션 타이틀(Category) 버킷을 favorite에 추가한다.
    /// </summary>
    public void AddToFavorite_Color(int colorCode)
    {
        // Same duplicate rule as the BL and XP lists, keyed by colour code.
        if (m_favoriteBucketIndexList_Color.Contains(colorCode) == false)
        {
            m_favoriteBucketIndexList_Color.Add(colorCode);
        }
    }

    /// <summary>
    /// 컬러별로 보기 모드에서 브릭 섹션 타이틀(Category) 버킷을 favorite에서 삭제한다.
    /// </summary>
    public void RemoveToFavorite_Color(int colorCode)
    {
        m_favoriteBucketIndexList_Color.Remove(colorCode);
    }

    /// <summary>
    /// 문자열변환
    /// </summary>
    public override string ToString()
    {
        string result = "";
        foreach (KeyValuePair<int, int> v in m_favoriteBucketIndexList_BL)
        {
            result += v.Key.ToString() + ":" + v.Value.ToString() + ",";
        }
        foreach (int color in m_favoriteBucketIndexList_Color)
        {
            // Padding of ":0:0" gives the entry three fields so the parser files it as a colour,
            // not a BL pair.
            result += color + ":0:0,";
        }

        foreach (KeyValuePair<int, int> v in m_favoriteBucketIndexList_XP)
        {
            // Padding of ":0:0" gives four fields so the parser files it as XP; these must stay
            // distinct from the colour padding.
            result += v.Key.ToString() + ":" + v.Value.ToString() + ":0:0,";
        }

        if (result.Length > 0)
        {
            // Drops the final comma; all-empty lists give an empty string.
            return result.Substring(0, result.Length - 1);
        }

        return result;
    }
}
