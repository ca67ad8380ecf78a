/*
 * Toggles the show-by-step preference from a button and keeps it exclusive with submodel or
 * assembly editing. Turning show-by-step on ends that editing, and starting such editing turns
 * show-by-step off. Start subscribes both handlers and syncs the button once, and OnDestroy
 * removes them.
 */
using UnityEngine;

public class StepList_ShowByStep : MonoBehaviour
{
    [SerializeField] private SBButtonColor buttonViewMode;

    void OnClick()
    {
        // Only the preference is flipped here; the button and editing state follow through
        // handleChangedShowByStep.
        Preferences.Instance.BelleMexConfig.IsShowByStep = !Preferences.Instance.BelleMexConfig.IsShowByStep;
    }

    private void handleChangedShowByStep()
    {
        // Clearing both editing parts ends submodel or assembly editing when show-by-step is
        // turned on.
        if (Preferences.Instance.BelleMexConfig.IsShowByStep && SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
        {
            AssemblyManager.Instance.EditingPart = null;
            SubModelEditingManager.Instance.EditingPart = null;
        }
        buttonViewMode.IsChecked = Preferences.Instance.BelleMexConfig.IsShowByStep;
    }

    private void HandlePostEditingSubModelChanged()
    {
        if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly && Preferences.Instance.BelleMexConfig.IsShowByStep)
        {
            Preferences.Instance.BelleMexConfig.IsShowByStep = false;
        }
    }

    void Start()
    {
        EventDelegate.Add(Preferences.Instance.BelleMexConfig.onChangedShowByStep, handleChangedShowByStep);
        SubModelEditingManager.Instance.PostEditingSubModelChanged += HandlePostEditingSubModelChanged;

        // Applies the current preference to the button before any change event fires.
        handleChangedShowByStep();
    }

    void OnDestroy()
    {
        EventDelegate.Remove(Preferences.Instance.BelleMexConfig.onChangedShowByStep, handleChangedShowByStep);
        SubModelEditingManager.Instance.PostEditingSubModelChanged -= HandlePostEditingSubModelChanged;
    }
}
