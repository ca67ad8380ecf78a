/*
 * Asks for a page range to which page design settings are applied, and reports that range through
 * onSubmit. Instantiate loads and places the dialog. Start finds its controls, prefills 1 up to
 * the total page count, and adds the tag filter and shadow that OnDestroy removes. The three
 * option check boxes only toggle their own fields and visuals; onSubmit receives just the yes/no
 * flag and the two page numbers.
 */
using UnityEngine;

public class Ins_PageDesign_ApplyToRangeDialog : MonoBehaviour
{
    public delegate void BoolDelegate(bool value, int startIndex, int endIndex);
    public BoolDelegate onSubmit;


    private SBButton m_optionBackground;
    private SBButton m_optionStepLayout;
	private SBButton m_optionPageOptions;
    private UIInput m_fromInput;
    private UIInput m_toInput;
    /// <summary>
    /// Every option starts switched on.
    /// </summary>
    private bool m_optionBackgroundValue = true;
    private bool m_optionStepLayoutValue = true;
	private bool m_optionPageOptionsValue = true;

    public static Ins_PageDesign_ApplyToRangeDialog Instantiate()
    {
        GameObject dialogObject = Instantiate(Resources.Load("InstructionMaker/PageLayout/Ins_PageDesign_ApplyToRangeDialog")) as GameObject;


        Ins_PageDesign_ApplyToRangeDialog script = dialogObject.GetComponent<Ins_PageDesign_ApplyToRangeDialog>();
        GameObject toParent = GameObject.Find("PanelForOverlay");

        if (toParent != null)
        {
            dialogObject.transform.SetParent(toParent.transform);
        }

        dialogObject.transform.localScale = Vector3.one;
        dialogObject.transform.localPosition = Vector3.zero;

        // Dragging is kept inside the panel of the first UI root.
        UIDragObject dragObject = dialogObject.GetComponent<UIDragObject>();
        dragObject.restrictWithinPanel = true;
        dragObject.contentRect = dialogObject.GetComponent<UIWidget>();
        dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();


        return script;
    }
    void OnDestroy()
    {
        //release focus
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }
    // Use this for initialization
    void Start()
    {
        //set tag filter to responding only this widget
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");

        SBButton submitButton = transform.Find("Panel").Find("Apply").GetComponent<SBButton>();
        SBButton cancelButton = transform.Find("Panel").Find("Cancel").GetComponent<SBButton>();
        EventDelegate.Add(submitButton.onClick, OnClickApply);
        EventDelegate.Add(cancelButton.onClick, OnClickCancel);

        //set input event listener
        Transform options = transform.Find("Panel").Find("Options");
        m_optionBackground = options.Find("Background").GetComponent<SBButton>();
        m_optionStepLayout = options.Find("StepLayout").GetComponent<SBButton>();
		m_optionPageOptions = options.Find("PageOptions").GetComponent<SBButton>();
        EventDelegate.Add(m_optionBackground.onClick, () =>
        {
            m_optionBackgroundValue = !m_optionBackgroundValue;
            UpdateCheckBoxValue(m_optionBackground, m_optionBackgroundValue);
        });

        EventDelegate.Add(m_optionStepLayout.onClick, () =>
        {
            m_optionStepLayoutValue = !m_optionStepLayoutValue;
            UpdateCheckBoxValue(m_optionStepLayout, m_optionStepLayoutValue);
        });

        EventDelegate.Add(m_optionPageOptions.onClick, () =>
        {
            m_optionPageOptionsValue = !m_optionPageOptionsValue;
            UpdateCheckBoxValue(m_optionPageOptions, m_optionPageOptionsValue);
        });

        Transform pageRange = transform.Find("Panel").Find("PageRange");
        m_fromInput = pageRange.Find("From").Find("Input").GetComponent<UIInput>();
        m_toInput = pageRange.Find("To").Find("Input").GetComponent<UIInput>();

        // The defaults cover every page, from 1 up to the card list's total.
        m_fromInput.value = "1";
        m_toInput.value = Ins_PageDesign_PageCardList.Current.GetTotalNumPages().ToString();

        UpdateCheckBoxValue(m_optionBackground, m_optionBackgroundValue);
        UpdateCheckBoxValue(m_optionStepLayout, m_optionStepLayoutValue);
        UpdateCheckBoxValue(m_optionPageOptions, m_optionPageOptionsValue);

        PanelForOverlay.ShowShadow();
    }

    void OnClickApply()
    {
        try
        {
            // int.Parse throws on text that is not a whole number. The catch then shows the
            // positive-number message and keeps the dialog open.
            int from = int.Parse(m_fromInput.value);
            int to = int.Parse(m_toInput.value);
            // The order check runs first, then the lower bound. For example, 3 to 2 reports the
            // order error, while 0 to 5 and -2 to -1 report the positive-number one.
            if (from > to)
            {
                OkayWindow.Instantiate("From value is larger than to value.", "Wrong Values in Page Range");
                return;
            }
            else if (from < 1)
            {
                OkayWindow.Instantiate("The values of page range should be positive numbers.", "Wrong Values in Page Range");
                return;
            }

            if (onSubmit != null)
            {
                // The range is passed one-based, as typed.
                onSubmit(true, from, to);
            }

            Destroy(gameObject);

        }
        catch
        {
            OkayWindow.Instantiate("The values of page range should be positive numbers.", "Wrong Values in Page Range");
            return;
        }
    }

    void OnClickCancel()
    {
        if (onSubmit != null)
        {
            // Cancel passes zero for both ends.
            onSubmit(false, 0, 0);
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Sets the visual state and IsChecked together so the look matches the bool. Pressed means
    /// checked and Normal means unchecked.
    /// </summary>
    void UpdateCheckBoxValue(SBButton checkBox, bool value)
    {
        if (value)
        {
            checkBox.SetState(SBButtonColor.State.Pressed, false);
        }
        else
        {
            checkBox.SetState(SBButtonColor.State.Normal, false);
        }
        checkBox.IsChecked = value;
    }
}
