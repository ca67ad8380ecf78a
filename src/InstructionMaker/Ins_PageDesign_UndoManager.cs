/*
 * Undo and redo commands for edits made in the instruction page designer to a step item, its parts
 * list, sub-model preview, rotation indicator, camera views and callouts. Each class holds a
 * before and an after state of one group of properties and writes one side back into the live data
 * object when undo or redo is called. Nine of the fourteen classes read the old state from the
 * target object in their constructor, so they must be built before the edit is applied. The
 * parts-list resize and component-depth actions take both states from the caller, the rotation
 * indicator action reads old values as its properties are assigned, and the callout conversion and
 * arrow actions swap whole lists. Every undo and redo first calls the inherited
 * ApplyCurrentSelectingItemMeta and only then changes data.
 */
using System.Collections.Generic;
using Script.LDrawFiles;
using Script.Services;
using UnityEngine;
using InstructionMaker;
using Ins_StyleHelper;
using Studio.DataModel.Camera;

namespace InstructionMaker
{
    /// <summary>
    /// Reverses adding or removing a batch of arrows on one callout. The field keeps the caller's
    /// list object itself, and the same object goes to both AddArrowData and RemoveArrowData, so
    /// any later change the caller makes to that list shows up in every later undo and redo.
    /// </summary>
    public class Change_Ins_PageDesign_StepItem_CallOutProperties_ChangeNumArrowsAction : Ins_PageDesign_UndoAction
    {
        private List<Ins_CalloutArrowItemData> m_itemDataList;
        private CallOutItemData m_parentCallout;
        /// <summary>
        /// True when the recorded edit added the arrows, so redo adds and undo removes; false swaps
        /// both directions, so redo removes and undo puts the arrows back.
        /// </summary>
        private bool m_isAdd;

        public Change_Ins_PageDesign_StepItem_CallOutProperties_ChangeNumArrowsAction(CallOutItemData parentCallout, List<Ins_CalloutArrowItemData> arrowDataList, bool isAdd)
        {
            m_parentCallout = parentCallout;
            m_itemDataList = arrowDataList;
            m_isAdd = isAdd;
        }

        public override void undo()
        {
            // Runs before any data changes, as at the start of every undo and redo in this file.
            ApplyCurrentSelectingItemMeta();

            if (m_isAdd)
            {
                m_parentCallout.RemoveArrowData(m_itemDataList);
            }
            else
            {
                m_parentCallout.AddArrowData(m_itemDataList);
            }
            // Called after whichever branch ran, so listeners hear about the callout exactly once
            // per undo, whether arrows were added or removed.
            m_parentCallout.NotifyCalloutDataChanged();
        }

        public override void redo()
        {
            ApplyCurrentSelectingItemMeta();
            // Mirror of undo with the two branches exchanged; for an add action, undo then redo
            // leaves the callout with the arrows present again.
            if (m_isAdd)
            {
                m_parentCallout.AddArrowData(m_itemDataList);
            }
            else
            {
                m_parentCallout.RemoveArrowData(m_itemDataList);
            }
            m_parentCallout.NotifyCalloutDataChanged();
        }
    }

    /// <summary>
    /// Restores the camera view of a step inside a callout. Unlike the main step-view camera
    /// action, it only assigns the value and makes no propagation call afterwards.
    /// </summary>
    public class Change_Ins_PageDesign_StepItem_CallOutStepViewCameraControlAction : Ins_PageDesign_UndoAction
    {
        private Ins_CalloutStepItemData m_callOutStepItemData;

        private CameraControlInfo m_oldCameraInfo;
        private CameraControlInfo m_newCameraInfo;

        public Change_Ins_PageDesign_StepItem_CallOutStepViewCameraControlAction(Ins_CalloutStepItemData callOutStepItemData, CameraControlInfo newControlInfo)
        {
            m_callOutStepItemData = callOutStepItemData;
            // The old camera info is whatever the callout step holds when this constructor runs,
            // so the action must be created before the new info is assigned; otherwise undo would
            // write back the new value.
            m_oldCameraInfo = callOutStepItemData.CameraControlInfo;
            m_newCameraInfo = newControlInfo;
        }

        public override void undo()
        {
            ApplyCurrentSelectingItemMeta();
            m_callOutStepItemData.CameraControlInfo = m_oldCameraInfo;
        }

        public override void redo()
        {
            ApplyCurrentSelectingItemMeta();
            m_callOutStepItemData.CameraControlInfo = m_newCameraInfo;
        }
    }

    /// <summary>
    /// Reverses a change to the loaded file's page item list by calling ChangePageDataList with the
    /// caller's two lists exchanged. Undo and redo read only the start index and the two lists.
    /// </summary>
    public class Change_Ins_PageDesign_StepItem_ConvertCallOutAction : Ins_PageDesign_UndoAction
    {
        private Ins_StepItemData m_StepData;
        private CallOutItemData m_calloutData;
        private bool m_IsConvertIntoCallOut;

