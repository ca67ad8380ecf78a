/*
 * Holds the user's favorite colors as a list of ints and converts it to and from a comma-separated
 * string. Nothing in this class calls Notify, so code that changes MyFavoriteColors must call it
 * itself to run the subscribed onMyFavoriteColorsChanged handlers. Notify does nothing when no
 * handler is attached.
 */
using System.Collections.Generic;

/// <summary>
/// 색상 팔레트 설정 파일로 연결되는 데이터
/// </summary>
public class ColorPalettePref
{
    public delegate void VoidDelegate();

    /// <summary>
    /// 각 xml생성 연결부에서 구독한다
    /// </summary>
    public VoidDelegate onMyFavoriteColorsChanged;

    /// <summary>
    /// 내가 추가한 색상 리스트
    /// </summary>
    private List<int> myFavoriteColors;
    
    public List<int> MyFavoriteColors { get { return myFavoriteColors; } }

    public void Notify()
    {
        if (onMyFavoriteColorsChanged != null)
            onMyFavoriteColorsChanged();
    }

    /// <summary>
    /// 생성자
    /// </summary>
    public ColorPalettePref()
    {
        myFavoriteColors = new List<int>();        
    }

    /// <summary>
    /// 생성자(파싱용)
    /// </summary>
    public ColorPalettePref(string contents)
        : this()
    {
        if (string.IsNullOrEmpty(contents) == true)
            return;

        string[] arrIndexPair = contents.Split(',');
        if (arrIndexPair.Length < 1)
        {
            return;
        }
    
        for (int i = 0; i < arrIndexPair.Length; ++i)
        {
            int v = 0;
            try
            {
                // Entries that fail to parse are skipped and duplicates are kept, so "12,x,7,7"
                // gives [12,7,7].
                v = int.Parse(arrIndexPair[i]);
                myFavoriteColors.Add(v);
            }
            catch
            {
                continue;
            }
        }
    }

    /// <summary>
    /// 문자열 변환
    /// </summary>
    public override string ToString()
    {
        string result = "";
        for (int i = 0; i < myFavoriteColors.Count; ++i)
        {
            result += myFavoriteColors[i].ToString() + ",";
        }

        if (result.Length > 0)
        {
            // Cuts the trailing comma, so [12,7] becomes "12,7" and an empty list becomes "".
            return result.Substring(0, result.Length - 1);
        }

        return result;
    }
}
