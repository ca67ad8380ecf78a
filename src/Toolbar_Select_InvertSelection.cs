/*
 * A click inverts the selection through MenuHandler.Current and does nothing when no MenuHandler
 * exists.
 */
using UnityEngine;

public class Toolbar_Select_InvertSelection : MonoBehaviour
{
	public void OnClick()
	{
		if (MenuHandler.Current != null)
		{
			MenuHandler.Current.InvertSelection();
		}
	}
}