        /// <summary>
        /// Passed unchanged to ChangePageDataList in both directions, so the forward edit and its
        /// reversal work from the same position in the page data.
        /// </summary>
        private int m_startIndex;
        private List<Ins_PageItemData> m_removedPageItemDataList;
        private List<Ins_PageItemData> m_addedPageItemDataList;

        public Change_Ins_PageDesign_StepItem_ConvertCallOutAction(Ins_StepItemData stepData, CallOutItemData callOutData, bool isConvertIntoCallOut, int startIndex,
            List<Ins_PageItemData> removedPageItemDataList, List<Ins_PageItemData> addedPageItemDataList)
        {
            m_StepData = stepData;
            m_calloutData = callOutData;
            m_IsConvertIntoCallOut = isConvertIntoCallOut;
            m_startIndex = startIndex;

            m_removedPageItemDataList = removedPageItemDataList;
            m_addedPageItemDataList = addedPageItemDataList;
        }

        public override void undo()
        {
            ApplyCurrentSelectingItemMeta();

            // The instruction data is looked up from the currently loaded file each time instead
            // of being stored in the action. If the lookup fails, an error is logged and the
            // method returns without touching any page.
            if(!LDrawExtension.TryGetInsData(LoadedFileService.Instance.LoadedFile, out var insData))
            {
                Debug.LogError("Loaded file does not contain Ins data.");
                return;
            }

            // The lists are passed in the opposite order from redo: redo hands over (removed,
            // added) and undo hands over (added, removed). One call with the roles exchanged
            // therefore reverses the other, and the final true argument is the same in both.
            insData.ChangePageDataList(m_startIndex, m_addedPageItemDataList, m_removedPageItemDataList, true);
        }

        public override void redo()
        {
            ApplyCurrentSelectingItemMeta();

            // Same lookup and failure handling as undo; on failure the removed pages are not
            // replaced.
            if (!LDrawExtension.TryGetInsData(LoadedFileService.Instance.LoadedFile, out var insData))
            {
                Debug.LogError("Loaded file does not contain Ins data.");
                return;
            }

            insData.ChangePageDataList(m_startIndex, m_removedPageItemDataList, m_addedPageItemDataList, true);
        }
    }

    /// <summary>
    /// Reverses a move of the step view by restoring its target position offset together with the
    /// flag that marks the offset as forced.
    /// </summary>
    public class Change_Ins_PageDesign_StepItem_MoveStepViewAction : Ins_PageDesign_UndoAction
    {
        private Ins_StepItemData m_itemData;

        private Vector3 m_oldPos;
        private Vector3 m_newPos;

        private bool m_oldIsForced;
        private bool m_newIsForced;

        public Change_Ins_PageDesign_StepItem_MoveStepViewAction(Ins_StepItemData stepData, Vector3 newPos, bool newIsForced)
        {
            m_itemData = stepData;

            // Both old values are read from the step here, so the action must be built before the
            // caller writes newPos and newIsForced into the step.
            m_oldPos = stepData.TargetPosOffset;
            m_newPos = newPos;

            m_oldIsForced = stepData.IsForcedTargetPosOffset;
            m_newIsForced = newIsForced;
        }

        public override void undo()
        {
            ApplyCurrentSelectingItemMeta();
            m_itemData.TargetPosOffset = m_oldPos;
            // The offset and forced flag are always written as a pair, so after undo or redo they
            // both come from the same state.
            m_itemData.IsForcedTargetPosOffset = m_oldIsForced;
        }

        public override void redo()
        {
            ApplyCurrentSelectingItemMeta();
            m_itemData.TargetPosOffset = m_newPos;
            m_itemData.IsForcedTargetPosOffset = m_newIsForced;
        }
    }

    /// <summary>
    /// Reverses a parts-list style edit. Sixteen properties are kept as old and new pairs:
    /// global-style flag, background, border, part scale, font, padding, spacing and padding unit.
    /// </summary>
    public class Change_Ins_PageDesign_StepItem_PartListAction : Ins_PageDesign_UndoAction
    {
        private Ins_StepItemData m_StepData;
        private bool m_oldGlobalStyle;
        private bool m_newGlobalStyle;
        private bool m_oldIsUsingBackground;
        private bool m_newIsUsingBackground;
        private Color m_oldBgColor;
        private Color m_newBgColor;

        private bool m_oldIsUsingBorder;
        private bool m_newIsUsingBorder;
        private Color m_oldBorderColor;
        private Color m_newBorderColor;
        private int m_oldBorderThickness;
        private int m_newBorderThickness;
        private int m_oldBorderRadius;
        private int m_newBorderRadius;

        private float m_oldItemScale;
        private float m_newItemScale;

        private string m_oldFontFamily;
        private string m_newFontFamily;
        private FontStyle m_oldFontStyle;
        private FontStyle m_newFontStyle;
        private int m_oldFontSize;
        private int m_newFontSize;
        private Color m_oldFontColor;
        private Color m_newFontColor;
        private Vector2 m_oldFontOffsetInMili;
        private Vector2 m_newFontOffsetInMili;

