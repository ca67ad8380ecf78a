/*
 * Shows a success widget whose progress bar and label depend on the arguments, then removes itself
 * one of two ways. Clicking close calls TutorialManager.Finish, while letting the 0.8-second timer
 * in Update run out calls GoToNextTutorial.
 */
using Beltarel.Core;
using UnityEngine;

public class Tutorial_Success : MonoBehaviour
{
	/// <summary>
	/// This holds the seconds left before the widget removes itself; Update subtracts each frame's
	/// deltaTime.
	/// </summary>
	float targetTime = 0.8f;
	public SBButton closeButton;
	public UISprite mainSprite;
	public UISprite progressSprite;

	public UILabel descLabel;
	public static Tutorial_Success Instantiate ( float progress, int typeIndex = 0)
	{
		GameObject gameObject = GameObject.Instantiate (Resources.Load ("Tutorial/TutorialWidget_Success")) as GameObject;
		Tutorial_Success t = gameObject.GetComponent<Tutorial_Success>();

		// The anchor is the widget width times progress, truncated to int; with width 300 and
		// progress 0.5 it becomes 150.
		t.progressSprite.rightAnchor.absolute = (int)(t.GetComponent<UIWidget> ().width * progress);

		// Any typeIndex other than 0, 1 or 2 leaves the prefab's sprite and label as they are.
		switch (typeIndex) {
		case 0:
			t.mainSprite.spriteName = "thumbs-up";
			t.descLabel.text = "Awesome!";
			break;
		case 1:
			t.mainSprite.spriteName = "thumbs-up";
			t.descLabel.text = "Great!";
			break;
		case 2:
			t.mainSprite.spriteName = "check";
			t.descLabel.text = "Nice work!";
			break;
		}
		

		GameObject panelOverlay = GameObject.Find ("PanelForOverlay");
		if (panelOverlay != null) {
				gameObject.transform.SetParent (panelOverlay.transform);
		}
		gameObject.transform.localScale = Vector3.one;
		// The offset uses integer halves of the screen size, so at 1920 by 1080 the local position
		// is (-940, 440, 0).
		gameObject.transform.localPosition = new Vector3 (-Screen.width/2+20, Screen.height/2 - 100, 0);

		return t;
	}

	void Start ()
	{
		EventDelegate.Add (closeButton.onClick, () => {
			DestroyImmediate (gameObject);
			TutorialManager.Instance.Finish ();
		});
	}

	void Update ()
	{
		targetTime -= Time.deltaTime;

		if (targetTime <= 0.0f) {
			// Destroying the object first stops later Update calls, so GoToNextTutorial runs once.
			DestroyImmediate(gameObject);
            TutorialManager.Instance.GoToNextTutorial ();
        }
	}
}
