/*
 * Acts as one tab in a group. Clicking an unselected tab deselects each listed sibling, shows its
 * own indicator and content, and notifies a target object. The layout refresh is deferred to the
 * next Update through a flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PriviNex.UI
{
	public class TabButtonUIBehaviour : MonoBehaviour
	{
		[SerializeField] private GameObject indicator;
		[SerializeField] private GameObject content;
		[SerializeField] private GameObject resizeRoot;
		[SerializeField] private GameObject notifyTarget;
		
		public bool selected;
		public List<TabButtonUIBehaviour> siblings = new List<TabButtonUIBehaviour>();
		private bool _triggerUpdate;

		private void Start()
		{
			// Tabs not marked selected start hidden, which also sends TabClosed to the target.
			if(!selected)
				Deselect();
		}

		private void Select()
		{
			foreach (var sibling in siblings)
			{
				// Every sibling is deselected, even one already closed, so each one sends
				// TabClosed again.
				sibling.Deselect();
			}
			
			selected = true;
			indicator.SetActive(true);
			content.SetActive(true);
			// The anchor and reposition broadcast waits for Update, after the content has been
			// activated this frame.
			_triggerUpdate = true;
			if (notifyTarget != null)
			{
				// DontRequireReceiver avoids an error when the target has no TabOpened handler.
				notifyTarget.SendMessage("TabOpened", SendMessageOptions.DontRequireReceiver);
			}
		}

		private void Update()
		{
			if (_triggerUpdate)
			{
				_triggerUpdate = false;
				// Without a resize root, the flag is simply cleared.
				if (resizeRoot)
				{
					resizeRoot.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
					resizeRoot.BroadcastMessage("Reposition", SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		private void Deselect()
		{
			if (notifyTarget != null)
			{
				notifyTarget.SendMessage("TabClosed", SendMessageOptions.DontRequireReceiver);
			}
			indicator.SetActive(false);
			content.SetActive(false);
			
			selected = false;
			_triggerUpdate = true;
		}

		private void OnClick()
		{
			// Clicking the tab that is already selected does nothing.
			if(!selected)
				Select();
		}
	}
}
