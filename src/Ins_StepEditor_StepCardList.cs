/*
 * Shows the active model's steps as a vertical list of fixed-height step cards, keeping only about
 * one screen of card objects alive and reassigning them to other steps as the panel scrolls. Event
 * handlers, signals and scroll callbacks mostly just raise dirty flags. Update then consumes the
 * flags in a fixed order: rebuild, reindex, redraw, then scroll to the current step, so each stage
 * works on data the earlier stage produced. Clicks maintain a selection set plus a click history
 * whose last entry anchors shift-click ranges. The list also reorders selected bricks into a
 * target step and auto-scrolls while something is dragged near its edges.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Script.StudioZenject.Signals.Model;
using Script.UI_Script.PopUpDialog;
using Studio.Application;
using Studio.Application.Preferences;
using Studio.Application.Signals;
using UnityEngine;
using Zenject;

public class Ins_StepEditor_StepCardList : MonoBehaviour {
	#region fields

	/// <summary>
	/// Every card uses this height, so each position is a multiple of it; for example, the item at
	/// index 3 starts at y 600.
	/// </summary>
	private const int StepItemHeight = 200;

	/// <summary>
	/// Shown by HandleClickGenerateSteps unless the matching don't-show-again preference is set.
	/// </summary>
	private readonly YesNoDialogInitializationData _yesNoDialogInitializationDataForGeneratingSteps =
		new YesNoDialogInitializationData() {
			Title = "Generating steps for building instructions",
			Text =
				"Your design does not yet have any steps for the building instructions. Do you want us to generate steps for a jumpstart?",
			CenterAlign = false,
			SpaceY = 2,
			NoText = "Cancel",
			YesText = "Generate steps"
		};

	/// <summary>
	/// Shown by TryToShowInformingDialogForReorder; answering Yes sets the part-list sort-by
	/// preference to 0.
	/// </summary>
	private readonly YesNoDialogInitializationData _yesNoDialogInitializationDataForReorderBricksSortByOptionIsNotSelected =
		new YesNoDialogInitializationData() {
			Title = "Building order sort by option is not selected",
			Text =
				"You can only rearrange the item order when building order is selected from the sort by option dropdown.",
			CenterAlign = false,
			SpaceY = 2,
			NoText = "Cancel",
			YesText = "Okay"
		};

	/// <summary>
	/// Assigned in Start, so it holds the most recently started instance.
	/// </summary>
	public static Ins_StepEditor_StepCardList Current;

	public delegate void FloatInputDelegate(float y);

	/// <summary>
	/// Raised from OnScrollViewMove with the old scroll y minus the new one; handlers are added
	/// through AddOnAutoScrollMoveEvent.
	/// </summary>
	private event FloatInputDelegate onAutoScrollMove;

	private UIFlow flowlayout;

	/// <summary>
	/// Lets HandleNeedAdjustScrollBarPosToCurrentStep ignore notifications in which the current
	/// step did not actually change.
	/// </summary>
	private LDrawStep lastUpdatedCurrentStep;
	private LDrawModel m_ActiveModel;
	private int m_autoScrollDirection;
	/// <summary>
	/// Filled by RedrawAll in step with currentVisibleMeta, so entries at the same position belong
	/// together.
	/// </summary>
	private List<Transform> currentVisibleItem = new List<Transform>();
	private List<Ins_StepEditor_StepItemMeta> currentVisibleMeta = new List<Ins_StepEditor_StepItemMeta>();
	/// <summary>
	/// Keyed by the int value of DragDropHighlightType and filled in getComponents.
	/// </summary>
	private Dictionary<int, UIWidget> dragDropHighlightItemList = new Dictionary<int, UIWidget>();
	private StepList.DragDropHighlightType dragDropHighlightType = StepList.DragDropHighlightType.None;
	/// <summary>
	/// These four flags are only consumed in Update.
	/// </summary>
	private bool m_isNeedAdjustScrollBarPosToCurrentStep;
	private bool m_isNeedRebuildAll;
	private bool m_isNeedReDrawAll;
	private bool m_isNeedToRecalculateItemIndex;
	/// <summary>
	/// Holds metas in the model's step order, with position i matching ActiveModel.Steps[i] and the
	/// meta's Index; shift-click ranges index into it directly.
	/// </summary>
	private List<Ins_StepEditor_StepItemMeta> m_AllStepMetaList = new List<Ins_StepEditor_StepItemMeta>();
	/// <summary>
	/// m_indexToHeightDic, m_indexToMeta and m_indexToYPosDic are parallel lists indexed by item
	/// index.
	/// </summary>
	private List<int> m_indexToHeightDic = new List<int>();
	private List<Ins_StepEditor_StepItemMeta> m_indexToMeta = new List<Ins_StepEditor_StepItemMeta>();
	private List<int> m_indexToYPosDic = new List<int>();
	/// <summary>
	/// Lets the same meta object survive reindexing, so references kept in the selection set stay
	/// valid; only ReBuildAll empties it.
	/// </summary>
	private Dictionary<LDrawStep, Ins_StepEditor_StepItemMeta> m_LDrawStepToStepMetaDic = new Dictionary<LDrawStep, Ins_StepEditor_StepItemMeta>();

	/// <summary>
	/// Replaced by the item count on the first CalculateIndexingOfItems.
	/// </summary>
	private int m_numOfItems = 3;
	/// <summary>
	/// Last y of the scroll view transform, used to compute movement deltas.
	/// </summary>
	private float m_scrollPosition;
	/// <summary>
	/// Cached viewport height; Update compares it with the widget height to detect a resize.
	/// </summary>
	private int m_scrollViewHeight;
	private float m_totalHeight;

	public Transform RightPanelTransformRef;
	private UIScrollView scrollView;
	private UIWidget scrollViewWidget;
	public GameObject StepEditItemPrefab;
	private UIPanel uiPanel;
	private UIScrollBar verticalScrollBar;

	#endregion

	#region private methods

	/// <summary>
	/// Scrolls by whole card heights so itemMeta comes into view. With a total height of 2000 and a
	/// view height of 600, scrollStep is 200/1400 ≈ 0.143. For item 2 with first visible item 5
	/// (bumped to 6), the value changes by 0.143 × (2 − 6) ≈ −0.571, which puts item 2 one row
	/// below the top edge.
	/// </summary>
	private void AdjustScrollBarPositionForItemMeta(Ins_StepEditor_StepItemMeta itemMeta) {
		m_scrollViewHeight = scrollViewWidget.height;
		// Starting from these extremes lets any visible index replace them; with no visible cards,
		// the range loop below does not run.
		int startIndex = m_numOfItems;
		int endIndex = -1;
		for (int i = 0; i < currentVisibleMeta.Count; i++) {
			if (currentVisibleMeta[i].Index > endIndex) {
				endIndex = currentVisibleMeta[i].Index;
			}

			if (currentVisibleMeta[i].Index < startIndex) {
				startIndex = currentVisibleMeta[i].Index;
			}
		}

		int firstVisibleIndex = -1;
		int lastVsibleIndex = -1;

		for (int i = startIndex; i <= endIndex; i++) {
			// -clipOffset.y is the scrolled distance from the top, so an item counts as visible
			// once its bottom edge passes it.
			if (m_indexToYPosDic[i] + m_indexToHeightDic[i] > -uiPanel.clipOffset.y) {
				if (firstVisibleIndex == -1) {
					firstVisibleIndex = i;
				}

				lastVsibleIndex = i;
				// The first item whose top lies below the viewport's bottom is excluded, and the
				// scan stops.
				if (m_indexToYPosDic[i] > -uiPanel.clipOffset.y + m_scrollViewHeight) {
					lastVsibleIndex--;
					break;
				}
			}
		}

		float scrollStep = StepItemHeight / (m_totalHeight - m_scrollViewHeight);

		if (itemMeta.Index < firstVisibleIndex) {
			// The extra row means the target lands one card inside the edge rather than flush
			// against it; the bottom branch mirrors this.
			if (firstVisibleIndex < endIndex) {
				firstVisibleIndex++;
			}

			verticalScrollBar.value += scrollStep * (itemMeta.Index - firstVisibleIndex);
		} else if (itemMeta.Index > lastVsibleIndex) {
			if (lastVsibleIndex > startIndex) {
				lastVsibleIndex--;
			}

			verticalScrollBar.value += scrollStep * (itemMeta.Index - lastVsibleIndex);
		}

		// A bar size of 1 means all content fits, so the list is kept at the top.
		if (verticalScrollBar.barSize == 1) {
			verticalScrollBar.value = 0;
		}

		// Applies the new value to the panel's clip offset and requests a redraw.
		OnHandleVerticalScrollBarValueChanged();
	}

	/// <summary>
	/// Gives every item the same height and returns the total; for example, 5 items get y 0, 200,
	/// 400, 600 and 800, and the result is 1000.
	/// </summary>
	private int CalculateHeightOfItems() {
		m_indexToHeightDic.Clear();
		m_indexToYPosDic.Clear();
		int posY = 0;
		for (int i = 0; i < m_indexToMeta.Count; i++) {
			m_indexToHeightDic.Add(StepItemHeight);
			m_indexToYPosDic.Add(posY);
			posY += StepItemHeight;
		}

		return posY;
	}

	private void CalculateIndexingOfItems() {
		m_indexToMeta.Clear();
		m_numOfItems = CalculateIndexingOfItems(0);
		m_totalHeight = CalculateHeightOfItems();
		// The bar size is the viewport's share of the content, with 0.05 as a floor; 600/3000
		// gives 0.2, while 600/30000 is raised to 0.05.
		verticalScrollBar.barSize = Mathf.Max(scrollViewWidget.height / m_totalHeight, .05f);
		m_isNeedReDrawAll = true;
	}

	/// <summary>
	/// Returns the index after the last item. It returns 0 and leaves m_indexToMeta empty when
	/// there is no editor or no current step.
	/// </summary>
	private int CalculateIndexingOfItems(int index) {
		m_AllStepMetaList.Clear();
		if (Ins_StepEditor.Current == null || Ins_StepEditor.Current.CurrentStep == null) {
			return 0;
		}

		m_ActiveModel = Ins_StepEditor.Current.ActiveModel;

		for (int i = 0; i < m_ActiveModel.Steps.Count; i++) {
			Ins_StepEditor_StepItemMeta itemMeta;
			// Reusing the cached meta keeps its selection membership and cached contents.
			if (!m_LDrawStepToStepMetaDic.TryGetValue(m_ActiveModel.Steps[i], out itemMeta)) {
				itemMeta = new Ins_StepEditor_StepItemMeta(m_ActiveModel.Steps[i], i);
			}
			
			m_AllStepMetaList.Add(itemMeta);
			m_LDrawStepToStepMetaDic[m_ActiveModel.Steps[i]] = itemMeta;
		}

		// add step items
		for (int i = 0; i < m_AllStepMetaList.Count; i++) {
			var itemMeta = m_AllStepMetaList[i];
			// Index is overwritten, so reused metas always carry their current position.
			itemMeta.Index = index;
			m_indexToMeta.Add(itemMeta);
			index++;
		}

		return index;
	}

	private void DestroyAllVisibleItem() {
		List<Transform> list = flowlayout.GetChildList();
		for (int i = 0; i < list.Count; i++) {
			// DestroyImmediate removes the children at once, so a RedrawAll later in the same
			// frame gets an empty child list and builds fresh cards.
			DestroyImmediate(list[i].gameObject);
		}

		currentVisibleItem.Clear();
		currentVisibleMeta.Clear();
	}

	/// <summary>
	/// Dropping the cache makes the next indexing pass create new metas; Update clears the
	/// selection right after calling this.
	/// </summary>
	private void ReBuildAll() {
		m_isNeedToRecalculateItemIndex = true;
		m_LDrawStepToStepMetaDic.Clear();
	}

	/// <summary>
	/// Redraws the pooled cards. It finds the visible index range, extends it by one item above,
	/// and fills a pool of ceil(view height / 200) + 2 slots, which is 5 slots for a 600-high view.
	/// </summary>
	private void RedrawAll() {
		currentVisibleMeta.Clear();
		currentVisibleItem.Clear();
		m_scrollViewHeight = scrollViewWidget.height;

		int startIndex = -1;
		int endIndex = -1;
		for (int i = 0; i < m_numOfItems; i++) {
			if (m_indexToYPosDic[i] + m_indexToHeightDic[i] > -uiPanel.clipOffset.y) {
				if (startIndex == -1) {
					startIndex = i;
				}

				endIndex = i;

				// An item that is cut off at the bottom edge is still included before the scan
				// stops.
				if (m_indexToYPosDic[i] + m_indexToHeightDic[i] > -uiPanel.clipOffset.y + m_scrollViewHeight) {
					// last visible item
					break;
				}
			}
		}

		if (startIndex > 0) {
			startIndex--;
		}

		int numOfItemsInOneScreen = (int)(Mathf.Ceil(m_scrollViewHeight * 1.0f / StepItemHeight) + 2);
		// Rounds startIndex down to a multiple of the pool size; for example, startIndex 7 with a
		// pool of 5 gives 5.
		int targetIndex = startIndex / numOfItemsInOneScreen * numOfItemsInOneScreen;
		int halfScrollViewHeight = m_scrollViewHeight / 2;

		List<Transform> childList = flowlayout.GetChildList();

		Transform itemTransform = null;
		for (int i = 0; i < numOfItemsInOneScreen; i++) {
			int index = targetIndex + i;
			// Slots wrap by the pool size so that each index keeps slot index % pool. With indexes
			// 5 to 9 and a visible range of 7 to 10, slot 0 shows 10 instead of 5 and slot 1 shows
			// 11 instead of 6, while slots 2 to 4 show 7 to 9. A card therefore stays in the same
			// child as the list scrolls.
			if (index < startIndex && index + numOfItemsInOneScreen < m_numOfItems) {
				index += numOfItemsInOneScreen;
			} else if (index > endIndex && index - numOfItemsInOneScreen >= 0) {
				index -= numOfItemsInOneScreen;
			}

			// Reuses the existing child at slot i and creates a new one only when the pool has
			// fewer children than slots.
			if (i >= childList.Count) {
				itemTransform = null;
			} else {
				itemTransform = childList[i];
			}

			Ins_StepEditor_StepItemMeta itemMeta = null;

			// A slot past the last item gets no meta, and its card is destroyed below.
			if (m_indexToMeta.Count > index) {
				itemMeta = m_indexToMeta[index];
				int height = m_indexToHeightDic[index];
				int posY = m_indexToYPosDic[index];

				//instantiate new item
				if (itemMeta.MetaType == MetaTypeT.StepItem) {
					if (itemTransform == null) {
						itemTransform = Instantiate(StepEditItemPrefab).transform;
						itemTransform.gameObject.SetActive(true);
						itemTransform.SetParent(flowlayout.transform);
						itemTransform.localScale = Vector3.one;
						Ins_StepEditor_StepCardItem stepCardItem = itemTransform.GetComponent<Ins_StepEditor_StepCardItem>();
						stepCardItem.onClick += HandleClickStepCardItem;
						stepCardItem.onClickGenerateSteps += HandleClickGenerateSteps;
					}

					itemTransform.GetComponent<Ins_StepEditor_StepCardItem>().StepItemMeta = itemMeta;
				}

				//set position
				if (itemTransform != null) {
					// Keeping sibling order equal to slot order makes childList[i] return this
					// same card on the next redraw.
					itemTransform.SetSiblingIndex(i);
					currentVisibleMeta.Add(itemMeta);
					currentVisibleItem.Add(itemTransform);
					// The rect is in viewport coordinates centred at 0. With a view height of 600,
					// item 0 spans y 300 down to 100, and item 2 (posY 400) spans −100 down to
					// −300.
					itemTransform.GetComponent<UIWidget>().SetRect(
						-scrollViewWidget.width / 2,
						-posY - height + halfScrollViewHeight,
						scrollViewWidget.width,
						height
					);
				}
			}

			//destroy old item
			if (itemMeta == null && itemTransform != null) {
				DestroyImmediate(itemTransform.gameObject);
				itemTransform = null;
			}
		}

		// This is the inverse of the mapping in OnHandleVerticalScrollBarValueChanged.
		verticalScrollBar.value = -uiPanel.clipOffset.y / (m_totalHeight - m_scrollViewHeight);
		if (verticalScrollBar.barSize > .999f) {
			verticalScrollBar.gameObject.SetActive(false);
		} else {
			verticalScrollBar.gameObject.SetActive(true);
		}

		// When the content fits in the view, scrolling is reset to the top and the bar is pinned.
		if (m_totalHeight <= m_scrollViewHeight) {
			uiPanel.clipOffset = Vector2.zero;
			uiPanel.transform.localPosition = Vector3.zero;
			verticalScrollBar.barSize = 1;
			verticalScrollBar.value = 0;
		}
	}

	/// <summary>
	/// The dialog answers later through its callbacks, so the early return keeps generation from
	/// running until Yes is chosen.
	/// </summary>
	private void HandleClickGenerateSteps() {
		if (!_yesNoDialogDontShowAgainPreferences.DontShowInstGeneratingSteps.Value) {
			var popUp = _yesNoDialogWithDontShowAgainCheckBoxFactory.Create(_yesNoDialogInitializationDataForGeneratingSteps);
			popUp.OnSubmit += isYes => {
				if (isYes) {
					HandleGenerateSteps();
				}
			};
			popUp.OnClickDontShowAgain += isChecked => {
				_yesNoDialogDontShowAgainPreferences.DontShowInstGeneratingSteps.Value = isChecked;
			};
			return;
		}

		HandleGenerateSteps();
	}

	private void HandleGenerateSteps() {
		// Selects every part of the active model before the viewport UI divides the model into
		// steps; nothing further happens if no viewport instance exists.
		SelectionManager.Instance.addToSelection(m_ActiveModel.SubLDrawPartsList);
		Ins_StepEditor_Viewport_UI.Current?.HandleDividedIntoSteps();
	}

	private void HandleClickStepCardItem(Ins_StepEditor_StepCardItem stepCardItem) {
		Ins_StepEditor_StepItemMeta clickedItemMeta = stepCardItem.StepItemMeta;
		Ins_StepEditor_StepItemMeta preSelectedItemMeta = null;

		// Makes sure the current step's meta is in the selection before the modifier keys are
		// applied.
		foreach (Ins_StepEditor_StepItemMeta itemMeta in m_AllStepMetaList) {
			if (itemMeta.Step == Ins_StepEditor.Current.CurrentStep) {
				preSelectedItemMeta = itemMeta;
				if (!SelectingStepMetaSet.Contains(itemMeta)) {
					SelectedStepMetaHistory.Add(itemMeta);
					SelectingStepMetaSet.Add(itemMeta);
				}

				break;
			}
		}

		bool isCommand = Ins_KeyboardShortCutManager.IsCommand;
		bool isShift = Ins_KeyboardShortCutManager.IsShift;
		bool isAlt = Ins_KeyboardShortCutManager.IsAlt;
		bool isCtrl = Ins_KeyboardShortCutManager.IsCtrl;
		// On macOS, Command without other modifiers triggers the toggle; elsewhere Ctrl does. Any
		// other combination counts as a plain click.
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer) {
			if (isCommand && !isShift && !isAlt && !isCtrl) {
				HandleOnClickStepWithCtrlOfCommand(clickedItemMeta);
			} else if (!isCommand && isShift && !isAlt && !isCtrl) {
				HandleOnClickStepWithShift(clickedItemMeta);
			} else {
				HandleOnClickStepWithNoOptionKey(clickedItemMeta);
			}
		} else {
			if (!isShift && !isAlt && isCtrl) {
				HandleOnClickStepWithCtrlOfCommand(clickedItemMeta);
			} else if (isShift && !isAlt && !isCtrl) {
				HandleOnClickStepWithShift(clickedItemMeta);
			} else {
				HandleOnClickStepWithNoOptionKey(clickedItemMeta);
			}
		}

		// NGUI uses touch id −2 for the right mouse button, so a right-click also adds the card to
		// the selection.
		if (UICamera.currentTouchID == -2) {
			AddStepItemMetaToSelectedStepItemSet(clickedItemMeta);
		}

		// If a toggle emptied the set, the previous current step is selected again; otherwise the
		// current step becomes the first selected meta in step order.
		if (SelectingStepMetaSet.Count == 0) {
			SelectingStepMetaSet.Add(preSelectedItemMeta);
			SelectedStepMetaHistory.Add(preSelectedItemMeta);
		} else {
			foreach (Ins_StepEditor_StepItemMeta itemMeta in m_AllStepMetaList) {
				if (SelectingStepMetaSet.Contains(itemMeta)) {
					Ins_StepEditor.Current.CurrentStep = itemMeta.Step;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Toggles the meta's membership in the selection and history, then refreshes its card.
	/// </summary>
	private void HandleOnClickStepWithCtrlOfCommand(Ins_StepEditor_StepItemMeta stepItemMeta) {
		if (SelectingStepMetaSet.Contains(stepItemMeta)) {
			SelectingStepMetaSet.Remove(stepItemMeta);
			SelectedStepMetaHistory.Remove(stepItemMeta);
			stepItemMeta.NotifyUpdateState();
		} else {
			AddStepItemMetaToSelectedStepItemSet(stepItemMeta);
		}

		stepItemMeta.NotifyUpdateState();
	}

	/// <summary>
	/// Selects the range from the anchor (the last history entry) to the clicked meta. The range is
	/// added without history so the anchor stays put. For example, with anchor 3, shift-clicking 7
	/// adds 3 to 7, and a later shift-click on 1 adds 1 to 3 while 7 stays selected.
	/// </summary>
	private void HandleOnClickStepWithShift(Ins_StepEditor_StepItemMeta stepItemMeta) {
		// Refreshes step indexes before any Index is read.
		Ins_StepEditor.Current.CurrentStep.ParentModel.UpdateStepIndex();
		int startIndex = -1;
		int endIndex = -1;
		if (SelectingStepMetaSet.Count > 0) {
			//Check shiftOption history
			if (SelectedStepMetaHistory.Count > 0) {
				//Recently selected
				startIndex = SelectedStepMetaHistory.Last().Index;
			} else {
				//fallback case(Auto-selected by code)
				startIndex = SortedSelectingSteps.First().Index;
			}

			endIndex = stepItemMeta.Index;

			if (startIndex == endIndex) {
				return;
			}

			if (startIndex > endIndex) {
				int tmp = endIndex;
				endIndex = startIndex;
				startIndex = tmp;
			}

			for (int i = startIndex; i <= endIndex; i++) {
				// This works because a meta's Index equals its position in m_AllStepMetaList.
				AddStepItemMetaToSelectedStepItemSet(m_AllStepMetaList[i], false);
			}
		} else {
			AddStepItemMetaToSelectedStepItemSet(stepItemMeta, false);
		}
	}

	/// <summary>
	/// Old cards are notified before the set is cleared; then only the clicked meta is selected.
	/// </summary>
	private void HandleOnClickStepWithNoOptionKey(Ins_StepEditor_StepItemMeta stepItemMeta) {
		foreach (Ins_StepEditor_StepItemMeta itemMeta in SelectingStepMetaSet) {
			itemMeta.NotifyUpdateState();
		}

		SelectingStepMetaSet.Clear();
		SelectedStepMetaHistory.Clear();
		AddStepItemMetaToSelectedStepItemSet(stepItemMeta);
	}

	/// <summary>
	/// Shift-ranges pass false so they do not move the shift anchor.
	/// </summary>
	private void AddStepItemMetaToSelectedStepItemSet(Ins_StepEditor_StepItemMeta stepItemMeta, bool addToHistory = true) {
		SelectingStepMetaSet.Add(stepItemMeta);
		if (addToHistory) {
			SelectedStepMetaHistory.Add(stepItemMeta);
		}

		stepItemMeta.NotifyUpdateState();
	}

	private void OnScrollViewMove() {
		float originScrollPosition = m_scrollPosition;
		m_scrollPosition = scrollView.transform.localPosition.y;

		if (onAutoScrollMove != null) {
			onAutoScrollMove(originScrollPosition - m_scrollPosition);
		}

		// When the panel is taller than the content, it snaps back to the top with a full-size
		// bar.
		if (scrollView.GetComponent<UIPanel>().height > m_totalHeight) {
			uiPanel.clipOffset = Vector2.zero;
			uiPanel.transform.localPosition = Vector3.zero;
			verticalScrollBar.barSize = 1;
			verticalScrollBar.value = 0;
		}

		m_isNeedReDrawAll = true;
	}

	private void OnHandleVerticalScrollBarValueChanged() {
		// Maps a bar value in 0..1 to a clip offset of 0..−(total − view), and moves the panel the
		// opposite way. For example, value 0.5 with total 2000 and view 600 gives clipOffset.y
		// −700 and local y 700.
		uiPanel.clipOffset = new Vector2(0, -verticalScrollBar.value * (m_totalHeight - m_scrollViewHeight));
		uiPanel.transform.localPosition = new Vector3(0, -uiPanel.clipOffset.y, 0);
		m_isNeedReDrawAll = true;
	}

	/// <summary>
	/// Only informs the user: Yes switches the sort-by preference to 0, and the checkbox stores the
	/// don't-show-again choice.
	/// </summary>
	public void TryToShowInformingDialogForReorder() {
		if (!_yesNoDialogDontShowAgainPreferences.DontShowInstReorderSortByOption.Value) {
			var popUp = _yesNoDialogWithDontShowAgainCheckBoxFactory.Create(
				_yesNoDialogInitializationDataForReorderBricksSortByOptionIsNotSelected);
			popUp.OnSubmit += isYes => {
				if (isYes) {
					Preferences.Instance.InstructionMakerPref.StepEditorPartListSortBy = 0;
				}
			};
			popUp.OnClickDontShowAgain += isChecked => {
				_yesNoDialogDontShowAgainPreferences.DontShowInstReorderSortByOption.Value = isChecked;
			};
		}
	}
	
	/// <summary>
	/// Builds the new ordered part list for targetStep. Without targetPart, the unselected parts
	/// come first and the selection is appended. With targetPart, the order is unselected parts
	/// before it, then the selection, then unselected parts from it onward. For example, parts A,
	/// B, T, C with B and X selected and target T give A, B, X, T, C (the selection in its sorted
	/// order).
	/// </summary>
	public void MoveSelectedBricks(LDrawStep targetStep, LDrawPart targetPart) {
		if (targetStep == null) {
			return;
		}

		List<LDrawPart> modifyingList = new List<LDrawPart>();
		if (targetPart == null) {
			List<LDrawPrimitive> parts = targetStep.SubPrimitives;
			for (int i = 0; i < parts.Count; i++) {
				if (!SelectionManager.Instance.isAlreadySelecting(parts[i] as LDrawPart)) {
					modifyingList.Add(parts[i] as LDrawPart);
				}
			}

			modifyingList.AddRange(SelectionManager.Instance.SortedSelectingList);
		} else {
			List<LDrawPrimitive> parts = targetStep.SubPrimitives;
			int index = 0;
			for (int i = 0; i < parts.Count; i++) {
				if (parts[i] is LDrawPart) {
					LDrawPart part = parts[i] as LDrawPart;
					if (part == targetPart) {
						index = i;
						break;
					} else if (!SelectionManager.Instance.isAlreadySelecting(part)) {
						modifyingList.Add(part);
					}
				}
			}

			modifyingList.AddRange(SelectionManager.Instance.SortedSelectingList);
			for (int i = index; i < parts.Count; i++) {
				if (parts[i] is LDrawPart) {
					LDrawPart part = parts[i] as LDrawPart;
					if (!SelectionManager.Instance.isAlreadySelecting(part)) {
						modifyingList.Add(part);
					}
				}
			}
		}

		// Applies the list, clears the selection and schedules a reindex for the next Update.
		BelleMexWrapper.Instance.updateStepInfo(targetStep, modifyingList);
		SelectionManager.Instance.clearSelection();
		m_isNeedToRecalculateItemIndex = true;

		if (!Ins_StepEditor.Current.CurrentStep.ParentModel.IsValidStepIndex) {
			Ins_StepEditor.Current.CurrentStep.ParentModel.UpdateStepIndex();
		}

		int stepIndex1 = Ins_StepEditor.Current.CurrentStep.Index;
		int stepIndex2 = targetStep.Index;
		LDrawModel ldrawModel = targetStep.ParentModel;
		if (stepIndex1 > stepIndex2) {
			int tmp = stepIndex2;
			stepIndex2 = stepIndex1;
			stepIndex1 = tmp;
		}

		// Only steps strictly between the current step and the target are notified; with indexes 2
		// and 6, these are steps 3, 4 and 5.
		for (int i = stepIndex1 + 1; i < stepIndex2; i++) {
			ldrawModel.Steps[i].NotifyChangedSubPrimitive();
		}
	}

	private void HandleOnCurrentStepChanged() {
		if (Ins_StepEditor.Current == null) {
			return;
		}

		// A different model needs a full rebuild, and scrolling waits until that rebuild has run.
		if (Ins_StepEditor.Current.ActiveModel != m_ActiveModel) {
			m_ActiveModel = Ins_StepEditor.Current.ActiveModel;
			m_isNeedRebuildAll = true;
			return;
		}

		for (int i = 0; i < m_indexToMeta.Count; i++) {
			if (m_indexToMeta[i].Step == Ins_StepEditor.Current.CurrentStep) {
				AdjustScrollBarPositionForItemMeta(m_indexToMeta[i]);
				break;
			}
		}
	}

	private void HandleNeedRecalculateItemIndex() {
		m_isNeedToRecalculateItemIndex = true;
	}

	private void HandleEscKey(KeyCode keyCode) {
		if (keyCode == KeyCode.Escape) {
			ClearSelectingStepCardItems();
		}
	}

	public void ClearSelectingStepCardItems() {
		foreach (Ins_StepEditor_StepItemMeta itemMeta in SelectingStepMetaSet) {
			itemMeta.NotifyUpdateState();
		}

		SelectingStepMetaSet.Clear();
		SelectedStepMetaHistory.Clear();
	}

	/// <summary>
	/// On release, walks the ancestors of the released object and clears the selection if
	/// RightPanelTransformRef is among them.
	/// </summary>
	private void HandleMouseEventPress(GameObject obj, bool isPress) {
		if (!isPress) {
			var parent = obj.transform.parent;
			while (parent != null) {
				if (parent == RightPanelTransformRef) {
					ClearSelectingStepCardItems();
					return;
				}

				parent = parent.parent;
			}
		}
	}

	/// <summary>
	/// Each enable starts with no cards selected.
	/// </summary>
	private void OnEnable() {
		ClearSelectingStepCardItems();
	}

	#endregion

	#region methods

	private void initEventHandler() {
		// A current-step change only raises a flag; Update does the scrolling.
		EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, HandleNeedAdjustScrollBarPosToCurrentStep);
		scrollView.onMomentumMove += OnScrollViewMove;
		EventDelegate.Add(verticalScrollBar.onChange, OnHandleVerticalScrollBarValueChanged);
		Preferences.Instance.onScreenSizeChanged += SetIsNeedReDrawAll;
		Ins_KeyboardShortCutManager.onKey += HandleEscKey;
		UICamera.onPress += HandleMouseEventPress;
		_signalBus.Subscribe<ColorMapChangedSignal>(OnColorMapChanged);
		_signalBus.Subscribe<StepsReorderedSignal>(HandleNeedRecalculateItemIndex);
		_signalBus.Subscribe<StepsAddedSignal>(HandleNeedRecalculateItemIndex);
		_signalBus.Subscribe<StepsRemovedSignal>(HandleNeedRecalculateItemIndex);
	}

	private void OnDestroy() {
		UICamera.onPress -= HandleMouseEventPress;
		Preferences.Instance.onScreenSizeChanged -= SetIsNeedReDrawAll;
		EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, HandleNeedAdjustScrollBarPosToCurrentStep);
		Ins_KeyboardShortCutManager.onKey -= HandleEscKey;
		// TryUnsubscribe does not throw when no subscription exists.
		_signalBus.TryUnsubscribe<ColorMapChangedSignal>(OnColorMapChanged);
		_signalBus.TryUnsubscribe<StepsReorderedSignal>(HandleNeedRecalculateItemIndex);
		_signalBus.TryUnsubscribe<StepsAddedSignal>(HandleNeedRecalculateItemIndex);
		_signalBus.TryUnsubscribe<StepsRemovedSignal>(HandleNeedRecalculateItemIndex);
	}

	private void SetIsNeedReDrawAll() {
		m_isNeedReDrawAll = true;
	}

	/// <summary>
	/// Finds children by name. The highlight loop casts 0..2 to DragDropHighlightType; only Box and
	/// LineItem map to objects, which are hidden and stored, and other values are skipped.
	/// </summary>
	private void getComponents() {
		scrollView = transform.Find("Scroll View").GetComponent<UIScrollView>();
		m_scrollPosition = scrollView.transform.localPosition.y;
		scrollViewWidget = scrollView.transform.parent.GetComponent<UIWidget>();
		flowlayout = scrollView.transform.Find("Flow").GetComponent<UIFlow>();
		verticalScrollBar = scrollView.transform.parent.Find("OverlayPanelForScrollBar").Find("Scrollbar")
		                              .GetComponent<UIScrollBar>();
		uiPanel = scrollView.GetComponent<UIPanel>();

		dragDropHighlightItemList.Clear();
		int count = 3;
		for (int i = 0; i < count; i++) {
			UIWidget dragDropHighlightItem = null;
			switch ((StepList.DragDropHighlightType)i) {
				case StepList.DragDropHighlightType.Box:
					dragDropHighlightItem = scrollView.transform.Find("HighlightBox").GetComponent<UIWidget>();
					break;
				case StepList.DragDropHighlightType.LineItem:
					dragDropHighlightItem = scrollView.transform.Find("HighlightLinePart").GetComponent<UIWidget>();
					break;
			}

			if (dragDropHighlightItem == null) {
				continue;
			}

			dragDropHighlightItem.transform.gameObject.SetActive(false);
			dragDropHighlightItemList.Add(i, dragDropHighlightItem);
		}
	}

	private void HandleNeedAdjustScrollBarPosToCurrentStep() {
		if (Ins_StepEditor.Current.CurrentStep != lastUpdatedCurrentStep) {
			lastUpdatedCurrentStep = Ins_StepEditor.Current.CurrentStep;
			m_isNeedAdjustScrollBarPosToCurrentStep = true;
		}
	}

	// Use this for initialization
	private void Start() {
		// getComponents must run before initEventHandler, because the handlers attach to the
		// scroll view and the bar it finds.
		SelectionManager.Instance.clearSelection();
		if (scrollView == null) {
			getComponents();
		}

		initEventHandler();

		m_isNeedRebuildAll = true;
		Current = this;
	}

	// Update is called once per frame
	private void Update() {
		// The pool size depends on the height, so all cards are discarded; RedrawAll then stores
		// the new height, so this happens once per change.
		if (m_scrollViewHeight != scrollViewWidget.height) {
			DestroyAllVisibleItem();
			m_isNeedReDrawAll = true;
		}

		if (m_isNeedRebuildAll) {
			m_isNeedRebuildAll = false;
			// ReBuildAll raises the reindex flag, which is consumed later in this same frame.
			ReBuildAll();
			ClearSelectingStepCardItems();
			m_isNeedReDrawAll = true;
		}

		if (m_isNeedToRecalculateItemIndex) {
			m_isNeedToRecalculateItemIndex = false;
			CalculateIndexingOfItems();
			// Positions have moved, so the current step is brought back into view after the
			// redraw.
			m_isNeedAdjustScrollBarPosToCurrentStep = true;
		}

		if (m_isNeedReDrawAll) {
			m_isNeedReDrawAll = false;
			RedrawAll();
		}

		// Runs after RedrawAll so that currentVisibleMeta reflects this frame's layout.
		if (m_isNeedAdjustScrollBarPosToCurrentStep) {
			m_isNeedAdjustScrollBarPosToCurrentStep = false;
			HandleOnCurrentStepChanged();
		}

		// Auto-scroll moves by 0.04 per frame until the top (clipOffset.y > 0) or the bottom is
		// passed, then stops.
		if (m_autoScrollDirection > 0) {
			if (uiPanel.clipOffset.y > 0) {
				m_autoScrollDirection = 0;
				return;
			}

			scrollView.Scroll(0.04f);
		} else if (m_autoScrollDirection < 0) {
			if (m_totalHeight + uiPanel.clipOffset.y - scrollViewWidget.height < 0) {
				m_autoScrollDirection = 0;
				return;
			}

			scrollView.Scroll(-0.04f);
		}
	}

	/// <summary>
	/// After shifting y by half the view height, a point within 50 of the top edge sets direction
	/// 1, and one within 50 of a bottom line inset by 100 sets −1. With a 600-high view at the top,
	/// an input of 280 becomes −20, which is within 20 of the top and sets 1; an input of −180
	/// becomes −480, which is within 20 of −500 and sets −1.
	/// </summary>
	public void CheckAutoScrollMove(float y, bool forceStop = false) {
		if (forceStop) {
			m_autoScrollDirection = 0;
			return;
		}

		y -= 0.5f * scrollViewWidget.height;
		float end = uiPanel.clipOffset.y;
		float start = end - scrollViewWidget.height + 100;
		float detectDistance = 50;
		if (Mathf.Abs(end - y) < detectDistance) {
			m_autoScrollDirection = 1;
		} else if (Mathf.Abs(start - y) < detectDistance) {
			m_autoScrollDirection = -1;
		} else {
			m_autoScrollDirection = 0;
		}
	}

	public void AddOnAutoScrollMoveEvent(FloatInputDelegate func) {
		// Resets the baseline so the first delta covers only movement after subscribing.
		m_scrollPosition = scrollView.transform.localPosition.y;
		onAutoScrollMove += func;
	}

	public void RemoveOnAutoScrollMoveEvent(FloatInputDelegate func) {
		m_scrollPosition = scrollView.transform.localPosition.y;
		onAutoScrollMove -= func;
	}

	/// <summary>
	/// Clears each meta's cached part list and notifies a content change so the cards rebuild their
	/// contents.
	/// </summary>
	private void OnColorMapChanged(ColorMapChangedSignal signal) {
		foreach (Ins_StepEditor_StepItemMeta itemMeta in m_AllStepMetaList) {
			itemMeta.CachedPartListToShow = null;
			itemMeta.NotifyStepContentsChanged();
		}
	}

	#endregion

	#region DI

	private YesNoDialogWithDontShowAgainCheckBox_Factory _yesNoDialogWithDontShowAgainCheckBoxFactory;
	private YesNoDialogDontShowAgainPreferences _yesNoDialogDontShowAgainPreferences;
	private SignalBus _signalBus;

	/// <summary>
	/// Zenject method injection; it must run before Start, which subscribes through _signalBus.
	/// </summary>
	[Inject]
	public void Init(
		YesNoDialogWithDontShowAgainCheckBox_Factory yesNoDialogWithDontShowAgainCheckBoxFactory,
		YesNoDialogDontShowAgainPreferences yesNoDialogDontShowAgainPreferences,
		SignalBus signalBus
	) {
		_yesNoDialogWithDontShowAgainCheckBoxFactory = yesNoDialogWithDontShowAgainCheckBoxFactory;
		_yesNoDialogDontShowAgainPreferences = yesNoDialogDontShowAgainPreferences;
		_signalBus = signalBus;
	}

	#endregion

	#region Properties

	/// <summary>
	/// Unordered; use SortedSelectingSteps to get the steps in order.
	/// </summary>
	public HashSet<Ins_StepEditor_StepItemMeta> SelectingStepMetaSet { get; } = new HashSet<Ins_StepEditor_StepItemMeta>();
	/// <summary>
	/// Click order; its last entry is the shift-click anchor.
	/// </summary>
	private List<Ins_StepEditor_StepItemMeta> SelectedStepMetaHistory { get; } = new List<Ins_StepEditor_StepItemMeta>();

	/// <summary>
	/// Returns a new list of the selected steps plus the current step, sorted by refreshed index;
	/// for example, selected indexes 5 and 2 with current step 3 give 2, 3, 5.
	/// </summary>
	public List<LDrawStep> SortedSelectingSteps {
		get {
			List<LDrawStep> ret = new List<LDrawStep>();
			foreach (Ins_StepEditor_StepItemMeta itemMeta in SelectingStepMetaSet) {
				ret.Add(itemMeta.Step);
			}

			if (!ret.Contains(Ins_StepEditor.Current.CurrentStep)) {
				ret.Add(Ins_StepEditor.Current.CurrentStep);
			}

			Ins_StepEditor.Current.ActiveModel.UpdateStepIndex();
			ret.Sort((stepA, stepB) => stepA.Index - stepB.Index);

			return ret;
		}
	}

	#endregion
}
