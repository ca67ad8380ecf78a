/*
 * Switches a preferences panel between its General, Appearance and Input tabs. Start finds the
 * three tab buttons among its children by name, hooks their clicks, and selects General. Each
 * click handler shows one content object, hides the others that are assigned, and recolors the
 * buttons so the chosen tab stands out.
 */
using UnityEngine;

public class PreferenceTabBar : MonoBehaviour
{
    public GameObject GeneralContent;

    public GameObject AppearanceContent;

    public GameObject InputContent;

    public GameObject ExportContent;

    #region Enhanced by Internals

    /// <summary>
    /// Assigned in Start from the child objects; the click handlers use these buttons without null
    /// checks, so those handlers rely on Start having run first.
    /// </summary>
    private SBButton generalBtn;

    private SBButton appearanceBtn;

    private SBButton inputBtn;

    private SBButton exportBtn;

    #region general
    void OnClickGeneral()
    {
        if (AppearanceContent != null)
        {
            AppearanceContent.SetActive(false);
        }

        if (InputContent != null)
        {
            InputContent.SetActive(false);
        }

        if (GeneralContent != null)
        {
            GeneralContent.SetActive(true);
        }
        // The selected tab is marked by setting its resting color to its pressed color, while the
        // other buttons rest at their disabled color.
        generalBtn.defaultColor = generalBtn.pressed;
        appearanceBtn.defaultColor = appearanceBtn.disabledColor;
        inputBtn.defaultColor = inputBtn.disabledColor;
        
    }
    #endregion general
    #region appearance
    void OnClickAppearance()
    {
        if (InputContent != null)
        {
            InputContent.SetActive(false);
        }

        if (GeneralContent != null)
        {
            GeneralContent.SetActive(false);
        }

        if (AppearanceContent != null)
        {
            AppearanceContent.SetActive(true);
        }

        inputBtn.defaultColor = inputBtn.disabledColor;
        generalBtn.defaultColor = generalBtn.disabledColor;
        appearanceBtn.defaultColor = appearanceBtn.pressed;

    }
    #endregion appearance

    #region input
    void OnClickInput()
    {
        if (InputContent != null)
        {
            InputContent.SetActive(true);
        }

        if (GeneralContent != null)
        {
            GeneralContent.SetActive(false);
        }

        if (AppearanceContent != null)
        {
            AppearanceContent.SetActive(false);
        }

        if(ExportContent != null)
        {
            ExportContent.SetActive(false);
        }

        inputBtn.defaultColor = inputBtn.pressed;
        generalBtn.defaultColor = generalBtn.disabledColor;
        appearanceBtn.defaultColor = appearanceBtn.disabledColor;
        if (exportBtn != null)
        {
            exportBtn.defaultColor = appearanceBtn.disabledColor;
        }
    }
    #endregion input
    // Use this for initialization
    void Start ()
    {
        // Each lookup needs a child with that exact name carrying an SBButton; if Find returns
        // null, GetComponent on it throws and the handlers below are never registered.
        generalBtn = transform.Find("General").GetComponent<SBButton>();
        appearanceBtn = transform.Find("Appearance").GetComponent<SBButton>();
        inputBtn = transform.Find("Input").GetComponent<SBButton>();
        
        EventDelegate.Add(generalBtn.onClick, OnClickGeneral);
        EventDelegate.Add(appearanceBtn.onClick, OnClickAppearance);
        EventDelegate.Add(inputBtn.onClick, OnClickInput);

        // Runs the General handler once at startup, so the initial visible content and button
        // colors match a click on General.
        OnClickGeneral();
	}

    #endregion Enhanced by Internals
}
