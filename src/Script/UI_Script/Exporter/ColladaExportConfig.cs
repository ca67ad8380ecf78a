/*
 * Stores the Collada export options in a ScriptableObject asset. It saves three of them to
 * PlayerPrefs as one comma-separated string of booleans, in the order includeStudLogo, CW,
 * rightHanded. filePath is not part of the saved string.
 */
using UnityEngine;

namespace Script.UI_Script.Exporter
{
    [CreateAssetMenu(fileName = "ColladaExportConfig", menuName = "Studio/Export/ColladaExportConfig", order = 1)]
    public class ColladaExportConfig : ScriptableObject
    {
        public bool CW = true;
        public string filePath;
        public bool includeStudLogo = true;
        public bool rightHanded = true;

        public void LoadFromPreference()
        {
            var configStruct = PlayerPrefs.GetString("ColladaExportConfig");
            if (!string.IsNullOrEmpty(configStruct))
            {
                var values = configStruct.Split(',');
                // bool.TryParse writes false on a malformed entry, so a bad value turns the flag
                // off rather than keeping its current value.
                if (values.Length > 0) bool.TryParse(values[0], out includeStudLogo);
                if (values.Length > 1) bool.TryParse(values[1], out CW);
                if (values.Length > 2) bool.TryParse(values[2], out rightHanded);
            }
            else
            {
                includeStudLogo = true;
                CW = true;
                // When nothing is stored, rightHanded becomes false, which differs from its field
                // initializer of true.
                rightHanded = false;
            }
        }

        public void SaveToPreference()
        {
            PlayerPrefs.SetString("ColladaExportConfig", $"{includeStudLogo},{CW},{rightHanded}");
        }
    }
}
