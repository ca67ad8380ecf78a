using Studio.Application.Configuration;
using Zenject;
using UnityEngine;

public class ToolBar_Instruction : MonoBehaviour {
    /// <summary>
    /// Hides the button when the Instructions feature is turned off. This runs during injection,
    /// before Start.
    /// </summary>
    [Inject]
    private void Init(IFeatureFlags featureFlags) {
        if (featureFlags.GetFlag(OptionalFeature.Instructions)) {
            return;
        }

        gameObject.SetActive(false);
    }

    private void OnClick() {
        MenuHandler.Current.HandleInstMaker();
    }
}
