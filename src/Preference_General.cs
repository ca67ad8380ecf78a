/*
 * Binds the General tab of the preferences window to base-plate, price-guide, currency and
 * editor-flag settings, writing each change straight into the live preference objects as the user
 * makes it. Zenject passes in the two preference interfaces through Init; Start then finds the UI
 * children by path, fills the controls from current values, takes a snapshot of every value, and
 * wires up the click and input handlers. Every handler marks the window as changed. If the window
 * raises OnCancel, HandleCancel writes the snapshot back, so Cancel undoes edits that were already
 * applied live.
 */
using Studio.Application.Preferences;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.PreferencesFramework;
using System;
using UnityEngine;
using Zenject;
using ItemCondition = Studio.NorveVik.Enums.Catalog.ItemCondition;

public class Preference_General : MonoBehaviour
{
    /// <summary>
    /// Supplied by Init before Start runs; holds whether the base plate sizes itself automatically
    /// and the manual X and Z stud sizes.
    /// </summary>
    private IBasePlatePreferences _basePlatePreferences;

    private IPriceGuidePreferences _priceGuidePreferences;

    private SBButton autoRecovoery_CheckBox;

    private Transform baseplate_autoResizeChooseSizeRadio_Tr;

    private Transform baseplate_autoResizeOnRadio_Tr;

    private Transform baseplate_Size_Tr;

    private UIInput baseplate_SizeXInput;

    private UIInput baseplate_SizeZInput;

    private SBButton brickInserting_CheckBox;

    private Transform currency_DropDownMenu_Tr;

    /// <summary>
    /// Reused as a plain menu-selection forwarder for the expand/collapse dropdown, not for
    /// currency.
    /// </summary>
    [SerializeField]
    private Preference_Currency expandAll_DropDown;

    private Transform generalSettings_Tr;

    private SBButton groundElevation_CheckBox;

    [SerializeField]
    private SBButton GroupSimilarIssuesButton;

    /// <summary>
    /// The m_original fields and _originalPriceGuidePrefs are the values read in initComponenets;
    /// HandleCancel copies them back.
    /// </summary>
    private bool m_originalAutoRecovery;

    private bool m_originalBrickInserting;

    private bool m_originalGroundElevation;

    private bool m_originalRunPartValidator;

    private bool m_originalGroupSimilarIssues;

    private bool m_originalExpandAll;

    private Studio.DataModel.Info.CurrencyInfo m_originalCurrency;

    private bool m_originalPriceGuideFallback;

    private int m_originalDefaultStudSizeX;

    private int m_originalDefaultStudSizeZ;

    private bool m_originalIsAutoResizable;

    private Studio.DataModel.Preferences.Data.PriceGuidePreferencesData _originalPriceGuidePrefs;

    /// <summary>
    /// Can be set in the inspector; otherwise getComponents looks for it on a parent.
    /// </summary>
    [SerializeField]
    private PreferencesWindow preferencesWindow;

    private Transform priceGuide_currentRadio_Tr;

    private Transform priceGuide_lastSixMonthsRadio_Tr;

    private Transform priceGuide_new_Tr;

    private Transform priceGuide_used_Tr;

    [SerializeField]
    private SBButton PriceGuideFallbackOptionCheckBoxButton;

    [SerializeField]
    private SBButton RunPartValidatorButton;

    /// <summary>
    /// Runs on the window's OnCancel and restores every tracked setting to its value when the tab
    /// started. The currency goes back to exactly the stored DefaultCurrency, so null is restored
    /// as null, not as the id-1 currency that the label may have shown.
    /// </summary>
    void HandleCancel()
    {
        Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick = m_originalBrickInserting;
        Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery = m_originalAutoRecovery;
        Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation = m_originalGroundElevation;
        Preferences.Instance.BelleMexConfig.RunPartValidatorOnLoad = m_originalRunPartValidator;
        Preferences.Instance.BelleMexConfig.GroupSimilarIssues = m_originalGroupSimilarIssues;
        Preferences.Instance.BelleMexConfig.ExpandAll = m_originalExpandAll;
        ICurrencyInfoService.Instance.DefaultCurrency = m_originalCurrency;
        _priceGuidePreferences.Data = _originalPriceGuidePrefs;
        _priceGuidePreferences.EnableDataSourceFallback.Value = m_originalPriceGuideFallback;
        _basePlatePreferences.IsAutoSized.Value = m_originalIsAutoResizable;
        _basePlatePreferences.ManualStudSizeX.Value = m_originalDefaultStudSizeX;
        _basePlatePreferences.ManualStudSizeZ.Value = m_originalDefaultStudSizeZ;
    }

