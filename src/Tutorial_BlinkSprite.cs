/*
 * Places a highlight sprite prefab over a UI widget and keeps every instance in a static list, so
 * tutorial steps can remove them all at once through DestroyAll.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Blink sprite
/// </summary>
public class Tutorial_BlinkSprite : MonoBehaviour
{	
	/// <summary>
	/// Entries are added in Instantiate and removed in OnDestroy.
	/// </summary>
	private static readonly List<GameObject> objectList = new List<GameObject>();
    public static Tutorial_BlinkSprite Instantiate(UIWidget targetWidget)
    {
        GameObject spriteObject = Object.Instantiate(Resources.Load("Tutorial/Tutorial_BlinkSprite")) as GameObject;
		Tutorial_BlinkSprite s = spriteObject.GetComponent<Tutorial_BlinkSprite>();
		
		s.GetComponent<UISprite>().width = targetWidget.width;
		s.GetComponent<UISprite>().height = targetWidget.height;
		// Same size as the target and one depth higher, so it draws above the widget.
		s.GetComponent<UISprite>().depth = targetWidget.depth + 1;
		
        spriteObject.transform.SetParent(targetWidget.transform);
        spriteObject.transform.localScale = Vector3.one;
        spriteObject.transform.position = targetWidget.transform.position;
		objectList.Add(spriteObject);
        return s;
    }
	
	void OnDestroy()
	{
		objectList.Remove(gameObject);
	}
	
	public static void DestroyAll()
	{
		// Destroy is deferred to the end of the frame, so OnDestroy removes entries only after
		// this loop ends and the list does not change while being iterated.
		foreach(var spriteObject in objectList)
		{
			Destroy(spriteObject);
		}
	}
}
