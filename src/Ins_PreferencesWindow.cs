/*
 * A preferences window for the instruction maker. Instantiate loads its prefab from Resources,
 * parents it under "PanelForOverlay", and keeps the title-bar drag inside the first UIRoot's
 * panel. The onOkay and onCancel callbacks are static, so every instance shares them, and Current
 * points to the live window between Start and OnDestroy. Closing with IsChanged set asks whether
 * to save first.
 */
using UnityEngine;

public class Ins_PreferencesWindow : MonoBehaviour
{
	public delegate void VoidDelegate();

	public static VoidDelegate onOkay;

	public static VoidDelegate onCancel;

	public static Ins_PreferencesWindow Current;

	public bool IsChanged { get; set; }

	/// <summary>
	/// Requires a "PanelForOverlay" object in the scene and at least one UIRoot.
	/// </summary>
	public static Ins_PreferencesWindow Instantiate()
	{
		GameObject windowObject = (GameObject)Object.Instantiate(Resources.Load("InstructionMaker/Ins_PreferencesWindow"));
		windowObject.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
		windowObject.transform.localScale = Vector3.one;
		windowObject.transform.localPosition = Vector3.zero;
		UIDragObject uiDragObject = windowObject.transform.Find("Title").GetComponent<UIDragObject>();
		uiDragObject.restrictWithinPanel = true;
		uiDragObject.contentRect = windowObject.GetComponent<UIWidget>();
		uiDragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
		return windowObject.GetComponent<Ins_PreferencesWindow>();
	}

	public void OnHandleOkay()
	{
		if (onOkay != null)
		{
			onOkay();
		}
		Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Without changes the window just closes. Otherwise "save" runs onOkay and "don't save" runs
	/// onCancel, and the window is destroyed in both cases.
	/// </summary>
	public void OnHandleClose()
	{
		if (!IsChanged)
		{
			Object.Destroy(base.gameObject);
			return;
		}
		SaveNoCancelMessageDialog saveNoCancelMessageDialog = SaveNoCancelMessageDialog.Instantiate();
		saveNoCancelMessageDialog.Text = "Do you want to save any changes?";
		saveNoCancelMessageDialog.onSubmit = (SaveNoCancelMessageDialog.BoolDelegator)System.Delegate.Combine(saveNoCancelMessageDialog.onSubmit, (SaveNoCancelMessageDialog.BoolDelegator)delegate(bool isSave)
		{
			if (isSave)
			{
				if (onOkay != null)
				{
					onOkay();
				}
			}
			else if (onCancel != null)
			{
				onCancel();
			}
			Object.Destroy(base.gameObject);
		});
	}

	private void initEventListener()
	{
		EventDelegate.Add(base.transform.Find("Title").Find("CloseButton").GetComponent<UIButton>().onClick, OnHandleClose);
		EventDelegate.Add(base.transform.Find("Contents").Find("Okay").GetComponent<UIButton>().onClick, OnHandleOkay);
	}

	private void Start()
	{
		initEventListener();
		Current = this;
	}

	private void OnDestroy()
	{
		// Clears the shared Current reference.
		IsChanged = false;
		Current = null;
	}
}
