/*
 * Holds one viewport's orbit control, cameras, UI viewport and bounding-box drawers, and exposes
 * them read-only. Any reference left unassigned in the inspector is looked up among child
 * components when the component is reset in the editor or enabled. The background camera falls
 * back to the UI viewport's camera, or else to a child camera that clears to a solid colour. The
 * raycast camera falls back to the last camera in the ordered list.
 */
using UnityEngine;
using System.Collections.Generic;

public class ViewportCameraRig : MonoBehaviour {

	[SerializeField]
	private OrbitControl _orbitControl = null;
	public OrbitControl OrbitControl
	{
		get { return _orbitControl; }
	}	

	[SerializeField]
	private Camera _backgroundCamera	= null;
	public Camera BackgroundCamera
	{
		get { return _backgroundCamera; }
	}	

	[SerializeField]
	private Camera _raycastCamera		= null;
	public Camera RaycastCamera
	{
		get { return _raycastCamera; }
	}

	[SerializeField]
	private BoundBoxes_drawLines _boundingBoxDrawer		= null;
	public BoundBoxes_drawLines BoundingBoxDrawer
	{
		get { return _boundingBoxDrawer; }
	}

	[SerializeField]
	private BoundBoxes_drawLines _thickBoundingBoxDrawer = null;
	public BoundBoxes_drawLines ThickBoundingBoxDrawer
	{
		get { return _thickBoundingBoxDrawer; }
	}

	[SerializeField]
	private UIViewport _uiViewport = null;
	public UIViewport UIViewport
	{
		get { return _uiViewport; }
	}

	/// <summary>
	/// Order matters because the raycast camera defaults to the last entry. When filled
	/// automatically, it follows GetComponentsInChildren order.
	/// </summary>
	[SerializeField]
	private Camera[] _camerasOrderedList = null;

	public IList<Camera> Cameras
	{
		get { return _camerasOrderedList; }
	}

    void Reset()
    {
		SetupComponents();
	}

	void OnEnable()
	{
		SetupComponents();
	}

	/// <summary>
	/// Each lookup runs only for a field that is still null, so inspector assignments and earlier
	/// lookups are kept across OnEnable calls.
	/// </summary>
	private void SetupComponents()
	{
		if (_orbitControl == null)
		{
			_orbitControl = GetComponentInChildren<OrbitControl>();
		}
		if (_uiViewport == null)
		{
			_uiViewport = GetComponentInChildren<UIViewport>();
		}
		if (_camerasOrderedList == null)
		{
			_camerasOrderedList = GetComponentsInChildren<Camera>();
		}
		if (_backgroundCamera == null)
		{
			if (_uiViewport != null)
			{
				_backgroundCamera = _uiViewport.GetComponent<Camera>();
			}
			else if (_camerasOrderedList != null)
			{			
			    for (int i = 0; i < _camerasOrderedList.Length; ++i)
			    {
					// The first camera with SolidColor clear flags becomes the background camera.
					// If none qualifies, the field stays null and no error is logged.
					if (_camerasOrderedList[i].clearFlags == CameraClearFlags.SolidColor)	
					{
						_backgroundCamera = _camerasOrderedList[i];
						break;
					}
			    }
			}
			else 
			{
				Debug.LogError("No Background Camera could be found.");
			}
		}
		// The bounding-box drawers are never searched for, only reported, so they must be assigned
		// in the inspector.
		if (_boundingBoxDrawer == null)
		{
			Debug.LogError("No Bounding Box Drawer could be found.");
		}
		if (_thickBoundingBoxDrawer == null)
		{
			Debug.LogError("No Thick Bounding Box Drawer could be found.");
		}
		if (_raycastCamera == null)
		{
			// An empty camera list leaves the raycast camera null and logs an error instead of
			// indexing past the end.
			if (_camerasOrderedList != null && _camerasOrderedList.Length > 0)
			{
			    _raycastCamera = _camerasOrderedList[_camerasOrderedList.Length - 1];
			}
			else 
			{
				Debug.LogError("No Raycast Camera could be found.");
			}
		}
	}

}
