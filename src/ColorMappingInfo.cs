/*
 * Plain record pairing one colour's integer code and name across four colour schemes; the
 * constructor leaves every field at its default.
 */
using UnityEngine;

public class ColorMappingInfo
{
    public int blColorId;
    public string blColorName;

    public int studioColorCode;
    public string studioColorName;

    public int lddColorCode;
    public string lddColorName;

    public int ldrawColorCode;
    public string ldrawColorName;

    public ColorMappingInfo()
    {

    }
}
