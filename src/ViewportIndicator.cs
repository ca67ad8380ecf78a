/*
 * Shows a "hidden items" label with a Show All button over the viewport, and sets its widget alpha
 * to 0 when nothing is hidden. The following only set m_isNeedUpdate: sub-model edits,
 * active-model changes, hidden-state changes and the primitive added, removed and visibility
 * signals. Update then recounts once the loaded file's active model is fully loaded. Zenject calls
 * Init with the services, Awake finds the child components and Start subscribes, so Init must come
 * before Start. OnDestroy removes the subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using Script.Services;
using Script.StudioZenject.Signals.Model;
using System;
using Studio.DataModel.Model;

public class ViewportIndicator : MonoBehaviour {

    private ILoadedFileService _loadedFileService;
    private SignalBus _signalBus;

    private GameObject hideIndicator_go;
    private UIWidget uiWidget;
    private UILabel labelHiddenPart;
	private UIButton btnHiddenPartShowAll;

    private bool m_isNeedUpdate = false;
    /// <summary>
    /// Starts true so the anchors are updated in the first Update; afterwards they are refreshed
    /// only on right-panel size changes.
    /// </summary>
    private bool m_isNeedUpdateAnchor = true;

    private void SetIsNeedUpdateTrue()
    {
        m_isNeedUpdate = true;
    }

    private void HandleNeedUpdateSignal()
    {
        m_isNeedUpdate = true;
    }

    private void SelectableHidingService_SelectableHiddenStateChanged(IEnumerable<ISelectable> selectables)
    {
        m_isNeedUpdate = true;
    }

	void getComponents()
    {
        hideIndicator_go = gameObject.transform.gameObject;
        uiWidget = hideIndicator_go.transform.GetComponent<UIWidget>();
        labelHiddenPart = hideIndicator_go.transform.Find("label").GetComponent<UILabel>();
		btnHiddenPartShowAll = hideIndicator_go.transform.Find("ShowAll").GetComponent<UIButton>();
        // The indicator starts invisible until a count has been computed.
        uiWidget.alpha = 0;
	}

	void initEventHandler()
	{		
	
		EventDelegate.Add(btnHiddenPartShowAll.onClick, OnClickHiddenPartShowAll);
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize += UpdateAnchors;

        SubModelEditingManager.Instance.PostEditingSubModelChanged += SetIsNeedUpdateTrue;
        _loadedFileService.ActiveModelChanged += SetIsNeedUpdateTrue;
        SelectableHidingService.Instance.SelectableHiddenStateChanged += SelectableHidingService_SelectableHiddenStateChanged;
        _signalBus.Subscribe<PrimitivesAddedSignal>(HandleNeedUpdateSignal);
        _signalBus.Subscribe<PrimitivesRemovedSignal>(HandleNeedUpdateSignal);
        _signalBus.Subscribe<PrimitivesVisibilityChangedSignal>(HandleNeedUpdateSignal);
    }
    void OnDestroy()
    {
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= UpdateAnchors;
        SubModelEditingManager.Instance.PostEditingSubModelChanged -= SetIsNeedUpdateTrue;
        // The loaded file service is unsubscribed only while BelleMex.Instance still exists.
        if (BelleMex.Instance != null)
        {
            _loadedFileService.ActiveModelChanged -= SetIsNeedUpdateTrue;
        }
        if (SelectableHidingService.Instance != null)
        {
            SelectableHidingService.Instance.SelectableHiddenStateChanged -= SelectableHidingService_SelectableHiddenStateChanged;
        }
        // TryUnsubscribe does not fail when a subscription is absent.
        _signalBus.TryUnsubscribe<PrimitivesAddedSignal>(HandleNeedUpdateSignal);
        _signalBus.TryUnsubscribe<PrimitivesRemovedSignal>(HandleNeedUpdateSignal);
        _signalBus.TryUnsubscribe<PrimitivesVisibilityChangedSignal>(HandleNeedUpdateSignal);
    }

    void Awake()
    {
        getComponents();
    }

    void Start()
    {
        initEventHandler();
    }

    void Update()
    {
        // The flag stays set while no file is loaded or the active model is still loading, so the
        // recount is retried every frame until both conditions hold.
        if (m_isNeedUpdate &&
            _loadedFileService.LoadedFile != null)
        {
            if (_loadedFileService.LoadedFile.ActiveModel.IsFullyLoaded)
            {
                m_isNeedUpdate = false;
                OnChangeHiddenPart();
            }
        }

        if ( m_isNeedUpdateAnchor )
        {
            UpdateAnchors();
        }
    }

	void OnChangeHiddenPart()
	{
		int numberOfHiddenItems = TabbarManager.Instance.getNumberOfHiddenParts();
		// Hidden reference images count alongside hidden parts: 2 hidden parts and 1 hidden image
		// show "3 items hidden".
		numberOfHiddenItems += _loadedFileService.LoadedFile.ReferenceImages.Count(img => img.IsHidden);
		
		if (numberOfHiddenItems == 0)
        {
            uiWidget.alpha = 0;
			return;
		}

		var text = "";
		if (numberOfHiddenItems == 1)
			text += (numberOfHiddenItems + " item hidden");
		else
            text += (numberOfHiddenItems + " items hidden");

		labelHiddenPart.text = text;   
         uiWidget.alpha = 1;
    }

	void OnClickHiddenPartShowAll()
	{
		// Show All is handled by MenuHandler's show-all handler, called with a null argument.
		MenuHandler.Current.HandleShowAll (null);
	}
	
	private void UpdateAnchors()
	{
        uiWidget.UpdateAnchors();
        // Clearing the flag stops the anchors from being recomputed every frame.
        m_isNeedUpdateAnchor = false;
    }

    [Inject]
    public void Init(ILoadedFileService loadedFileService, SignalBus signalBus)
    {
        _signalBus = signalBus;
        _loadedFileService = loadedFileService;
    }
}