    void Start()
    {
        getComponents();
        initComponenets();
        initEventListener();
    }

    /// <summary>
    /// Signature matches the generic ValueChanged event; it ignores both values and rereads all
    /// state, so it also refreshes the view when HandleCancel restores IsAutoSized.
    /// </summary>
    private void BasePlateValueChanged<T>(T oldValue, T newValue)
    {
        updateBaseplateOption();
    }

    /// <summary>
    /// Refreshes the base-plate controls from the preferences. When auto-sizing is on, the size
    /// area is shown as Disabled and both input colliders are turned off so the fields cannot be
    /// clicked; when it is off, they are back to Normal and editable.
    /// </summary>
    private void updateBaseplateOption()
    {
        bool value = _basePlatePreferences.IsAutoSized.Value;
        baseplate_autoResizeOnRadio_Tr.Find("RadioButton").GetComponent<SBButton>().IsChecked = value;
        baseplate_autoResizeChooseSizeRadio_Tr.Find("RadioButton").GetComponent<SBButton>().IsChecked = !value;

        foreach (SBButtonColor sBButtonColor in this.baseplate_Size_Tr.GetComponents<SBButtonColor>())
        {
            sBButtonColor.SetState(value ? SBButtonColor.State.Disabled : SBButtonColor.State.Normal, false);
        }

        this.baseplate_SizeXInput.GetComponent<BoxCollider>().enabled = !value;
        this.baseplate_SizeZInput.GetComponent<BoxCollider>().enabled = !value;

        // Passing false as NGUI's notify flag stops onChange from firing, so refreshing the text
        // does not write back to the preferences or mark the window changed.
        this.baseplate_SizeXInput.Set(_basePlatePreferences.ManualStudSizeX.Value.ToString(), false);
        this.baseplate_SizeZInput.Set(_basePlatePreferences.ManualStudSizeZ.Value.ToString(), false);
    }

    /// <summary>
    /// Each radio is checked only when its enum value matches the preference, so values other than
    /// these four leave both buttons of that pair unchecked.
    /// </summary>
    private void updatePriceGuideOption()
    {
        this.priceGuide_new_Tr.Find("RadioButton").GetComponent<SBButton>().IsChecked = (_priceGuidePreferences.ItemCondition.Value == ItemCondition.New);
        this.priceGuide_used_Tr.Find("RadioButton").GetComponent<SBButton>().IsChecked = (_priceGuidePreferences.ItemCondition.Value == ItemCondition.Used);
        this.priceGuide_currentRadio_Tr.Find("RadioButton").GetComponent<SBButton>().IsChecked = (_priceGuidePreferences.DataSource.Value == PriceGuideSource.Current);
        this.priceGuide_lastSixMonthsRadio_Tr.Find("RadioButton").GetComponent<SBButton>().IsChecked = (_priceGuidePreferences.DataSource.Value == PriceGuideSource.LastSixMonths);
    }

    /// <summary>
    /// Depends on a fixed child hierarchy under "Scroll View/flowLayout"; renaming any of these
    /// objects breaks the lookups that follow.
    /// </summary>
    private void getComponents()
    {
        if (this.preferencesWindow == null)
        {
            this.preferencesWindow = base.GetComponentInParent<PreferencesWindow>();
        }
        Transform flowLayout = base.transform.Find("Scroll View").Find("flowLayout");
        this.currency_DropDownMenu_Tr = flowLayout.Find("Currency").Find("PanelforDropDownMenu").Find("DropDownMenuForCurrency");
        Transform priceGuide = flowLayout.Find("PriceGuide");
        this.priceGuide_new_Tr = priceGuide.Find("New");
        this.priceGuide_used_Tr = priceGuide.Find("Used");
        this.priceGuide_currentRadio_Tr = priceGuide.Find("Current");
        this.priceGuide_lastSixMonthsRadio_Tr = priceGuide.Find("LastSixMonths");
        Transform baseplate = flowLayout.Find("Baseplate");
        this.baseplate_autoResizeOnRadio_Tr = baseplate.Find("AutoResize");
        this.baseplate_autoResizeChooseSizeRadio_Tr = baseplate.Find("ChooseSize");
        this.baseplate_Size_Tr = baseplate.Find("Size");
        this.baseplate_SizeXInput = this.baseplate_Size_Tr.Find("XValue").GetComponent<UIInput>();
        this.baseplate_SizeZInput = this.baseplate_Size_Tr.Find("ZValue").GetComponent<UIInput>();
        this.groundElevation_CheckBox = flowLayout.Find("Auto Ground Elevation").Find("CheckBox").GetComponent<SBButton>();
        this.brickInserting_CheckBox = flowLayout.Find("Brick Inserting").Find("CheckBox").GetComponent<SBButton>();
        this.autoRecovoery_CheckBox = flowLayout.Find("Auto Recovery").Find("CheckBox").GetComponent<SBButton>();
    }