        private Vector4 m_oldPaddingInMili;
        private Vector4 m_NewPaddingInMili;
        private Vector2 m_oldSpacingInMili;
        private Vector2 m_newSpacingInMili;
        /// <summary>
        /// PaddingUnit is a single property on the step that the step number and sub-model preview
        /// actions also write. Undoing any of these three actions sets the unit back to the value
        /// that action saw when it was built.
        /// </summary>
        private LengthUnitT m_oldPaddingUnit;
        private LengthUnitT m_newPaddingUnit;

        public Change_Ins_PageDesign_StepItem_PartListAction(Ins_StepItemData stepData, bool newUseGlobalStyle, bool newUseBGColor, Color newBGColor, bool newUseBorder, 
            Color newBordercolor, int newBorderThickness, int newBorderRadius, float newScale, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector2 newFontOffset,
            Vector4 newPadding, Vector2 newSpacing, LengthUnitT newPaddingUnit)
        {
            m_StepData = stepData;

            // All sixteen old values are read from stepData before any new value is stored, so the
            // caller must construct the action before changing the step.
            m_oldGlobalStyle = stepData.IsPartsListUseGlobalStyle;
            m_oldIsUsingBackground = stepData.IsPartsListUseBackground;
            m_oldBgColor = stepData.PartsListBgColor;

            m_oldIsUsingBorder = stepData.IsPartsListUseBorder;
            m_oldBorderColor = stepData.PartsListBorderColor;
            m_oldBorderThickness = stepData.PartsListBorderThickness;
            m_oldBorderRadius = stepData.PartsListBorderRadius;

            m_oldItemScale = stepData.PartsListPartScale;

            m_oldFontFamily = stepData.PartsListFontFamily;
            m_oldFontStyle = stepData.PartsListFontStyle;
            m_oldFontSize = stepData.PartsListFontSize;
            m_oldFontColor = stepData.PartsListFontColor;
            m_oldFontOffsetInMili = stepData.PartsListFontOffsetInMili;

            m_oldPaddingInMili = stepData.PartsListPaddingInMili;
            m_oldSpacingInMili = stepData.PartsListSpacingInMili;
            m_oldPaddingUnit = stepData.PaddingUnit;

            m_newGlobalStyle = newUseGlobalStyle;
            m_newIsUsingBackground = newUseBGColor;
            m_newBgColor = newBGColor;

            m_newIsUsingBorder = newUseBorder;
            m_newBorderColor = newBordercolor;
            m_newBorderThickness = newBorderThickness;
            m_newBorderRadius = newBorderRadius;

            m_newItemScale = newScale;

            m_newFontFamily = newFontFamily;
            m_newFontStyle = newFontStyle;
            m_newFontSize = newFontSize;
            m_newFontColor = newFontColor;
            m_newFontOffsetInMili = newFontOffset;

            m_NewPaddingInMili = newPadding;
            m_newSpacingInMili = newSpacing;
            m_newPaddingUnit = newPaddingUnit;
        }

        public override void undo()
        {
            ApplyCurrentSelectingItemMeta();

            // Background and border settings are restored first, followed by scale, font, padding
            // and spacing.
            m_StepData.IsPartsListUseBackground = m_oldIsUsingBackground;
            m_StepData.PartsListBgColor = m_oldBgColor;
            m_StepData.IsPartsListUseBorder = m_oldIsUsingBorder;
            m_StepData.PartsListBorderColor = m_oldBorderColor;
            m_StepData.PartsListBorderThickness = m_oldBorderThickness;
            m_StepData.PartsListBorderRadius = m_oldBorderRadius;

            m_StepData.PartsListPartScale = m_oldItemScale;

            m_StepData.PartsListFontFamily = m_oldFontFamily;
            m_StepData.PartsListFontStyle = m_oldFontStyle;
            m_StepData.PartsListFontSize = m_oldFontSize;
            m_StepData.PartsListFontColor = m_oldFontColor;
            m_StepData.PartsListFontOffsetInMili = m_oldFontOffsetInMili;

            m_StepData.PartsListPaddingInMili = m_oldPaddingInMili;
            m_StepData.PartsListSpacingInMili = m_oldSpacingInMili;
            m_StepData.PaddingUnit = m_oldPaddingUnit;

            // The global-style flag is written after every individual field, in both undo and
            // redo, as in the step number, step component and sub-model preview actions; new
            // fields should go above this line to keep that order.
            m_StepData.IsPartsListUseGlobalStyle = m_oldGlobalStyle;
        }

