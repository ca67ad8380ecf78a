/*
 * Parses one tab-separated line into a PartsUpdateInfo holding a package version and an update
 * mode. Empty or unparsable lines return null, and parse failures are logged.
 */
using System;
using Studio.DataModel.Info;
using UnityEngine;

namespace Studio.Application.Utility
{
    public static class PartsUpdateInfoUtility
    {
        public static PartsUpdateInfo ParseLine(string str)
        {
            try
            {
                if (string.IsNullOrEmpty(str))
                {
                    return null;
                }

                var ele = str.Split('\t');
                if (ele.Length == 0)
                {
                    return null;
                }

                // The first field must be an integer. Otherwise int.Parse throws, and the catch
                // logs the line and returns null.
                var packageVersion = int.Parse(ele[0]);
                var updateMode = UpdateModeT.Popup;
                if (ele.Length > 1)
                {
                    // Only 'silent', in any letter case, selects Silent. Any other second field,
                    // or none, means Popup, and later fields are ignored.
                    updateMode = ele[1].ToLower() == "silent" ? UpdateModeT.Silent : UpdateModeT.Popup;
                }

                return new PartsUpdateInfo(packageVersion, updateMode);
            }
            catch (Exception e)
            {
                Debug.LogException(new Exception($"Failed to parse Part Update in line {str}. \n{e.Message}"));
                return null;
            }
        }
    }
}
