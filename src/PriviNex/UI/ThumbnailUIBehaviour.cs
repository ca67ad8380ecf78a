using UnityEngine;

namespace PriviNex.UI
{
	public class ThumbnailUIBehaviour : MonoBehaviour
	{
		private DrawableElement _drawableElement;
		private LDrawPart _part;

		private void Start()
		{
			_drawableElement = gameObject.GetComponent<DrawableElement>();
			if (_part != null && _drawableElement != null)
			{
				_drawableElement.Draw(_part, 1, false, false, false, true);
			}
		}
	
		/// <summary>
		/// Only the first part is ever kept; later calls are ignored.
		/// </summary>
		public void SetPart(LDrawPart part)
		{
			if (_part == null)
			{
				_part = part;
				// Before Start has run, _drawableElement is null and the part is stored and
				// drawn when Start runs.
				if (_drawableElement != null)
				{
					_drawableElement.Draw(_part, 1, false, false, false, true);
				}
			}
		}

	}
}
