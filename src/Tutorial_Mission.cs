/*
 * Provides a tutorial instruction widget. Instantiate loads the TutorialWidget_Mission prefab,
 * fills in the progress bar, sprite, title and description, parents it under PanelForOverlay if
 * that exists, and pins it near the top-left corner. Start wires the close, previous and next
 * buttons. Each button calls OnHandleMissionFail, destroys the widget and then tells
 * TutorialManager where to go. Update polls CheckCompleteConditionMethod every frame, and on the
 * first true result it either swaps the widget for a Tutorial_Success dialog or lights the blink
 * sprite.
 */
using UnityEngine;

public class Tutorial_Mission : MonoBehaviour
{
	public delegate bool BoolDelegate();
	public delegate void VoidDelegate();
	
	/// <summary>
	/// Polled every frame by Update; a null value disables the check.
	/// </summary>
	public BoolDelegate CheckCompleteConditionMethod;
	public VoidDelegate OnHandleMissionFail;
	
	
	public SBButton closeButton;
	public SBButton nextButton;
	public SBButton prevButton;
	public UISprite mainSprite;
	public UISprite progressSprite;
	public UISprite blinkSprite;
	public UILabel titleLabel;
	public UILabel descLabel;
	
	public float m_progress;
	
	public bool BlinkNextButton { get; set; }
	
	/// <summary>
	/// Passed through unchanged to Tutorial_Success.Instantiate.
	/// </summary>
	int m_successDialogTypeIndex = 0;
	
	public bool m_isUsingSuccessDialog = true;
	
	public static Tutorial_Mission Instantiate( float progress,
									string spriteName=null,
									string title = "",
									string desc = null,
									bool useSuccessDialog = true, int successDialogTypeIndex = 0, bool showPrevBtn = true)
	{
		
		GameObject clone = Instantiate( Resources.Load("Tutorial/TutorialWidget_Mission") ) as GameObject;
		
		Tutorial_Mission mission = clone.GetComponent<Tutorial_Mission>();
		mission.m_progress = progress;
		mission.m_isUsingSuccessDialog = useSuccessDialog;
		mission.m_successDialogTypeIndex = successDialogTypeIndex;
		
		// Progress is a fraction of the widget width. With a width of 400 and progress 0.25, the
		// right anchor becomes 100, and the int cast truncates any remainder.
		mission.progressSprite.rightAnchor.absolute = (int)(mission.GetComponent<UIWidget>().width*progress);
		
		if(!showPrevBtn)
		{
			mission.prevButton.gameObject.SetActive(false);
		}
		
		if(!string.IsNullOrEmpty(spriteName))
		{
			mission.mainSprite.spriteName = spriteName;
		}
		else
		{
			// Without a main sprite, the description moves up by setting its top anchor to -44.
			mission.descLabel.topAnchor.absolute = -44;
		}
		
		if(!string.IsNullOrEmpty(desc))
		{
			mission.descLabel.text = desc;
		}

		if(!string.IsNullOrEmpty(title))
		{
			mission.titleLabel.text = title;
		}

		GameObject panel = GameObject.Find("PanelForOverlay");
		
		if(panel!=null)
		{
			clone.transform.SetParent(panel.transform);
		}
		
		clone.transform.localScale = Vector3.one;
		
		// Windows builds sit 130 below the top edge and other platforms 100, using integer halves
		// of the screen size. On a 1280x720 Windows screen this gives (-620, 230, 0). initLayout
		// repeats the same rule.
		if(Application.platform==RuntimePlatform.WindowsEditor || Application.platform==RuntimePlatform.WindowsPlayer)
			clone.transform.localPosition = new Vector3(-Screen.width/2 + 20, Screen.height/2 - 130, 0);
		else
			clone.transform.localPosition = new Vector3(-Screen.width/2 + 20, Screen.height/2 - 100, 0);
		
		
		return mission;
	}
	
	void initLayout()
	{
		if(Application.platform==RuntimePlatform.WindowsEditor || Application.platform==RuntimePlatform.WindowsPlayer)
			transform.localPosition = new Vector3(-Screen.width/2 + 20, Screen.height/2 - 130, 0);
		else
			transform.localPosition = new Vector3(-Screen.width/2 + 20, Screen.height/2 - 100, 0);
	}
	
	void Start()
	{
		if(BlinkNextButton)
		{
			blinkSprite.enabled = true;
		}
		
		// Removed again in OnDestroy, so a destroyed widget stops receiving size changes.
		Preferences.Instance.onScreenSizeChanged += initLayout;
		
		EventDelegate.Add( closeButton.onClick, delegate ()
		{
			// All three buttons report through OnHandleMissionFail, even the next button, and
			// destroy the widget before calling TutorialManager.
			if(OnHandleMissionFail!=null)
				OnHandleMissionFail();
			DestroyImmediate(gameObject);
			TutorialManager.Instance.Finish(); 
		} );
		
		EventDelegate.Add( prevButton.onClick, delegate ()
		{
			if(OnHandleMissionFail!=null)
				OnHandleMissionFail();
			DestroyImmediate(gameObject);
			TutorialManager.Instance.GoToPreviousTutorial(); 
		} );
		
		EventDelegate.Add( nextButton.onClick, delegate ()
		{
			if(OnHandleMissionFail!=null)
				OnHandleMissionFail();
			DestroyImmediate(gameObject);
			TutorialManager.Instance.GoToNextTutorial(); }
		);
	}
	
	void Update()
	{
		if(CheckCompleteConditionMethod!=null && CheckCompleteConditionMethod() )
		{
			// Cleared before acting so that success is handled only once, even if the widget
			// survives because the success dialog is off.
			CheckCompleteConditionMethod = null;
			
			if(m_isUsingSuccessDialog)
			{
				DestroyImmediate(gameObject);
				Tutorial_Success.Instantiate(m_progress, m_successDialogTypeIndex);
			}
			else
			{
				blinkSprite.enabled = true;
			}
		}		
	}
	
	void OnDestroy()
	{
		Preferences.Instance.onScreenSizeChanged -= initLayout;
	}
	
}
