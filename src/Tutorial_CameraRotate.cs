/*
 * Camera-rotation mission helper. The constructor enables every viewport collider, hooks each
 * orbit control's rotation event and blocks input outside the scene. The first rotation unhooks
 * all viewports and sets the flag returned by CheckMissionIsCompleted; RestoreConfig is also the
 * failure handler.
 */
using UnityEngine;
using Script.UI_Script.Viewport;

public class Tutorial_CameraRotate
{
	public delegate bool BoolDelegate();

	private bool isCompleted = false;
    public BoolDelegate onComplete = null;

	private readonly ViewportsManager _viewportsManager;

	public Tutorial_CameraRotate(ViewportsManager viewportsManager)
    {
	    _viewportsManager = viewportsManager;
	    ConfigureInitialState();
    }

	public bool CheckMissionIsCompleted()
	{
		return isCompleted;
	}
	
	/// <summary>
	/// Unhooks first, so further rotations are ignored; calling RestoreConfig again is harmless
	/// because removing an absent delegate has no effect.
	/// </summary>
	public void OnHandleRotation()
	{
		RestoreConfig();
		isCompleted = true;
	}
	
	public void ConfigureInitialState()
	{
		foreach (Viewport viewport in _viewportsManager.ViewportList)
		{
			viewport.GetComponent<BoxCollider>().enabled = true;
            viewport.ViewportCameraRig.OrbitControl.onChangeRotation += OnHandleRotation;
		}

		Tutorial_EventGuard.BlockAllWOScene();
	}
	
	public void RestoreConfig()
	{
		foreach (Viewport viewport in _viewportsManager.ViewportList)
		{
			viewport.ViewportCameraRig.OrbitControl.onChangeRotation -= OnHandleRotation;
		}
	}
}
