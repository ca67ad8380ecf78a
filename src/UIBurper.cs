/*
 * Each Update advances one step: Hide deactivates the listed objects and moves to Show, Show
 * reactivates them and moves to Done, and Done deactivates this object when HideOnDone is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIBurper : MonoBehaviour
{
	public bool HideOnDone;
	public List<GameObject> onBurpUIGameObjects;

	BurpState _burpState;

	void Update ()
	{
		switch (_burpState)
		{
		case BurpState.Hide:
			foreach (GameObject g in onBurpUIGameObjects)
				g.SetActive (false);
			_burpState = BurpState.Show;
			break;

		case BurpState.Show:
			foreach (GameObject g in onBurpUIGameObjects)
				g.SetActive (true);
			_burpState = BurpState.Done;
			break;

		case BurpState.Done:
			if (HideOnDone)
				gameObject.SetActive (false);
			break;
		}
	}
}
