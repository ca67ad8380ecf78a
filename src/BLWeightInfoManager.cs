/*
 * Loads item weights from weightInfo.js in the application data directory into a dictionary keyed
 * by item number, then answers lookups from it. The private constructor runs loadData once. The
 * dictionary stays null when the file is absent, so every lookup then returns 0. Each loadData
 * call replaces the dictionary before parsing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Object = UnityEngine.Object;
using Entry = System.Collections.Generic.KeyValuePair<System.String, System.Collections.Generic.List<System.ValueTuple<System.String/* blitemno */, System.Int32/* part color */>>>;
using System.Linq;
using System.IO;
using Studio.Application.Configuration.Path;


public class BLWeightInfoManager
{
    private static BLWeightInfoManager _instance;

    Dictionary<string, float> weightInfoDic;

    /// <summary>
    /// An unknown item, or a missing file, gives a weight of 0.
    /// </summary>
    public float getWeightInfo(string blItemNo)
    {
        float weight = 0;
        // On a miss, TryGetValue leaves weight at 0; when the dictionary is null, ?. skips the
        // call.
        weightInfoDic?.TryGetValue(blItemNo, out weight);
        return weight;
    }

    private BLWeightInfoManager()
    {
        loadData();
    }

    public void loadData()
    {
        string path = StudioPathInfoManager.Instance.ApplicationDataDirectory + "weightInfo.js";
        if (!System.IO.File.Exists(path))
        {
            Debug.Log("No Weight Info File Exist");
            return;
        }

        Debug.Log("Load Weight Info");

        weightInfoDic = new Dictionary<string, float>();

        string txt = System.IO.File.ReadAllText(path);
        txt = txt.Replace("\r", "");
        string[] lines = txt.Split('\n');

        // A line without ':' or '}' makes IndexOf return -1, and Substring then throws.
        for (int i = 1; i < lines.Length - 1; i++)
        {
            string line = lines[i];

            //"3683" ===> 3683
            int startIndex = 0;
            int endIndex = line.IndexOf(':');
            string key = line.Substring(startIndex, endIndex - startIndex);
            key = key.Substring(1, key.Length - 2).Replace("\"", "");

            //weight:1.09}
            startIndex = endIndex + 2 + "weight:".Length;
            // The value starts two characters past the key's colon, plus the "weight:" label, and
            // runs to '}'; "3683":{weight:1.09} yields "1.09".
            endIndex = line.IndexOf("}");

            float weight = 0;
            // A weight that cannot be parsed is stored as 0 instead of stopping the load.
            try
            {
                weight = float.Parse(line.Substring(startIndex, endIndex - startIndex).Replace("\"", ""), System.Globalization.CultureInfo.InvariantCulture);

            }
            catch
            {

            }


            // Add throws on a duplicate key, which stops the load with the dictionary partly
            // filled.
            weightInfoDic.Add(key, weight);
        }
        Debug.Log("Completed Loading Weight Info: " + weightInfoDic.Count);
    }
}
