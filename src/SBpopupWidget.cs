/*
 * Attaches a content object with a UITexture under this transform, offsets it by half its size
 * toward the chosen position, draws it at depth 100, and destroys it again on close.
 */
using UnityEngine;

public class SBpopupWidget : MonoBehaviour
{
	public enum Position
	{
		RightTop,
		RightBottom,
		LeftBottom
	}
	
	public Position position = Position.RightBottom;
	
	public int padding = 0;
	
	public bool isOpened;
	private GameObject mChild;
	
	// Use this for initialization
	void Start()
	{
	}
	
	public void openWidget ( GameObject goContent )
	{			
		mChild = goContent;
		mChild.transform.parent = transform;
		
		var goHeight = mChild.transform.GetComponent<UITexture>().height;
		var goWidth = mChild.transform.GetComponent<UITexture>().width;
		if ( position == Position.RightBottom )
		{
			// E.g. a 100x60 texture at RightBottom lands at (50, -30, 0); integer halves drop odd
			// remainders.
			mChild.transform.localPosition = new Vector3 ( goWidth / 2 , goHeight / 2 * -1 , 0 );
			mChild.transform.localScale = new Vector3 ( 1 , 1 , 1 );			
		}
		
		if ( position == Position.LeftBottom )
		{
			mChild.transform.localPosition = new Vector3 ( - ( goWidth / 2 ) , goHeight / 2 * -1 , 0 );
			mChild.transform.localScale = new Vector3 ( 1 , 1 , 1 );			
		}
		
		if ( position == Position.RightTop )
		{
			mChild.transform.localPosition = new Vector3 ( goWidth / 2 , goHeight / 2 , 0 );
			mChild.transform.localScale = new Vector3 ( 1 , 1 , 1 );			
		}
		
		mChild.transform.GetComponent<UITexture>().depth = 100;
		
		isOpened = true;
	}
	
	public void closeWidget ( GameObject goContent)
	{
		// Destroys the stored content, whatever object is passed in.
		if ( mChild != null )
		{
			DestroyImmediate ( mChild );
			isOpened = false;
		}
	}
	
}
