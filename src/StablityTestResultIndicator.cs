/*
 * Panel that shows the latest stability simulation counts. It hides itself in Awake but subscribes
 * there, so simulator change events can show it again. Each change sets visibility from
 * IsSimulationOn and refreshes the tab and labels. Switching tabs runs a test for that index, and
 * Close ends the simulation.
 */
using UnityEngine;

public class StablityTestResultIndicator : MonoBehaviour
{
	#region NGUI Components
	public UIWidget m_Widget_MainWidget;
	public UILabel m_Label_ClutchPowerInfo;
	public UILabel m_Label_ClutchPowerWarnings;
	public UILabel m_Label_ClutchPowerCautions;
	public UILabel m_Label_StablityInfo;
	public UILabel m_Label_DetachedSections;

	public SBTabControl m_TabControl;
	public SBButton m_Button_Close;
	#endregion
	
	#region Other Tools
	#endregion
	
	#region Properties
	#endregion
	
	#region Fields
	/// <summary>
	/// Makes the first active Update refresh the anchors once; later refreshes come from right
	/// panel size changes.
	/// </summary>
	bool m_isNeedUpdateAnchor = true;
	#endregion
	
	#region Private functions
	void initEventHandler()
	{
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize += this.UpdateAnchors;
		StabilitySimulator.onChanged += UpdateTestInfo;

		m_TabControl.onActived += HandleActiveTabChanged;
		EventDelegate.Add(m_Button_Close.onClick, HandleClickClose);
	}

	void OnDestroy()
	{
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= this.UpdateAnchors;
		StabilitySimulator.onChanged -= UpdateTestInfo;
	}
	#endregion
	
	#region Unity functions
	void Awake()
	{
		gameObject.SetActive(false);
		initEventHandler();
	}

	/// <summary>
	/// Update runs only while the panel is active.
	/// </summary>
	void Update()
	{
		if (m_isNeedUpdateAnchor)
		{
			this.UpdateAnchors();
		}
	}
	#endregion

	#region Static functions
	#endregion
	
	#region UI Event Handler
	void HandleActiveTabChanged(int index)
	{
		// Runs a test only when the tab differs from the last test and a menu handler exists.
		if (StabilitySimulator.Instance.LastTestIndex != index && MenuHandler.Current != null)
		{
			MenuHandler.Current.RunStabilityTest(index);
		}
	}

	void UpdateTestInfo()
	{
		gameObject.SetActive(StabilitySimulator.Instance.IsSimulationOn);
		if (StabilitySimulator.Instance.IsSimulationOn)
		{
            // The tab is synced with notification off. HandleActiveTabChanged would skip anyway,
            // because the index equals LastTestIndex.
            m_TabControl.SetActiveTab (StabilitySimulator.Instance.LastTestIndex, NotifyEvent: false);
			m_Label_ClutchPowerInfo.text = StabilitySimulator.Instance.NumOfClutchPowerIssues + " clutch power issues";
			m_Label_ClutchPowerWarnings.text = StabilitySimulator.Instance.NumOfClutchPowerWarnings + " warnings";
			m_Label_ClutchPowerCautions.text = StabilitySimulator.Instance.NumOfClutchPowerCautions + " cautions";
			m_Label_StablityInfo.text = StabilitySimulator.Instance.NumOfStablityIssues + " stability issues";
			m_Label_DetachedSections.text = StabilitySimulator.Instance.NumOfDetachedSections + " detached sections";
		}
	}
	void HandleClickClose()
	{
		StabilitySimulator.Instance.TerminateSimulation();
	}
	void UpdateAnchors()
	{
		m_Widget_MainWidget.UpdateAnchors();
		m_isNeedUpdateAnchor = false;
	}
	#endregion
}
