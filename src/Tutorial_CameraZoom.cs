/*
 * Camera-zoom mission helper. The constructor enables every viewport collider, hooks each orbit
 * control's zoom event and blocks input outside the scene. The first zoom unhooks all viewports
 * and sets the flag returned by CheckMissionIsCompleted; RestoreConfig is also the failure
 * handler.
 */
using UnityEngine;
using Script.UI_Script.Viewport;

public class Tutorial_CameraZoom
{
	public delegate bool BoolDelegate();

	private bool isCompleted = false;
    public BoolDelegate onComplete = null;
		
	private readonly ViewportsManager _viewportsManager;

	public Tutorial_CameraZoom(ViewportsManager viewportsManager) {
		_viewportsManager = viewportsManager;
		ConfigureInitialState();
	}

	public bool CheckMissionIsCompleted()
	{
		return isCompleted;
	}
	
	/// <summary>
	/// Unhooks first, so further zooms are ignored; calling RestoreConfig again is harmless because
	/// removing an absent delegate has no effect.
	/// </summary>
	public void OnHandleZoom()
	{
		RestoreConfig();
		isCompleted = true;
	}
	
	public void ConfigureInitialState()
	{
        foreach (Viewport viewport in _viewportsManager.ViewportList)
        {
            viewport.GetComponent<BoxCollider>().enabled = true;
            viewport.ViewportCameraRig.OrbitControl.onChangeZoom += OnHandleZoom;
        }

        Tutorial_EventGuard.BlockAllWOScene();
    }
	
	public void RestoreConfig()
	{
        foreach (Viewport viewport in _viewportsManager.ViewportList)
        {
            viewport.ViewportCameraRig.OrbitControl.onChangeZoom -= OnHandleZoom;
        }
    }
}