        public override void redo()
        {
            ApplyCurrentSelectingItemMeta();

            m_StepData.IsPartsListUseBackground = m_newIsUsingBackground;
            m_StepData.PartsListBgColor = m_newBgColor;
            m_StepData.IsPartsListUseBorder = m_newIsUsingBorder;
            m_StepData.PartsListBorderColor = m_newBorderColor;
            m_StepData.PartsListBorderThickness = m_newBorderThickness;
            m_StepData.PartsListBorderRadius = m_newBorderRadius;

            m_StepData.PartsListPartScale = m_newItemScale;

            m_StepData.PartsListFontFamily = m_newFontFamily;
            m_StepData.PartsListFontStyle = m_newFontStyle;
            m_StepData.PartsListFontSize = m_newFontSize;
            m_StepData.PartsListFontColor = m_newFontColor;
            m_StepData.PartsListFontOffsetInMili = m_newFontOffsetInMili;

            // The field holding the new padding is the one whose name starts with a capital N.
            m_StepData.PartsListPaddingInMili = m_NewPaddingInMili;
            m_StepData.PartsListSpacingInMili = m_newSpacingInMili;
            m_StepData.PaddingUnit = m_newPaddingUnit;

            m_StepData.IsPartsListUseGlobalStyle = m_newGlobalStyle;
        }
    }

    /// <summary>
    /// Reverses a resize of the parts-list rectangle. Both rectangles come from the caller, so
    /// unlike most actions here it can be created after the step already holds the new size.
    /// </summary>
    public class Change_Ins_PageDesign_StepItem_PartsList_ResizeAction : Ins_PageDesign_UndoAction
    {
        private Ins_StepItemData m_itemData;

        private Rect m_oldRect;
        private Rect m_newRect;

        public Change_Ins_PageDesign_StepItem_PartsList_ResizeAction(Ins_StepItemData itemData, Rect oldRect, Rect newRect)
        {
            m_itemData = itemData;

            m_oldRect = oldRect;
            m_newRect = newRect;
        }

        public override void undo()
        {
            ApplyCurrentSelectingItemMeta();
            // The whole Rect, position and size together, is replaced in one assignment.
            m_itemData.PartListRect = m_oldRect;
        }

        public override void redo()
        {
            ApplyCurrentSelectingItemMeta();
            m_itemData.PartListRect = m_newRect;
        }
    }

    /// <summary>
    /// Reverses a change to the step's content rectangle offset.
    /// </summary>
    public class Change_Ins_PageDesign_StepItem_ResizeAction : Ins_PageDesign_UndoAction
    {
        private Ins_StepItemData m_itemData;

        private Rect m_oldRectOffset;
        private Rect m_newRectOffset;

        private int m_newDepth;

        /// <summary>
        /// 단계 뷰 리사이징 동작에 대한 반복 실행을 위한 클래스
        /// </summary>
        /// <param name="itemData">단계 뷰</param>
        /// <param name="newRectOffset">이후 메인 단계 Rect 오프셋 좌표</param>
        public Change_Ins_PageDesign_StepItem_ResizeAction(Ins_StepItemData itemData, Rect newRectOffset)
        {
            m_itemData = itemData;

            // Read from the step at construction, so the action must be created before
            // ContentRectOffset is changed.
            m_oldRectOffset = itemData.ContentRectOffset;
            m_newRectOffset = newRectOffset;
        }

        public override void undo()
        {
            ApplyCurrentSelectingItemMeta();
            m_itemData.ContentRectOffset = m_oldRectOffset;
        }

        public override void redo()
        {
            ApplyCurrentSelectingItemMeta();
            m_itemData.ContentRectOffset = m_newRectOffset;
        }
    }

    /// <summary>
    /// Records edits to the rotation indicator's visibility and rectangle separately. Each is set
    /// through a write-only property, and undo and redo touch only the properties that were set.
    /// </summary>
    public class Change_Ins_PageDesign_StepItem_RotationIndicatorAction : Ins_PageDesign_UndoAction
    {
        private Ins_StepItemData m_StepData;

        /// <summary>
        /// Both start false. A property whose flag stays false is never written by undo or redo, so
        /// changing only visibility leaves the indicator rectangle alone.
        /// </summary>
        private bool m_isModifiedVisible = false;
        private bool m_isModifiedRect = false;

        private bool m_oldIsVisible;
        private bool m_newIsVisible;

        public bool IsVisible
        {
            set
            {
                m_isModifiedVisible = true;

                // The old value is read when the property is assigned, not when the action is
                // constructed. Assign IsVisible before changing the step; assigning it a second
                // time replaces the old value with whatever the step holds at that moment.
                m_oldIsVisible = m_StepData.IsShowRotationIndicator;
                m_newIsVisible = value;
            }
        }

        private Rect m_oldRect;
        private Rect m_newRect;

        public Rect Rect
        {
            set
            {
                m_isModifiedRect = true;

                // Same timing rule as IsVisible: the old rectangle is read from the step at the
                // moment Rect is assigned.
                m_oldRect = m_StepData.RotationIndicationRect;
                m_newRect = value;
            }
        }