    /// <summary>
    /// Fills the controls before the snapshot is taken; the currency label falls back to the
    /// currency with id 1 when none is set, and stays unchanged if that lookup also returns null.
    /// </summary>
    private void initComponenets()
    {
        var currencyInfo = ICurrencyInfoService.Instance.DefaultCurrency;
        if(currencyInfo == null)
        {
            currencyInfo = ICurrencyInfoService.Instance.GetCurrencyInfoById(1);
        }

        if (currencyInfo != null)
        {
            this.currency_DropDownMenu_Tr.Find("name").GetComponent<UILabel>().text = currencyInfo.Name;
        }

        // Both refresh helpers use Set with notify off and direct IsChecked assignments, so
        // filling the view here does not fire the change handlers registered later in
        // initEventListener.
        updatePriceGuideOption();

        updateBaseplateOption();

        this.groundElevation_CheckBox.IsChecked = Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation;
        this.brickInserting_CheckBox.IsChecked = Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick;
        this.autoRecovoery_CheckBox.IsChecked = Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery;

        // The snapshot is read from the preference objects, not from the controls, so it matches
        // what HandleCancel writes back.
        _originalPriceGuidePrefs = _priceGuidePreferences.Data;
        this.m_originalBrickInserting = Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick;
        this.m_originalAutoRecovery = Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery;
        this.m_originalGroundElevation = Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation;
        this.m_originalRunPartValidator = Preferences.Instance.BelleMexConfig.RunPartValidatorOnLoad;
        this.m_originalGroupSimilarIssues = Preferences.Instance.BelleMexConfig.GroupSimilarIssues;
        this.m_originalExpandAll = Preferences.Instance.BelleMexConfig.ExpandAll;
        this.m_originalCurrency = ICurrencyInfoService.Instance.DefaultCurrency;
        this.m_originalPriceGuideFallback = _priceGuidePreferences.EnableDataSourceFallback.Value;
        this.m_originalIsAutoResizable = _basePlatePreferences.IsAutoSized.Value;
        this.m_originalDefaultStudSizeX = _basePlatePreferences.ManualStudSizeX.Value;
        this.m_originalDefaultStudSizeZ = _basePlatePreferences.ManualStudSizeZ.Value;

        this.RunPartValidatorButton.IsChecked = Preferences.Instance.BelleMexConfig.RunPartValidatorOnLoad;
        this.GroupSimilarIssuesButton.IsChecked = Preferences.Instance.BelleMexConfig.GroupSimilarIssues;
        this.PriceGuideFallbackOptionCheckBoxButton.IsChecked = _priceGuidePreferences.EnableDataSourceFallback.Value;

        // Only two label texts are used; they must match the dropdown item names checked in the
        // expandAll handler.
        if (Preferences.Instance.BelleMexConfig.ExpandAll)
        {
            this.expandAll_DropDown.transform.Find("name").GetComponent<UILabel>().text = "Expand all";
        }
        else
        {
            this.expandAll_DropDown.transform.Find("name").GetComponent<UILabel>().text = "Collapse all";
        }
    }

