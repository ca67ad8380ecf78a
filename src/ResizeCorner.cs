/*
 * While the pointer is over the handle, shows the resize cursor that matches pivotDirection, and
 * restores the normal cursor on exit. On enter, values other than the four listed leave the cursor
 * unchanged.
 */
using UnityEngine;

public class ResizeCorner : MonoBehaviour
{
	public DirectionT pivotDirection;

	private void OnHover(bool isOver)
	{
		if (isOver)
		{
			switch (pivotDirection)
			{
			case DirectionT.Horizontal:
				MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Resize_Horizontal);
				break;
			case DirectionT.Vertical:
				MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Resize_Vertical);
				break;
			case DirectionT.Diagonal_LeftTop:
				MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Resize_DiagonalLeftTop);
				break;
			case DirectionT.Diagonal_RightTop:
				MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Resize_DiagonalRightTop);
				break;
			}
		}
		else
		{
			MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
		}
	}
}
