/*
 * Camera-pan mission helper. The constructor enables every viewport collider, hooks each orbit
 * control's pan event and blocks input outside the scene. The first pan unhooks all viewports and
 * sets the flag returned by CheckMissionIsCompleted; RestoreConfig also serves as the mission's
 * failure handler.
 */
using UnityEngine;
using Script.UI_Script.Viewport;

public class Tutorial_CameraPan
{
	public delegate bool BoolDelegate();

	private readonly ViewportsManager _viewportsManager;
	private bool isCompleted = false;
    public BoolDelegate onComplete = null;

    public Tutorial_CameraPan(ViewportsManager viewportsManager)
    {
        _viewportsManager = viewportsManager;
        ConfigureInitialState();
    }

	public bool CheckMissionIsCompleted()
	{
		return isCompleted;
	}
	
	/// <summary>
	/// Unhooks before marking done, so further pans are ignored; a later RestoreConfig call does
	/// nothing because removing an absent delegate has no effect.
	/// </summary>
	public void OnHandlePan()
	{
		RestoreConfig();
		isCompleted = true;
	}
	
	public void ConfigureInitialState()
	{
        foreach (Viewport viewport in _viewportsManager.ViewportList)
        {
            viewport.GetComponent<BoxCollider>().enabled = true;
            viewport.ViewportCameraRig.OrbitControl.onChangePan += OnHandlePan;
        }

        Tutorial_EventGuard.BlockAllWOScene();
    }
	
	public void RestoreConfig()
	{
        foreach (Viewport viewport in _viewportsManager.ViewportList)
        {
            viewport.ViewportCameraRig.OrbitControl.onChangePan -= OnHandlePan;
        }
    }
}
