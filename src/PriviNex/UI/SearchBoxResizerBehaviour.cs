/*
 * While the search input has focus, this hides a companion object and moves the widget's right
 * anchor to a fixed offset. Both are restored when the input loses focus.
 */
using UnityEngine;

namespace PriviNex.UI
{
	public class SearchBoxResizerBehaviour : MonoBehaviour
	{
		[SerializeField] private UIInput input;
		[SerializeField] private GameObject hideObject;

		private UIWidget _widget;
		private int _rightAnchor;
		/// <summary>
		/// Right anchor offset used while the input is selected.
		/// </summary>
		private const int k_RightAnchor = -16;
	
		private void Start()
		{
			_widget = gameObject.GetComponent<UIWidget>();

			if (input != null)
			{
				input.onSelected.Add(new EventDelegate(OnSelected));
				input.onDeselected.Add(new EventDelegate(OnDeselected));
			}
		}

		void OnSelected()
		{
			if (hideObject != null)
			{
				hideObject.SetActive(false);
			}

			if (_widget != null)
			{
				// The current offset is saved so OnDeselected can put it back.
				_rightAnchor = _widget.rightAnchor.absolute;
				_widget.rightAnchor.absolute = k_RightAnchor;
			
				// Broadcasting to the parent makes the widget and its siblings re-anchor against
				// the changed offset.
				gameObject.transform.parent.BroadcastMessage("UpdateAnchors");
			
				input.UpdateLabel();
			}
		}

		void OnDeselected()
		{
			if (hideObject != null)
			{
				hideObject.SetActive(true);
			}
		
			// Restores the offset that OnSelected saved.
			_widget.rightAnchor.absolute = _rightAnchor;
			gameObject.transform.parent.BroadcastMessage("UpdateAnchors");
		}
	}
}