        public Change_Ins_PageDesign_StepItem_RotationIndicatorAction(Ins_StepItemData stepData)
        {
            m_StepData = stepData;
        }

        public override void undo()
        {
            ApplyCurrentSelectingItemMeta();

            // If neither property was ever set, undo only calls ApplyCurrentSelectingItemMeta and
            // changes nothing on the step.
            if (m_isModifiedVisible)
            {
                m_StepData.IsShowRotationIndicator = m_oldIsVisible;
            }

            if (m_isModifiedRect)
            {
                m_StepData.RotationIndicationRect = m_oldRect;
            }
        }

        public override void redo()
        {
            ApplyCurrentSelectingItemMeta();

            // Redo follows the same checks as undo, so one action can carry a visibility change, a
            // rectangle change, both or neither.
            if (m_isModifiedVisible)
            {
                m_StepData.IsShowRotationIndicator = m_newIsVisible;
            }

            if (m_isModifiedRect)
            {
                m_StepData.RotationIndicationRect = m_newRect;
            }
        }
    }

    /// <summary>
    /// Reverses which components the step shows (step number, parts list, sub-model preview), the
    /// global-style flag for components, and the layout data kept on the step's parent slot.
    /// </summary>
    public class Change_Ins_PageDesign_StepItem_StepComponentAction : Ins_PageDesign_UndoAction
    {
        private Ins_StepItemData m_itemData;
        private bool m_oldGlobalStyle;
        private bool m_newGlobalStyle;

        private bool m_oldStepNumber;
        private bool m_newStepNumber;
        private bool m_oldPartsList;
        private bool m_newPartsList;
        private bool m_oldSubModelPreview;
        private bool m_newSubModelPreview;
        private Ins_StepItem_LayoutData m_oldStepLayoutData;
        private Ins_StepItem_LayoutData m_newStepLayoutData;

        public Change_Ins_PageDesign_StepItem_StepComponentAction(Ins_StepItemData currentStepData, 
            bool useGlobalStyle, bool stepNumber, bool partsList, bool subModelPreview, Ins_StepItem_LayoutData stepLayoutData)
        {
            m_itemData = currentStepData;
            m_oldGlobalStyle = currentStepData.IsStepComponentsUseGlobalStyle;
            m_oldStepNumber = currentStepData.IsShowStepNumber;
            m_oldPartsList = currentStepData.IsShow_PartList;
            m_oldSubModelPreview = currentStepData.IsShowSubmodelPreview;
            // The layout data belongs to the parent slot, not the step. ParentSlotItemData is read
            // again at every undo and redo, so the stored layout goes to whatever slot is the
            // parent at that time.
            m_oldStepLayoutData = currentStepData.ParentSlotItemData.StepItem_LayoutData;

            m_newGlobalStyle = useGlobalStyle;
            m_newStepNumber = stepNumber;
            m_newPartsList = partsList;
            m_newSubModelPreview = subModelPreview;
            m_newStepLayoutData = stepLayoutData;
        }

        public override void undo()
        {
            ApplyCurrentSelectingItemMeta();
            m_itemData.IsShowStepNumber = m_oldStepNumber;
            m_itemData.IsShow_PartList = m_oldPartsList;
            m_itemData.IsShowSubmodelPreview = m_oldSubModelPreview;
            // Layout is written before the global-style flag, which is written last, as in redo.
            m_itemData.ParentSlotItemData.StepItem_LayoutData = m_oldStepLayoutData;
            m_itemData.IsStepComponentsUseGlobalStyle = m_oldGlobalStyle;
        }

        public override void redo()
        {
            ApplyCurrentSelectingItemMeta();
            m_itemData.IsShowStepNumber = m_newStepNumber;
            m_itemData.IsShow_PartList = m_newPartsList;
            m_itemData.IsShowSubmodelPreview = m_newSubModelPreview;
            m_itemData.ParentSlotItemData.StepItem_LayoutData = m_newStepLayoutData;
            m_itemData.IsStepComponentsUseGlobalStyle = m_newGlobalStyle;
        }
    }

    /// <summary>
    /// Reverses a depth change for one component of a step. Both depths come from the caller, so it
    /// can be built after the depth has already been changed.
    /// </summary>
    public class Change_Ins_PageDesign_StepItem_StepComponentDepthAction : Ins_PageDesign_UndoAction
    {
        private Ins_StepItemData m_itemData;
        private Ins_StepItem_ComponentT m_componentType;

        private int m_oldDepth;
        private int m_newDepth;

        public Change_Ins_PageDesign_StepItem_StepComponentDepthAction(Ins_StepItemData stepData, Ins_StepItem_ComponentT componentType, int oldDepth, int newDepth)
        {
            m_itemData = stepData;
            m_componentType = componentType;

            m_oldDepth = oldDepth;
            m_newDepth = newDepth;
        }

