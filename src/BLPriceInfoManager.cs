/*
 * Loads a price table from priceInfo.js in the application data directory into a dictionary keyed
 * by item number and color, and answers lookups from it. The private constructor runs loadData
 * once, and loadData can be called again to rebuild the table from the file. getPriceInfo joins
 * its two arguments with a double underscore to form the key, so it only finds entries whose key
 * text in the file has that same form.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;
using Object = UnityEngine.Object;
using Studio.Application.Configuration.Path;

/// <summary>
/// One parsed record; the four price fields hold the p100, p500, p1000 and p10000 values of a line,
/// or 0 where that value does not parse as a number.
/// </summary>
public class PriceInfo
{
    public string blItemNo;
    public int colorId;
    public float price_100;
    public float price_500;
    public float price_1000;
    public float price_10000;
}

public class BLPriceInfoManager
{
    Dictionary<string, PriceInfo> priceInfoDic;

    public PriceInfo getPriceInfo(string blItemNo, int colorId)
    {
        PriceInfo priceInfo;
        string key = blItemNo + "__" + colorId;
        // Returns null both when no entry matches and when the first load found no file, since the
        // dictionary then stays unset. For item 3683 in color 13 the key looked up is 3683__13.
        if (priceInfoDic != null && priceInfoDic.TryGetValue(key, out priceInfo))
        {
            return priceInfo;
        }
        else
        {
            return null;
        }
    }

    private BLPriceInfoManager()
    {
        loadData();
    }

    public void loadData()
    {
        string path = StudioPathInfoManager.Instance.ApplicationDataDirectory + "priceInfo.js";
        if (!System.IO.File.Exists(path))
        {
            Debug.Log("No Price Info File Exist");
            return;
        }

        Debug.Log("Load Price Info");

        // A fresh dictionary is made on each load that finds the file, so a reload drops earlier
        // entries, while a missing file leaves the previous dictionary in place.
        priceInfoDic = new Dictionary<string, PriceInfo>();

        string txt = System.IO.File.ReadAllText(path);
        txt = txt.Replace("\r", "");
        string[] lines = txt.Split('\n');

        // The first and last elements of the split text are skipped, so every element in between
        // must be a single record line.
        for (int i = 1; i < lines.Length - 1; i++)
        {
            string line = lines[i];

            //"3683" ===> 3683
            int startIndex = 0;
            int endIndex = line.IndexOf(':');
            // The key is the text before the first colon with its first and last characters cut
            // off and any quotes removed.
            string key = line.Substring(startIndex, endIndex - startIndex);
            key = key.Substring(1, key.Length - 2).Replace("\"", "");

            //blItemNo:"3683"
            startIndex = endIndex + 2 + "blItemNo:".Length;
            // This search starts at the beginning of the line, so the first comma on the line must
            // be the one ending blItemNo; the later fields search from their own start index.
            endIndex = line.IndexOf(",");
            string blItemNo = line.Substring(startIndex, endIndex - startIndex).Replace("\"", "");

            //colorId:13,
            startIndex = endIndex + 2 + "colorId:".Length;
            endIndex = line.IndexOf(",", startIndex);
            string colorId = line.Substring(startIndex, endIndex - startIndex).Replace("\"", "");

            //p100:2.29,
            startIndex = endIndex + 2 + "p100:".Length;
            endIndex = line.IndexOf(",", startIndex);
            string p100 = line.Substring(startIndex, endIndex - startIndex).Replace("\"", "");

            //p500:5.59,
            startIndex = endIndex + 2 + "p500:".Length;
            endIndex = line.IndexOf(",", startIndex);
            string p500 = line.Substring(startIndex, endIndex - startIndex).Replace("\"", "");

            //p1000:none,
            startIndex = endIndex + 2 + "p1000:".Length;
            endIndex = line.IndexOf(",", startIndex);
            string p1000 = line.Substring(startIndex, endIndex - startIndex).Replace("\"", "");

            //p10000:none
            startIndex = endIndex + 2 + "p10000:".Length;
            // The last price ends at the first closing brace on the line.
            endIndex = line.IndexOf("}");
            string p10000 = line.Substring(startIndex, endIndex - startIndex).Replace("\"", "");

            PriceInfo info = new PriceInfo();
            info.blItemNo = blItemNo;
            // Parsing is done with no try/catch; a price such as "none" is stored as 0, while a
            // malformed line throws and stops the load, leaving a partly filled dictionary.
            info.colorId = int.Parse(colorId);
            // InvariantCulture makes a dot the decimal separator whatever the machine's locale, so
            // 2.29 reads as 2.29.
            float.TryParse(p100, NumberStyles.Float, CultureInfo.InvariantCulture, out info.price_100);
            float.TryParse(p500, NumberStyles.Float, CultureInfo.InvariantCulture, out info.price_500);
            float.TryParse(p1000, NumberStyles.Float, CultureInfo.InvariantCulture, out info.price_1000);
            float.TryParse(p10000, NumberStyles.Float, CultureInfo.InvariantCulture, out info.price_10000);

            // Dictionary.Add throws on a key already present, so a repeated key also stops the
            // load.
            priceInfoDic.Add(key, info);
        }
        Debug.Log("Completed Loading Price Info: " + priceInfoDic.Count);
    }
}
