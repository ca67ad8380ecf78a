/*
 * Shows a yes/no dialog with a close button, loaded from Resources and placed under an overlay
 * panel. The dialog reports the choice through onSubmit(true or false) or onCancel and then
 * destroys itself. Start registers the "PopUpMessage" event filter, shows the overlay shadow,
 * wires the buttons and subscribes a keyboard handler; OnDestroy undoes each of these. With no
 * modifier held, Y, N, and Escape or C map to yes, no and cancel.
 */
using System;
using UnityEngine;

public class NPSSurveyInvitationWindow : MonoBehaviour
{
	public static NPSSurveyInvitationWindow Instantiate(int overlayIndex = 0)
	{
		GameObject window = UnityEngine.Object.Instantiate(Resources.Load("Dialogs/NPSInvitationWindow")) as GameObject;
		NPSSurveyInvitationWindow invitationWindow = window.GetComponent<NPSSurveyInvitationWindow>();
		GameObject overlay = null;
		// An overlayIndex of 0 picks PanelForOverlay, and any other value picks
		// PanelForOverlayDepth1.
		if (overlayIndex == 0)
		{
			overlay = GameObject.Find("PanelForOverlay");
		}
		else
		{
			overlay = GameObject.Find("PanelForOverlayDepth1");
		}
		if (overlay != null)
		{
			window.transform.SetParent(overlay.transform);
		}
		window.transform.localScale = Vector3.one;
		window.transform.localPosition = Vector3.zero;
		UIDragObject dragObject = window.GetComponent<UIDragObject>();
		dragObject.restrictWithinPanel = true;
		dragObject.contentRect = window.GetComponent<UIWidget>();
		// Dragging is kept inside the panel of the first UIRoot.
		dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
		// The dialog panel is placed two depth steps above the overlay so that it draws on top of
		// it.
		window.transform.Find("Panel").GetComponent<UIPanel>().depth = overlay.GetComponent<UIPanel>().depth + 2;
		return invitationWindow;
	}

	private void OnClickOkay()
	{
		if (this.onSubmit != null)
		{
			this.onSubmit(true);
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void OnClickNo()
	{
		if (this.onSubmit != null)
		{
			this.onSubmit(false);
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void OnClickCancel()
	{
		if (this.onCancel != null)
		{
			this.onCancel();
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void OnDestroy()
	{
		UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
		PanelForOverlay.HideShadow();
		// The handler is removed from both managers because Start subscribes to only one of them.
		// Removing a handler that was never added leaves a C# event unchanged.
		KeyboardShortCutManager.onKey -= this.HandleOnKey;
		Ins_KeyboardShortCutManager.onKey -= this.HandleOnKey;
	}

	private void Start()
	{
		UICamera.filterEventNotifyByTag.Add("PopUpMessage");
		UIButton yesButton = base.transform.Find("Panel").Find("Yes").GetComponent<UIButton>();
		UIButton noButton = base.transform.Find("Panel").Find("No").GetComponent<UIButton>();
		EventDelegate.Add(yesButton.onClick, new EventDelegate.Callback(this.OnClickOkay));
		EventDelegate.Add(noButton.onClick, new EventDelegate.Callback(this.OnClickNo));
		base.transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += delegate(GameObject obj)
		{
			this.OnClickCancel();
		};
		PanelForOverlay.ShowShadow();
		if (KeyboardShortCutManager.current != null)
		{
			KeyboardShortCutManager.onKey += this.HandleOnKey;
			return;
		}
		if (Ins_KeyboardShortCutManager.current != null)
		{
			Ins_KeyboardShortCutManager.onKey += this.HandleOnKey;
		}
	}

	private void HandleOnKey(KeyCode keyCode)
	{
		// The key is marked handled before any check, so every key is consumed while the dialog is
		// open, even one that is ignored.
		KeyboardShortCutManager.IsKeyHandled = true;
		if (KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsAlt)
		{
			return;
		}
		if (keyCode == KeyCode.Escape || keyCode == KeyCode.C)
		{
			this.OnClickCancel();
			return;
		}
		if (keyCode == KeyCode.N)
		{
			this.OnClickNo();
			return;
		}
		if (keyCode == KeyCode.Y)
		{
			this.OnClickOkay();
		}
	}

	public NPSSurveyInvitationWindow.VoidDelegate onCancel;

	public NPSSurveyInvitationWindow.BoolDelegate onSubmit;

	public delegate void VoidDelegate();

	public delegate void BoolDelegate(bool value);
}
