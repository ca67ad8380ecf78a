/*
 * Page-design metadata for one size-guide item: it wraps a SizeGuideItemData, tracks selection and
 * editing state, and relays the data's change, style and depth events as its own. Every relayed
 * change also tells the page meta reached through ParentSlotMeta that a child changed. It
 * additionally listens to the shared part size-guide style event, so a global style change raises
 * StyleChanged. Destroy detaches every handler that ItemData attached.
 */
using System;
using System.Collections.Generic;
using InstructionMaker.DataV2;
using Script.InstructionMaker.PageDesign;
using Script.LDrawFiles;
using UnityEngine;
using Zenject;

namespace InstructionMaker.PageDesign
{
    public class SizeGuideItemMeta : Ins_PageDesign_IContentItemMetaNew, Ins_IPageDesign_ContentItemMeta
    {
        bool _isSelected = false;
        bool _isEditing = false;
        SizeGuideItemData _itemData = default;

        /// <summary>
        /// 이미지 텍스처의 사이즈를 저장하는 배열, SizeGuideComponent에서 업데이트 됨
        /// </summary>
        public List<Vector2> TextureSizeList { get; private set; }
        /// <summary>
        /// Assigning the same instance does nothing. Otherwise the handlers move from the old data
        /// to the new, Changed fires in between, and TextureSizeList becomes a new empty list with
        /// capacity for one entry per part, or null for null data.
        /// </summary>
        public SizeGuideItemData ItemData
        {
            get => _itemData;
            private set
            {
                if (_itemData == value)
                    return;

                if (_itemData != null)
                    RemoveEventHandler();

                _itemData = value;
                NotifyChanged();

                if (_itemData != null)
                {
                    AddEventHandler();
                    TextureSizeList = new(_itemData.Parts.Count);
                }
                else
                {
                    TextureSizeList = null;
                }
            }
        }
        public Ins_PageDesign_PageItemMeta ParentPageMeta { get; set; }
        /// <summary>
        /// Writes the field directly, so the handlers stay on the previous data and TextureSizeList
        /// is not replaced. A value of another type throws InvalidCastException.
        /// </summary>
        Script.InstructionMaker.DataV2.IContentItemData Ins_PageDesign_IContentItemMetaNew.ContentsItemData
        {
            get => _itemData;
            set => _itemData = (SizeGuideItemData)value;
        } 
        // Deprecated.
        public Ins_IContentItemData ContentsItemData
        {
            // Both accessors throw, so only the interface property above gives access to the data.
            get => throw new InvalidOperationException();
            set => throw new InvalidOperationException();
        }
        public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }
        /// <summary>
        /// Deselecting also ends editing, and SelectionStateChanged fires on every set, even when
        /// the value is unchanged.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;

                if (_isSelected == false)
                    _isEditing = false;

                NotifyChangedSelectionState();
            }
        }
        /// <summary>
        /// Turning editing on selects the item, which fires SelectionStateChanged. Turning it off
        /// leaves the selection as it is and fires nothing.
        /// </summary>
        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                _isEditing = value;

                if (_isEditing == true)
                    IsSelected = true;
            }
        }

        public event Action Changed;
        public event Action StyleChanged;
        public event Action DepthChanged;
        public event Action SelectionStateChanged;

        void AddEventHandler()
        {
            _itemData.DataChanged += NotifyChanged;
            _itemData.StyleChanged += NotifyStyleChanged;
            _itemData.ComponentDepthChanged += NotifyDepthChanged;
            
            // Listening to the shared style event list lets a global size-guide style change raise
            // StyleChanged for this item.
            EventDelegate.Add(Ins_StyleData.onChangedPartSizeGuide, NotifyStyleChanged);
        }

        void RemoveEventHandler()
        {
            _itemData.DataChanged -= NotifyChanged;
            _itemData.StyleChanged -= NotifyStyleChanged;
            _itemData.ComponentDepthChanged -= NotifyDepthChanged;
            
            EventDelegate.Remove(Ins_StyleData.onChangedPartSizeGuide, NotifyStyleChanged);
        }

        void NotifyChanged()
        {
            Changed?.Invoke();

            // The page is reached through the slot meta, and this item's own ParentPageMeta
            // property is not used here.
            var parentSlotMeta = this.ParentSlotMeta;
            if (parentSlotMeta != null && parentSlotMeta.ParentPageMeta != null)
                ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }

        void NotifyStyleChanged()
        {
            StyleChanged?.Invoke();

            var parentSlotMeta = this.ParentSlotMeta;
            if (parentSlotMeta != null && parentSlotMeta.ParentPageMeta != null)
                ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }

        void NotifyDepthChanged()
        {
            DepthChanged?.Invoke();

            var parentSlotMeta = this.ParentSlotMeta;
            if (parentSlotMeta != null && parentSlotMeta.ParentPageMeta != null)
                ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }

        void NotifyChangedSelectionState()
        {
            SelectionStateChanged?.Invoke();
        }

        public SizeGuideItemMeta(SizeGuideItemData data)
        {
            // Goes through the setter so the handlers are attached. The Changed event raised there
            // reaches no one, since no subscriber or parent slot can exist during construction.
            this.ItemData = data;
        }


        public void Destroy()
        {
            // Needs ItemData to be non-null, because RemoveEventHandler reads its events.
            RemoveEventHandler();
        }
    }
}
