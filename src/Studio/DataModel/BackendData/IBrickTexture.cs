namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A part tile of a palette view.
    /// </summary>
    public interface IBrickTexture
    {
        BrickPalette CurrentPalette { get; set; }
        BucketItem BucketItem { get; set; }
        bool IsNeedReDraw { get; set; }
        bool IsNeedResetPreviewAngle { get; set; }
        void UpdateSize();
    }
}
