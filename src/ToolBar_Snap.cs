/*
 * Toggle button for automatic part snapping. A release on the button flips UseSnapIn. The
 * onChangedSnapIn event then calls handleEvent, which sets the pressed look from the new value, so
 * the look follows the preference rather than the click. The tooltip names the action a click
 * would take.
 */
using System;
using Studio.Application.Services.Backend;
using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

public class ToolBar_Snap : MonoBehaviour
{
	/// <summary>
	/// FormerlySerializedAs keeps values saved under the old field name; the default applies when
	/// nothing is saved.
	/// </summary>
	[FormerlySerializedAs("_helpLink")] [SerializeField]
	private ExternalLinkKeyEnum _helpLinkKey = ExternalLinkKeyEnum.HELP_SNAPPING;
	
    SBButton button;

    bool isPressed;

    private void SetState(SBButtonColor.State state, bool immediate)
    {
        button.SetState(state, immediate);

        if (state == SBButtonColor.State.Pressed)
        {
            isPressed = true;
        }
        else
        {
            isPressed = false;
        }
    }

    private void OnHover(bool isOver)
    {
        if (!isPressed)
        {
            SBButtonColor.State state = isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal;
            SetState(state, false);
        }
    }

    /// <summary>
    /// The parameter hides the field, so the inner !isPressed checks read this parameter, which is
    /// false on release, and always reset to Normal.
    /// </summary>
    private void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else
         {
            if (UICamera.currentTouch.current == gameObject)
            {
                //Check for when we are "clicking" with a controller
                if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
                {
                    // A controller release toggles without a hover check; a mouse release also
                    // needs the pointer over this button.
                    OnClickItem();
                }
                else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == gameObject)
                {
                    OnClickItem();
                }
                else
                {
                    if (!isPressed)
                    {
                        SetState(SBButtonColor.State.Normal, false);
                    }
                }
            }
            else
            {
                if (!isPressed)
                {
                    SetState(SBButtonColor.State.Normal, false);
                }
            }
        }
    }


    void getComponents()
    {
        button = GetComponent<SBButton>();
    }

    private void OnClickItem()
    {
        // The look is updated through the onChangedSnapIn event, not here.
        Preferences.Instance.BelleMexConfig.UseSnapIn = !Preferences.Instance.BelleMexConfig.UseSnapIn;
    }


	void handleEvent() {
		
		if (Preferences.Instance.BelleMexConfig.UseSnapIn) {
			SetState(SBButtonColor.State.Pressed, false);
		}
		else {
			SetState(SBButtonColor.State.Normal, false);
		}	
	}



	void initEventHandler() {	
		Preferences.Instance.BelleMexConfig.onChangedSnapIn += handleEvent;
	}

	void OnDestroy() {
		Preferences.Instance.BelleMexConfig.onChangedSnapIn -= handleEvent;
	}

    void Start()
    {
        
		// Must come first, because SetState calls into the fetched button.
		getComponents();
		initEventHandler();
		// Sets the initial pressed look from the stored preference.
		handleEvent();
    }

    void OnTooltip(bool isShow)
    {
	    if (!isShow)
		    return;
	    
	    // On means the tooltip offers to turn snapping off, and the reverse.
	    if (Preferences.Instance.BelleMexConfig.UseSnapIn)
				Services.TooltipService.Instance.ShowTooltip("Turn off automatic part snapping", KeyboardShortcut.TOOL_SNAP, _helpLinkKey);
		else
				Services.TooltipService.Instance.ShowTooltip("Turn on automatic part snapping", KeyboardShortcut.TOOL_SNAP, _helpLinkKey);
    }
}
