namespace Studio.UI.Components
{
    /// <summary>
    /// One image slide of a slide show or link list: the slide's image data, whether it is the
    /// current slide, and a click on it.
    /// </summary>
    public interface IImageSlideViewComponent : ISlideViewComponent, IDataViewComponent<ImageSlideData>
    {
    }
}
