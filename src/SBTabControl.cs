/*
 * Keeps one tab active across button, content and sub-content lists matched by index. Awake wires
 * each button's click to OnClickTab and activates tab 0. A click finds the button's index and
 * calls SetActiveTab, which shows the matching content and sub-content, hides the rest, marks the
 * button and reports through onActived.
 */
using System.Collections.Generic;
using UnityEngine;

public class SBTabControl : MonoBehaviour {

   
    public List<SBButton> m_tabButtonList = new List<SBButton>();
    public List<GameObject> m_ContentList = new List<GameObject>();
    public List<GameObject> m_SubContentList = new List<GameObject>();//normall,it is in panel and behind the content,on top of the background

    public int ActivedTabIndex
    {
        get; set;
    }



    public delegate void IntDelegate(int index);
    public IntDelegate onActived = null;

    /// <summary>
    /// config the tabcontrol for the event responder
    /// </summary>
    /// 
    void OnClickTab(SBButton _btn)
    {
        // An unlisted button leaves -1, so every content is hidden and -1 is reported.
        ActivedTabIndex = -1;
        for (int i = 0; i < m_tabButtonList.Count; i++)
        {
            if (_btn == m_tabButtonList[i])
            {
                ActivedTabIndex = i;
            }
        }


        SetActiveTab(ActivedTabIndex);

    }

    public void ConfigTabControl()
    {
        foreach (SBButton _btn in m_tabButtonList)
        {
            // Calls OnClickTab by name, with the button passed as its argument.
            EventDelegate _event = new EventDelegate(this, "OnClickTab");

            EventDelegate.Parameter _param = new EventDelegate.Parameter();

            _param.obj = _btn;

            _param.expectedType = _btn.GetType();

            _event.parameters[0] = _param;

            EventDelegate.Add(_btn.onClick, _event);

        }

        
    }

    public bool m_disablePressedTab = false;

    public void SetActiveTab(int index, bool NotifyEvent = true)
    {
        // Runs to the longer of the button and content lists, checking each list's bounds on its
        // own. Sub-content entries beyond both lengths are left untouched.
        for (int i = 0; i < m_tabButtonList.Count || i < m_ContentList.Count; i ++ )
        {
            if (i == index)
            {
                //do highlight
                if (i < m_ContentList.Count)
                    m_ContentList[i].SetActive(true);

                if (i < m_SubContentList.Count)
                    m_SubContentList[i].SetActive(true);

                if (i < m_tabButtonList.Count)
                {
                    // With m_disablePressedTab, the active button is disabled and the others
                    // enabled. Otherwise the active button takes its pressed colour as default,
                    // and the others take their disabled colour.
                    if (m_disablePressedTab)
                    {
                        m_tabButtonList[i].isEnabled = false;
                    }
                    else
                    {
                        m_tabButtonList[i].defaultColor = m_tabButtonList[i].pressed;
                    }
                    
                }
                // ActivedTabIndex changes here only when index matches an entry.
                ActivedTabIndex = i;

                
            }
            else
            {
                if (i < m_ContentList.Count)
                    m_ContentList[i].SetActive(false);

                if (i < m_SubContentList.Count)
                    m_SubContentList[i].SetActive(false);

                if (i < m_tabButtonList.Count)
                {
                    if (m_disablePressedTab)
                    {
                        m_tabButtonList[i].isEnabled = true;
                    }
                    else
                    {
                        m_tabButtonList[i].defaultColor = m_tabButtonList[i].disabledColor;
                    }
                }

            }

        }

        // The single & evaluates both sides, but the outcome matches &&.
        if (null != onActived & NotifyEvent)
        {
            onActived(ActivedTabIndex);
        }
    }

	/// <summary>
	/// Selects tab 0 at startup; onActived fires only if already assigned.
	/// </summary>
	void Awake() 
	{
        ActivedTabIndex = -1;
        ConfigTabControl();
        SetActiveTab(0);
	}
}
