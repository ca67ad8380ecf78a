/*
 * At startup, Awake has the preferences' A/B test config assign a tester type from the
 * RuntimeTestConfig asset. The resulting type is then written back into the asset's testerType
 * field, so both hold the same value.
 */
using UnityEngine;

public class RuntimeConfig : MonoBehaviour {
    
    public ScriptableObject runtimeTestConfig;

    private void Awake() {
        var config = RuntimeTestConfig.Instance;
        Preferences.Instance.ABTestConfig.AssignTesterType(config);
        config.testerType = Preferences.Instance.ABTestConfig.TesterType;
    }
}

[CreateAssetMenu(menuName = "ScriptableObjects/RuntimeTestConfig")]
public class RuntimeTestConfig : ScriptableSingleton<RuntimeTestConfig> {
    public enum ABTestOverwriteMethodT {
        ChangeRatio,
        NewTest
    }

    public bool enableABTest_Thumbnail;
    
    public ABTestOverwriteMethodT abTest_OverwriteMethod;
    public float abTest_ratio_A = 0.15f;
    public float abTest_ratio_B = 0.15f;
    public string abTest_VersionDate_Str = "0.0.0_0";

    public Script.Preference.ABTestConfig.TesterTypeT testerType = Script.Preference.ABTestConfig.TesterTypeT.TBD;
}
