/*
 * Holds the step-list state for one reference image and links it to the row that draws it. While a
 * StepList_ReferenceImageItem is attached through StepItem, the image's selection, lock, hide,
 * overlay and custom-name events set IsNeedUpdateState. UpdateState then asks the row to redraw,
 * and the flag stays set until a redraw succeeds or no row is attached.
 */
using Studio.DataModel.Model;

public class StepList_ReferenceImageItemMeta : StepList_ItemMeta
{
    private StepList_ReferenceImageItem _referenceImageItem;

    public StepList_ReferenceImageItem StepItem
    {
        get => _referenceImageItem;
        set
        {
            // Subscriptions exist only while a row is attached. The early return keeps the same
            // handlers from being added twice.
            if (_referenceImageItem == value) return;
            
            if (_referenceImageItem != null)
            {
                UnsubscribeFromEvents();
            }

            _referenceImageItem = value;

            if (_referenceImageItem != null)
            {
                SubscribeToEvents();
            }
        }
    }

    public ReferenceImage ReferenceImage { get; }

    public StepList_ReferenceImageItemMeta(ReferenceImage refImg) : base(MetaTypeT.EmptyStep)
    {
        // MetaType is replaced after the base constructor runs, and the title starts as the
        // image's ImageName.
        MetaType = MetaTypeT.ReferenceImageItem;
        ReferenceImage = refImg;
        Title = refImg.ImageName;
    }

    public override void UpdateState()
    {
        // With no row attached there is nothing to draw, so the flag is cleared. A row that has
        // not started returns false, and the flag stays set.
        if (StepItem == null || StepItem.UpdateAll())
        {
            IsNeedUpdateState = false;
        }
    }

    public override void ApplyChanges()
    {
        // There are no changes to apply here, so the flag is simply cleared.
        IsNeedApplyChanges = false;
    }

    private void SubscribeToEvents()
    {
        ReferenceImage.SelectionStateChanged += NeedsToUpdateState;
        ReferenceImage.LockedStateUpdated += NeedsToUpdateState;
        ReferenceImage.HiddenStateUpdated += NeedsToUpdateState;
        ReferenceImage.OverlayStateUpdated += NeedsToUpdateState;
        ReferenceImage.CustomNameUpdated += NeedsToUpdateState;
    }

    private void UnsubscribeFromEvents()
    {
        ReferenceImage.SelectionStateChanged -= NeedsToUpdateState;
        ReferenceImage.LockedStateUpdated -= NeedsToUpdateState;
        ReferenceImage.HiddenStateUpdated -= NeedsToUpdateState;
        ReferenceImage.OverlayStateUpdated -= NeedsToUpdateState;
        ReferenceImage.CustomNameUpdated -= NeedsToUpdateState;
    }
    
    private void NeedsToUpdateState()
    {
        IsNeedUpdateState = true;
    }
}