        public override void undo()
        {
            ApplyCurrentSelectingItemMeta();
            // Only four component types map to a depth property. Any other value matches no case,
            // and undo and redo then change nothing beyond ApplyCurrentSelectingItemMeta. Example:
            // PartsList with oldDepth 2 and newDepth 5 makes redo set PartsListDepth to 5 and undo
            // set it back to 2.
            switch (m_componentType)
            {
                case Ins_StepItem_ComponentT.StepPreview:
                    m_itemData.StepPreviewDepth = m_oldDepth;
                    break;

                case Ins_StepItem_ComponentT.StepNumber:
                    m_itemData.StepNumberDepth = m_oldDepth;
                    break;

                case Ins_StepItem_ComponentT.SubModelPreview:
                    m_itemData.SubModelPreviewDepth = m_oldDepth;
                    break;

                case Ins_StepItem_ComponentT.PartsList:
                    m_itemData.PartsListDepth = m_oldDepth;
                    break;
            }
        }

        public override void redo()
        {
            ApplyCurrentSelectingItemMeta();
            switch (m_componentType)
            {
                case Ins_StepItem_ComponentT.StepPreview:
                    m_itemData.StepPreviewDepth = m_newDepth;
                    break;

                case Ins_StepItem_ComponentT.StepNumber:
                    m_itemData.StepNumberDepth = m_newDepth;
                    break;

                case Ins_StepItem_ComponentT.SubModelPreview:
                    m_itemData.SubModelPreviewDepth = m_newDepth;
                    break;

                case Ins_StepItem_ComponentT.PartsList:
                    m_itemData.PartsListDepth = m_newDepth;
                    break;
            }
        }
    }

    /// <summary>
    /// Reverses a step number style edit. Seven properties are kept as old and new pairs:
    /// global-style flag, font family, style, size, color, padding and padding unit.
    /// </summary>
    public class Change_Ins_PageDesign_StepItem_StepNumberAction : Ins_PageDesign_UndoAction
    {
        private Ins_StepItemData m_itemData;
        private bool m_oldGlobalStyle;
        private bool m_newGlobalStyle;

        private string m_oldFontFamily;
        private string m_newFontFamily;
        private FontStyle m_oldFontStyle;
        private FontStyle m_newFontStyle;
        private int m_oldFontSize;
        private int m_newFontSize;
        private Color m_oldFontColor;
        private Color m_newFontColor;
        private Vector4 m_oldPaddingInMili;
        private Vector4 m_NewPaddingInMili;
        private LengthUnitT m_oldPaddingUnit;
        private LengthUnitT m_newPaddingUnit;


        public Change_Ins_PageDesign_StepItem_StepNumberAction(Ins_StepItemData stepData, bool newUseGlobalStyle, string newFontFamily,
            FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector4 newPadding, LengthUnitT newPaddingUnit)
        {
            m_itemData = stepData;

            m_oldGlobalStyle = stepData.IsStepNumberUseGlobalStyle;

            m_oldFontFamily = stepData.StepNumberFontFamily;
            m_oldFontStyle = stepData.StepNumberFontStyle;
            m_oldFontSize = stepData.StepNumberFontSize;
            m_oldFontColor = stepData.StepNumberFontColor;
            m_oldPaddingInMili = stepData.StepNumberPaddingInMili;
            // This is the shared PaddingUnit that the parts-list and sub-model preview actions
            // also save and restore.
            m_oldPaddingUnit = stepData.PaddingUnit;

            m_newGlobalStyle = newUseGlobalStyle;
            
            m_newFontFamily = newFontFamily;
            m_newFontStyle = newFontStyle;
            m_newFontSize = newFontSize;
            m_newFontColor = newFontColor;
            m_NewPaddingInMili = newPadding;
            m_newPaddingUnit = newPaddingUnit;
        }

        public override void undo()
        {
            ApplyCurrentSelectingItemMeta();

            m_itemData.StepNumberFontFamily = m_oldFontFamily;
            m_itemData.StepNumberFontStyle = m_oldFontStyle;
            m_itemData.StepNumberFontSize = m_oldFontSize;
            m_itemData.StepNumberFontColor = m_oldFontColor;
            m_itemData.StepNumberPaddingInMili = m_oldPaddingInMili;
            m_itemData.PaddingUnit = m_oldPaddingUnit;
            // The global-style flag is written last, after the font and padding values, as in
            // redo.
            m_itemData.IsStepNumberUseGlobalStyle = m_oldGlobalStyle;
        }

        public override void redo()
        {
            ApplyCurrentSelectingItemMeta();

            m_itemData.StepNumberFontFamily = m_newFontFamily;
            m_itemData.StepNumberFontStyle = m_newFontStyle;
            m_itemData.StepNumberFontSize = m_newFontSize;
            m_itemData.StepNumberFontColor = m_newFontColor;
            m_itemData.StepNumberPaddingInMili = m_NewPaddingInMili;
            m_itemData.PaddingUnit = m_newPaddingUnit;
            m_itemData.IsStepNumberUseGlobalStyle = m_newGlobalStyle;
        }
    }