    /// <summary>
    /// Must run after getComponents and initComponenets, since it uses the found transforms and the
    /// controls already show their values.
    /// </summary>
    private void initEventListener()
    {
        // Looks up the currency by the selected menu item's object name, so item names must equal
        // currency names.
        this.currency_DropDownMenu_Tr.GetComponent<Preference_Currency>().onChange = delegate(SBMenuItem menuItem)
        {
            ICurrencyInfoService.Instance.DefaultCurrency = ICurrencyInfoService.Instance.GetCurrencyInfoByName(menuItem.name);
            if (this.preferencesWindow != null)
            {
                this.preferencesWindow.IsChanged = true;
            }
        };
        // Clicking the radio that is already selected returns early, so the window is not marked
        // changed; the same guard is used by every radio handler below.
        EventDelegate.Add(this.baseplate_autoResizeOnRadio_Tr.Find("RadioButton").GetComponent<SBButton>().onClick, delegate()
        {
            if (_basePlatePreferences.IsAutoSized.Value) return;
             _basePlatePreferences.IsAutoSized.Value = true;
            updateBaseplateOption();
            if (this.preferencesWindow != null)
            {
                this.preferencesWindow.IsChanged = true;
            }
        });
        EventDelegate.Add(this.baseplate_autoResizeChooseSizeRadio_Tr.Find("RadioButton").GetComponent<SBButton>().onClick, delegate()
        {
            if (!_basePlatePreferences.IsAutoSized.Value) return;
            _basePlatePreferences.IsAutoSized.Value = false;
            updateBaseplateOption();
            if (this.preferencesWindow != null)
            {
                this.preferencesWindow.IsChanged = true;
            }
        });
        EventDelegate.Add(this.priceGuide_new_Tr.Find("RadioButton").GetComponent<SBButton>().onClick, delegate()
        {
            if (this._priceGuidePreferences.ItemCondition.Value == ItemCondition.New) return;
            this._priceGuidePreferences.ItemCondition.Value = ItemCondition.New;
            updatePriceGuideOption();
            if (this.preferencesWindow != null)
            {
                this.preferencesWindow.IsChanged = true;
            }
        });
        EventDelegate.Add(this.priceGuide_used_Tr.Find("RadioButton").GetComponent<SBButton>().onClick, delegate()
        {
            if (this._priceGuidePreferences.ItemCondition.Value == ItemCondition.Used) return;
            this._priceGuidePreferences.ItemCondition.Value = ItemCondition.Used;
            this.updatePriceGuideOption();
            if (this.preferencesWindow != null)
            {
                this.preferencesWindow.IsChanged = true;
            }
        });
        EventDelegate.Add(this.priceGuide_currentRadio_Tr.Find("RadioButton").GetComponent<SBButton>().onClick, delegate()
        {
            if (this._priceGuidePreferences.DataSource.Value == PriceGuideSource.Current) return;
            this._priceGuidePreferences.DataSource.Value = PriceGuideSource.Current;
            this.updatePriceGuideOption();
            if (this.preferencesWindow != null)
            {
                this.preferencesWindow.IsChanged = true;
            }
        });
        EventDelegate.Add(this.priceGuide_lastSixMonthsRadio_Tr.Find("RadioButton").GetComponent<SBButton>().onClick, delegate()
        {
            if (this._priceGuidePreferences.DataSource.Value == PriceGuideSource.LastSixMonths) return; 
            this._priceGuidePreferences.DataSource.Value = PriceGuideSource.LastSixMonths;
            this.updatePriceGuideOption();
            if (this.preferencesWindow != null)
            {
                this.preferencesWindow.IsChanged = true;
            }
        });

        // Writes each edit straight to ManualStudSizeX. Empty text is skipped, so the stored value
        // stays as it was, yet the window is still marked changed.
        EventDelegate.Add(this.baseplate_SizeXInput.onChange, delegate()
        {
            if (this.baseplate_SizeXInput.value != "")
            {
                _basePlatePreferences.ManualStudSizeX.Value = int.Parse(this.baseplate_SizeXInput.value);
            }
            if (this.preferencesWindow != null)
            {
                this.preferencesWindow.IsChanged = true;
            }
        });
        // Deselect and submit rewrite the fields from the stored values. For example, if X is
        // cleared while the stored size is 32, onChange skips the empty text and leaving the field
        // puts "32" back.
        EventDelegate.Add(this.baseplate_SizeXInput.onDeselected, delegate()
        {
            this.updateBaseplateOption();
        });
        EventDelegate.Add(this.baseplate_SizeXInput.onSubmit, delegate()
        {
            this.updateBaseplateOption();
        });
        EventDelegate.Add(this.baseplate_SizeZInput.onChange, delegate()
        {
            if (this.baseplate_SizeZInput.value != "")
            {
                _basePlatePreferences.ManualStudSizeZ.Value = int.Parse(this.baseplate_SizeZInput.value);
            }
            if (this.preferencesWindow != null)
            {
                this.preferencesWindow.IsChanged = true;
            }
        });
        EventDelegate.Add(this.baseplate_SizeZInput.onDeselected, delegate()
        {
            this.updateBaseplateOption();
        });
        EventDelegate.Add(this.baseplate_SizeZInput.onSubmit, delegate()
        {
            this.updateBaseplateOption();
        });
        // Removed again in OnDestroy, so a destroyed tab is not called when the base-plate
        // preference changes later.
        _basePlatePreferences.IsAutoSized.ValueChanged += BasePlateValueChanged;

        // Each checkbox handler below flips its setting and then mirrors the new value onto the
        // button, so button and preference stay in step even if the button's own toggle state
        // differed.
        EventDelegate.Add(this.groundElevation_CheckBox.onClick, delegate()
        {
            Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation = !Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation;
            this.groundElevation_CheckBox.IsChecked = Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation;
            if (this.preferencesWindow != null)
            {
                this.preferencesWindow.IsChanged = true;
            }
        });
        EventDelegate.Add(this.brickInserting_CheckBox.onClick, delegate()
        {
            Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick = !Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick;
            this.brickInserting_CheckBox.IsChecked = Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick;
            if (this.preferencesWindow != null)
            {
                this.preferencesWindow.IsChanged = true;
            }
        });
        EventDelegate.Add(this.autoRecovoery_CheckBox.onClick, delegate()
        {
            Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery = !Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery;
            this.autoRecovoery_CheckBox.IsChecked = Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery;
            if (this.preferencesWindow != null)
            {
                this.preferencesWindow.IsChanged = true;
            }
        });
        EventDelegate.Add(this.RunPartValidatorButton.onClick, delegate()
        {
            Preferences.Instance.BelleMexConfig.RunPartValidatorOnLoad = !Preferences.Instance.BelleMexConfig.RunPartValidatorOnLoad;
            this.RunPartValidatorButton.IsChecked = Preferences.Instance.BelleMexConfig.RunPartValidatorOnLoad;
            if (this.preferencesWindow != null)
            {
                this.preferencesWindow.IsChanged = true;
            }
        });
        EventDelegate.Add(this.GroupSimilarIssuesButton.onClick, delegate()
        {
            Preferences.Instance.BelleMexConfig.GroupSimilarIssues = !Preferences.Instance.BelleMexConfig.GroupSimilarIssues;
            this.GroupSimilarIssuesButton.IsChecked = Preferences.Instance.BelleMexConfig.GroupSimilarIssues;
            if (this.preferencesWindow != null)
            {
                this.preferencesWindow.IsChanged = true;
            }
        });
        EventDelegate.Add(this.PriceGuideFallbackOptionCheckBoxButton.onClick, delegate()
        {
            this._priceGuidePreferences.EnableDataSourceFallback.Value = !this._priceGuidePreferences.EnableDataSourceFallback.Value;
            this.PriceGuideFallbackOptionCheckBoxButton.IsChecked = this._priceGuidePreferences.EnableDataSourceFallback.Value;
            if (this.preferencesWindow != null)
            {
                this.preferencesWindow.IsChanged = true;
            }
        });
        // Any item whose name is not "Expand all" sets ExpandAll to false.
        this.expandAll_DropDown.onChange = delegate(SBMenuItem menuItem)
        {
            Preferences.Instance.BelleMexConfig.ExpandAll = (menuItem.name == "Expand all");
            if (this.preferencesWindow != null)
            {
                this.preferencesWindow.IsChanged = true;
            }
        };
        // Registered last; OnDestroy removes it so Cancel on a later window does not reach this
        // object.
        this.preferencesWindow.OnCancel += HandleCancel;
    }

    /// <summary>
    /// Undoes the two subscriptions to objects that may outlive this component.
    /// </summary>
    void OnDestroy()
    {
        _basePlatePreferences.IsAutoSized.ValueChanged -= BasePlateValueChanged;
        this.preferencesWindow.OnCancel -= HandleCancel;
    }

    /// <summary>
    /// Zenject calls this to supply the preference services; Start and OnDestroy need both to be
    /// set.
    /// </summary>
    [Inject]
    public void Init(
        IBasePlatePreferences basePlatePreferences,
        IPriceGuidePreferences priceGuidePreferences
    )
    {
        _basePlatePreferences = basePlatePreferences;
        _priceGuidePreferences = priceGuidePreferences;
    }
}
