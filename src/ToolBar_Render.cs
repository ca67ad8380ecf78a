/*
 * Shows a render-queue status badge on the toolbar and opens the render window when clicked. Start
 * caches the RenderManager singleton and draws the badge once. It then subscribes
 * UpdateQueueStatus to the manager's pause, progress and done-visibility events, and OnDestroy
 * removes those same three handlers. UpdateQueueStatus either hides the badge group or shows it
 * with one of four icons: idle, running, completed or error.
 */
using UnityEngine;
using Services;
using Studio.DataModel;

public class ToolBar_Render : MonoBehaviour
{
	/// <summary>
	/// Assigned in Start, so the most recently started instance is the one exposed here.
	/// </summary>
	public static ToolBar_Render Current;
	private RenderManager _renderManager;
	public UISprite m_QueueIcon_Completed;
	public UISprite m_QueueIcon_Error;
	public UISprite m_QueueIcon_Idle;
	public UISprite m_QueueIcon_Running;
	public UILabel m_QueueIcon_Running_Label;
	public UIWidget m_QueueIcons;

	public delegate void VoidDelegate();
	public VoidDelegate OnShow;

    void Start()
    {
		Current = this;
		_renderManager = RenderManager.Instance;
		// Drawing before subscribing makes the badge match the queue even if none of the events
		// ever fires.
		UpdateQueueStatus();
		_renderManager.onChangeQueuePaused += UpdateQueueStatus;
		_renderManager.onChangeQueueProgress += UpdateQueueStatus;
		_renderManager.onChangeShouldShowQueueDone += UpdateQueueStatus;
    }

	void OnDestroy()
	{
		// Null when Start never ran, so there are no handlers to remove.
		if (_renderManager != null)
		{
			_renderManager.onChangeQueuePaused -= UpdateQueueStatus;
			_renderManager.onChangeQueueProgress -= UpdateQueueStatus;
			_renderManager.onChangeShouldShowQueueDone -= UpdateQueueStatus;
		}
	}

	void OnClick()
	{
		//Load real render system
		if (MenuHandler.Current != null)
		{
			MenuHandler.Current.handleMenuSelection("Render Image", null);
		}

		// OnShow fires whether or not a MenuHandler was found.
		if (OnShow != null)
		{
			OnShow();
		}
	}

	void UpdateQueueStatus()
	{
		var queueFullList = _renderManager.RenderQueueFullList();
		// An empty queue hides only the group; the individual icons keep whatever active state
		// they last had.
		if (queueFullList.Count == 0)
		{
			m_QueueIcons.gameObject.SetActive(false);
			return;
		}

		if (_renderManager.IsPaused)
		{
			// Paused with work still waiting shows the idle icon.
			if (_renderManager.IsExistQueueToDo())
			{
				m_QueueIcon_Idle.gameObject.SetActive(true);
				m_QueueIcon_Running.gameObject.SetActive(false);
				m_QueueIcon_Completed.gameObject.SetActive(false);
				m_QueueIcon_Error.gameObject.SetActive(false);
				m_QueueIcons.gameObject.SetActive(true);
			}
			else
			{
				if (_renderManager.ShouldShowQueueDone)
				{

					bool foundIsError = false;
					// One done item that is not Finished is enough for the error icon. For
					// statuses Finished, Finished, Failed the loop breaks at the third item. An
					// empty done list leaves foundIsError false and shows completed.
					for (int i = 0; i < _renderManager.m_renderQueueDone.Count; i++)
					{
						RenderQueueItem item = _renderManager.m_renderQueueDone[i];
						if (item.QueueItemStatus != RenderStatus.Finished)
						{
							foundIsError = true;
							break;
						}
					}


					if (foundIsError)
					{
						m_QueueIcon_Idle.gameObject.SetActive(false);
						m_QueueIcon_Running.gameObject.SetActive(false);
						m_QueueIcon_Completed.gameObject.SetActive(false);
						m_QueueIcon_Error.gameObject.SetActive(true);
					}
					else
					{
						m_QueueIcon_Idle.gameObject.SetActive(false);
						m_QueueIcon_Running.gameObject.SetActive(false);
						m_QueueIcon_Completed.gameObject.SetActive(true);
						m_QueueIcon_Error.gameObject.SetActive(false);
					}

					

					m_QueueIcons.gameObject.SetActive(true);
				}
				else
				{
					m_QueueIcons.gameObject.SetActive(false);
				}
			}
		}
		else
		{
			// While not paused, the label shows how many items are still to do; four waiting items
			// show "4".
			m_QueueIcon_Running_Label.text = _renderManager.m_renderQueueToDo.Count.ToString();
			m_QueueIcon_Idle.gameObject.SetActive(false);
			m_QueueIcon_Running.gameObject.SetActive(true);
			m_QueueIcon_Completed.gameObject.SetActive(false);
			m_QueueIcon_Error.gameObject.SetActive(false);
			m_QueueIcons.gameObject.SetActive(true);
		}
	}
}