    /// <summary>
    /// Reverses a camera change on the main step view, then calls the step item data service with
    /// the step's SerializedStep after each assignment.
    /// </summary>
    public class Change_Ins_PageDesign_StepItem_StepViewCameraControlAction : Ins_PageDesign_UndoAction
    {
        private Ins_StepItemData m_itemData;

        private CameraControlInfo m_oldCameraInfo;
        private CameraControlInfo m_newCameraInfo;

        public Change_Ins_PageDesign_StepItem_StepViewCameraControlAction(Ins_StepItemData currentStepData, CameraControlInfo newControlInfo)
        {
            m_itemData = currentStepData;
            // Read from the step at construction, so the action must be created before the new
            // camera info is assigned.
            m_oldCameraInfo = currentStepData.CameraControlInfo;
            m_newCameraInfo = newControlInfo;
        }

        public override void undo()
        {
            ApplyCurrentSelectingItemMeta();
            m_itemData.CameraControlInfo = m_oldCameraInfo;
            // Called after the assignment so it runs with the restored camera info already in
            // place. Of the three camera actions in this file, this is the only one that makes the
            // call.
            IStepItemDataService.Instance.PropagateUpdateCameraControlInfo(m_itemData.SerializedStep);
        }

        public override void redo()
        {
            ApplyCurrentSelectingItemMeta();
            m_itemData.CameraControlInfo = m_newCameraInfo;
            IStepItemDataService.Instance.PropagateUpdateCameraControlInfo(m_itemData.SerializedStep);
        }
    }

    /// <summary>
    /// Reverses a sub-model preview style edit. Fifteen properties are kept as old and new pairs:
    /// global-style flag, background, border, multiplier visibility and position, font, padding and
    /// padding unit. Unlike the parts-list action, there is no font offset, spacing or scale.
    /// </summary>
    public class Change_Ins_PageDesign_StepItem_SubModelPreviewAction : Ins_PageDesign_UndoAction
    {
        private Ins_StepItemData m_StepData;
        private bool m_oldGlobalStyle;
        private bool m_newGlobalStyle;

        private bool m_oldIsUsingBackground;
        private bool m_newIsUsingBackground;
        private Color m_oldBgColor;
        private Color m_newBgColor;

        private bool m_oldIsUsingBorder;
        private bool m_newIsUsingBorder;
        private Color m_oldBorderColor;
        private Color m_newBorderColor;
        private int m_oldBorderThickness;
        private int m_newBorderThickness;
        private int m_oldBorderRadius;
        private int m_newBorderRadius;

        private bool m_oldIsShowMultiplier;
        private bool m_newIsShowMultiplier;
        private Vector2 m_oldMultiplierPos;
        private Vector2 m_newMultiplierPos;

        private string m_oldFontFamily;
        private string m_newFontFamily;
        private FontStyle m_oldFontStyle;
        private FontStyle m_newFontStyle;
        private int m_oldFontSize;
        private int m_newFontSize;
        private Color m_oldFontColor;
        private Color m_newFontColor;

        private Vector4 m_oldPaddingInMili;
        private Vector4 m_NewPaddingInMili;
        private LengthUnitT m_oldPaddingUnit;
        private LengthUnitT m_newPaddingUnit;

        public Change_Ins_PageDesign_StepItem_SubModelPreviewAction(Ins_StepItemData stepData, bool newUseGlobalStyle, bool newUseBGColor, Color newBGColor, bool newUseBorder,
            Color newBordercolor, int newBorderThickness, int newBorderRadius, bool newIsShowMultiplier, Vector2 newMultiplierPos,
            string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector4 newPadding, LengthUnitT newPaddingUnit)
        {
            m_StepData = stepData;

            m_oldGlobalStyle = stepData.IsSubModelPreviewUseGlobalStyle;

            m_oldIsUsingBackground = stepData.IsSubModelUseBackground;
            m_oldBgColor = stepData.SubmodelPreviewBgColor;
            m_oldIsUsingBorder = stepData.IsSubModelUseBorder;
            m_oldBorderColor = stepData.SubmodelPreviewBorderColor;
            m_oldBorderThickness = stepData.SubmodelPreviewBorderThickness;
            m_oldBorderRadius = stepData.SubmodelPreviewBorderRadius;

            // The multiplier's visibility and position are saved, and later restored, as a pair.
            m_oldIsShowMultiplier = stepData.IsShowSubmodelPreviewMultiplier;
            m_oldMultiplierPos = stepData.SubModelPreviewMultiplierPos;

            m_oldFontFamily = stepData.SubModelPreviewFontFamily;
            m_oldFontStyle = stepData.SubModelPreviewFontStyle;
            m_oldFontSize = stepData.SubModelPreviewFontSize;
            m_oldFontColor = stepData.SubModelPreviewFontColor;

            m_oldPaddingInMili = stepData.SubmodelPreviewPaddingInMili;
            // Shared padding unit, also saved by the step number and parts-list actions.
            m_oldPaddingUnit = stepData.PaddingUnit;

            m_newGlobalStyle = newUseGlobalStyle;

            m_newIsUsingBackground = newUseBGColor;
            m_newBgColor = newBGColor;
            m_newIsUsingBorder = newUseBorder;
            m_newBorderColor = newBordercolor;
            m_newBorderThickness = newBorderThickness;
            m_newBorderRadius = newBorderRadius;

            m_newIsShowMultiplier = newIsShowMultiplier;
            m_newMultiplierPos = newMultiplierPos;
            
            m_newFontFamily = newFontFamily;
            m_newFontStyle = newFontStyle;
            m_newFontSize = newFontSize;
            m_newFontColor = newFontColor;
            m_NewPaddingInMili = newPadding;
            m_newPaddingUnit = newPaddingUnit;
        }

