/*
 * Loads the start prompt prefab from Resources, parents it under PanelForOverlay when that object
 * exists, and reports the choice through onSubmit. Close and not-now destroy the widget and pass
 * false; start passes true and leaves the widget in place.
 */
using UnityEngine;

public class Tutorial_Start : MonoBehaviour
{
	
	public delegate void BoolDelegate (bool booleanValue);

	public BoolDelegate		onSubmit;

	public SBButton			closeButton;
	public SBButton			startButton;
	public SBButton			notNowButton;

	public static Tutorial_Start Instantiate ()
	{
		GameObject gameObject = GameObject.Instantiate (Resources.Load ("Tutorial/TutorialWidget_Start")) as GameObject;
		Tutorial_Start t = gameObject.GetComponent<Tutorial_Start> ();

		GameObject panelOverlay = GameObject.Find ("PanelForOverlay");
		if (panelOverlay != null) {
				gameObject.transform.SetParent (panelOverlay.transform);
		}
		// SetParent keeps the world transform by default, so scale and local position are reset to
		// sit at the parent's origin at unit scale.
		gameObject.transform.localScale = Vector3.one;
		gameObject.transform.localPosition = Vector3.zero;

		return t;
	}

	void Start ()
	{
		EventDelegate.Add (closeButton.onClick, () => {
            DestroyImmediate (gameObject);
            if (onSubmit != null)
				onSubmit (false);
		});

		EventDelegate.Add (notNowButton.onClick, () => {
            DestroyImmediate (gameObject);
			if (onSubmit != null)
				onSubmit (false);
		});

		EventDelegate.Add (startButton.onClick, () => {
			if (onSubmit != null)
				onSubmit (true);
		});
	}
}
