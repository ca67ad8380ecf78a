using Studio.Application.Configuration;
using Zenject;
using UnityEngine;

public class ToolBar_Mosaic : MonoBehaviour {
    /// <summary>
    /// Hides the button when the Mosaics feature is turned off. This runs during injection, before
    /// Start.
    /// </summary>
    [Inject]
    private void Init(IFeatureFlags featureFlags) {
        if (featureFlags.GetFlag(OptionalFeature.Mosaics)) {
            return;
        }

        gameObject.SetActive(false);
    }
    
    private void OnClick() {
        MenuHandler.Current.HandleImportMosaic();
    }
}