        public override void undo()
        {
            ApplyCurrentSelectingItemMeta();

            m_StepData.IsSubModelUseBackground = m_oldIsUsingBackground;
            m_StepData.SubmodelPreviewBgColor = m_oldBgColor;
            m_StepData.IsSubModelUseBorder = m_oldIsUsingBorder;
            m_StepData.SubmodelPreviewBorderColor = m_oldBorderColor;
            m_StepData.SubmodelPreviewBorderThickness = m_oldBorderThickness;
            m_StepData.SubmodelPreviewBorderRadius = m_oldBorderRadius;

            m_StepData.IsShowSubmodelPreviewMultiplier = m_oldIsShowMultiplier;
            m_StepData.SubModelPreviewMultiplierPos = m_oldMultiplierPos;

            m_StepData.SubModelPreviewFontFamily = m_oldFontFamily;
            m_StepData.SubModelPreviewFontStyle = m_oldFontStyle;
            m_StepData.SubModelPreviewFontSize = m_oldFontSize;
            m_StepData.SubModelPreviewFontColor = m_oldFontColor;
            m_StepData.SubmodelPreviewPaddingInMili = m_oldPaddingInMili;
            m_StepData.PaddingUnit = m_oldPaddingUnit;
            // The global-style flag is written last, after every individual field, as in redo.
            m_StepData.IsSubModelPreviewUseGlobalStyle = m_oldGlobalStyle;
        }

        public override void redo()
        {
            ApplyCurrentSelectingItemMeta();

            m_StepData.IsSubModelUseBackground = m_newIsUsingBackground;
            m_StepData.SubmodelPreviewBgColor = m_newBgColor;
            m_StepData.IsSubModelUseBorder = m_newIsUsingBorder;
            m_StepData.SubmodelPreviewBorderColor = m_newBorderColor;
            m_StepData.SubmodelPreviewBorderThickness = m_newBorderThickness;
            m_StepData.SubmodelPreviewBorderRadius = m_newBorderRadius;

            m_StepData.IsShowSubmodelPreviewMultiplier = m_newIsShowMultiplier;
            m_StepData.SubModelPreviewMultiplierPos = m_newMultiplierPos;

            m_StepData.SubModelPreviewFontFamily = m_newFontFamily;
            m_StepData.SubModelPreviewFontStyle = m_newFontStyle;
            m_StepData.SubModelPreviewFontSize = m_newFontSize;
            m_StepData.SubModelPreviewFontColor = m_newFontColor;
            m_StepData.SubmodelPreviewPaddingInMili = m_NewPaddingInMili;
            m_StepData.PaddingUnit = m_newPaddingUnit;
            m_StepData.IsSubModelPreviewUseGlobalStyle = m_newGlobalStyle;
        }
    }

    /// <summary>
    /// Reverses a camera change on the sub-model preview. It uses SubModelPreviewCameraControlInfo,
    /// separate from the step view's CameraControlInfo, and makes no propagation call.
    /// </summary>
    public class Change_Ins_PageDesign_StepItem_SubModelPreviewCameraControlAction : Ins_PageDesign_UndoAction
    {
        private Ins_StepItemData m_itemData;

        private CameraControlInfo m_oldCameraInfo;
        private CameraControlInfo m_newCameraInfo;

        public Change_Ins_PageDesign_StepItem_SubModelPreviewCameraControlAction(Ins_StepItemData currentStepData, CameraControlInfo newControlInfo)
        {
            m_itemData = currentStepData;
            // Read at construction, so the action must be created before the preview's camera info
            // is replaced.
            m_oldCameraInfo = currentStepData.SubModelPreviewCameraControlInfo;
            m_newCameraInfo = newControlInfo;
        }

        public override void undo()
        {
            ApplyCurrentSelectingItemMeta();
            m_itemData.SubModelPreviewCameraControlInfo = m_oldCameraInfo;
        }

        public override void redo()
        {
            ApplyCurrentSelectingItemMeta();
            m_itemData.SubModelPreviewCameraControlInfo = m_newCameraInfo;
        }
    }
}
