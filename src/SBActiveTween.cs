/*
 * Once IsSetToTween is set, counts elapsed milliseconds. When the count passes TimeOutValue it
 * clears the flag, deactivates the object and calls onFire.
 */
using UnityEngine;

public class SBActiveTween : MonoBehaviour {

    public delegate void VoidDelegate();
    public VoidDelegate onFire = null;

    bool m_isSetToTween = false;
    public bool IsSetToTween
    {
        get
        {
            return m_isSetToTween;
        }

        set
        {
            m_isSetToTween = value;
            // Setting the flag either way restarts the count.
            m_timer = 0;
        }
    }

    int m_timer = 0;
    int m_timeOutValue = 100;
    public int TimeOutValue
    {
        get
        {
            return m_timeOutValue;
        }

        set
        {
            m_timeOutValue = value;
        }
    }

    // Update is called once per frame
    void Update () {

        if (IsSetToTween)
        {
            
            // Truncation drops fractions. At 60 fps each frame adds 16, so the default 100 fires
            // on the seventh frame, at 112.
            m_timer+=(int)( Time.deltaTime * 1000 );
            if ( m_timer > TimeOutValue )
            {
                IsSetToTween = false;
                this.gameObject.SetActive(false);
                if (onFire != null)
                {
                    onFire();
                }
                
            }
        }

        
	}


}
