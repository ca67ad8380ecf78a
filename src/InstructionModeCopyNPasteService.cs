/*
 * Keeps an in-memory clipboard for the instruction page designer. Copy stores a Clone() of
 * whichever item the current page view has selected, Cut does the same and then asks the menu
 * handler to delete it, and Paste adds fresh clones back to the page. Each paste is shifted by
 * offsets that grow with every paste and are reset by the next Copy, so repeated pastes step away
 * from the copied position. All three methods read the static current page view and do nothing
 * with the page when it is null.
 */
using System.Collections.Generic;
using InstructionMaker.DataV2;
using NUnit.Framework;
using Script.Services;
using Script.Supports;
using UnityEngine;
using Zenject;

public class InstructionModeCopyNPasteService : ICopyNPasteService
{
    private readonly ILoadedFileService _loadedFileService;
    /// <summary>
    /// Holds items of several data types as plain objects; Paste picks the add method by runtime
    /// type and skips any item that matches none of them.
    /// </summary>
    private List<object> _contentItemDataList;
    /// <summary>
    /// Both offsets are in ContentRect units and add up across pastes; Copy resets them to zero.
    /// </summary>
    private float _pasteOffsetX;
    private float _pasteOffsetY;

    [Inject]
    public InstructionModeCopyNPasteService(ILoadedFileService loadedFileService)
    {
        _loadedFileService = loadedFileService;
        _contentItemDataList = new List<object>();

        Assert.IsTrue(_loadedFileService != null);
        // The service most recently constructed becomes the one reached through
        // ICopyNPasteService.Instance.
        ICopyNPasteService.Instance = this;
    }

    public bool IsEmpty => _contentItemDataList.Count == 0;
    public event System.Action OnPasted;
    public event System.Action OnPreparePasted;

    public void Copy()
    {
        // Resetting here makes the first paste of a new copy land one step (0.01) from the copied
        // position.
        _pasteOffsetX = _pasteOffsetY = 0;
        _contentItemDataList.Clear();

        // With no page view or a selection type outside these five, the list stays empty after the
        // Clear above, so IsEmpty is true and Paste does nothing.
        if (Ins_PageDesign_PageView.Current != null)
        {
            if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Text)
            {
                _contentItemDataList.Add(Ins_PageDesign_PageView.Current.SelectingTextItemMeta.ItemData.Clone());
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Image)
            {
                _contentItemDataList.Add(Ins_PageDesign_PageView.Current.SelectingImageItemMeta.ItemData.Clone());
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Arrow)
            {
                _contentItemDataList.Add(Ins_PageDesign_PageView.Current.SelectingArrowItemMeta.ItemData.Clone());
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SizeGuide)
            {
                _contentItemDataList.Add(Ins_PageDesign_PageView.Current.SelectingSizeGuideItemMeta.ItemData.Clone());
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.ColorGuide)
            {
                _contentItemDataList.Add(Ins_PageDesign_PageView.Current.SelectingColorGuideItemMeta.ItemData.Clone());
            }
        }
    }

    public void Cut()
    {
        // The five types checked here are the same five that Copy handles, so delete is requested
        // only when Copy actually had a selected item to store.
        var isHasSelectingComponent = Ins_PageDesign_PageView.Current != null && (Ins_PageDesign_PageView.Current.SelectingComponentType ==
                                      Ins_PageDesign_PageView.SelectingComponentT.Text
                                      || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Image
                                      || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Arrow
                                      || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SizeGuide
                                      || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.ColorGuide);

        // Copy runs before the delete so the item's data is taken while it is still the selection.
        Copy();

        if (isHasSelectingComponent && Ins_MenuHandler.Current != null)
        {
            Ins_MenuHandler.Current.HandleDelete(null);
        }
    }


    public bool Paste()
    {
        if (_contentItemDataList.Count != 0 && Ins_PageDesign_PageView.Current != null)
        {
            // Each paste moves one step diagonally: x grows and y shrinks, because y is subtracted
            // below.
            _pasteOffsetX += 0.01f;
            _pasteOffsetY += 0.01f;

            // When y passes 0.1, x drops back by the run's length plus one step and y restarts at
            // 0, so each diagonal run begins 0.01 further along x. Example: after 11 pastes x and
            // y are about 0.11, giving x about 0.01 and y 0; the next run ends near x 0.12 and y
            // 0.11, which gives x about 0.02.
            if (_pasteOffsetY > 0.1f)
            {
                _pasteOffsetX = _pasteOffsetX - _pasteOffsetY + 0.01f;
                _pasteOffsetY = 0;
                // Once a run would begin past 0.1 on x, x goes back to 0 and the whole pattern
                // repeats.
                if (_pasteOffsetX > 0.1f)
                {
                    _pasteOffsetX = 0;
                }
            }
            
            foreach (var item in _contentItemDataList)
            {
                if (item is Ins_TextItemData)
                {
                    // The offset is applied to a new Clone() result and the stored item's
                    // ContentRect is never reassigned, so every offset is measured from the
                    // position recorded at copy time.
                    var textItemData = (item as Ins_TextItemData).Clone();
                    textItemData.ContentRect = new Rect(textItemData.ContentRect.x + _pasteOffsetX, textItemData.ContentRect.y - _pasteOffsetY, textItemData.ContentRect.width, textItemData.ContentRect.height);
                    Ins_PageDesign_PageView.Current.AddTextItem(textItemData);
                }
                else if (item is Ins_ImageItemData)
                {
                    var imageItemData = (item as Ins_ImageItemData).Clone();
                    imageItemData.ContentRect = new Rect(imageItemData.ContentRect.x + _pasteOffsetX, imageItemData.ContentRect.y - _pasteOffsetY, imageItemData.ContentRect.width, imageItemData.ContentRect.height);
                    Ins_PageDesign_PageView.Current.AddImageToSelectingSlot(imageItemData, true);
                }
                else if (item is Ins_ArrowItemData)
                {
                    var arrowItemData = (item as Ins_ArrowItemData).Clone();
                    // Arrows ignore the shared offsets and shift by a fixed (20, -20) from the
                    // stored copy, so repeated arrow pastes use the same shift every time.
                    arrowItemData.ShiftPoints(new Vector2(20,  -20));
                    Ins_PageDesign_PageView.Current.AddArrow(arrowItemData);
                }
                else if (item is SizeGuideItemData)
                {
                    var sizeGuideItemData = (item as SizeGuideItemData).Clone();
                    sizeGuideItemData.ContentRect = new Rect(sizeGuideItemData.ContentRect.x + _pasteOffsetX, sizeGuideItemData.ContentRect.y - _pasteOffsetY, sizeGuideItemData.ContentRect.width, sizeGuideItemData.ContentRect.height);
                    Ins_PageDesign_PageView.Current.AddSizeGuideToSelectingPage(sizeGuideItemData);
                }
                else if (item is Ins_ColorGuideItemData)
                {
                    var colorGuideItemData = (item as Ins_ColorGuideItemData).Clone();
                    colorGuideItemData.ContentRect = new Rect(colorGuideItemData.ContentRect.x + _pasteOffsetX, colorGuideItemData.ContentRect.y - _pasteOffsetY, colorGuideItemData.ContentRect.width, colorGuideItemData.ContentRect.height);
                    Ins_PageDesign_PageView.Current.AddColorGuideToSelectingPage(colorGuideItemData);
                }
            }
        }

        return false;
    }
}
