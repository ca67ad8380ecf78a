/*
 * Contract for a slide show holding slide data and an observable current-slide number.
 */
namespace Studio.UI.Components
{
    using Studio.Common.Observables;

    public interface ISlideShowViewComponent<TData>
    {
        public TData[] Slides { get; set; }

        IObservableValue<int> CurrentSlide { get; }

        void SetSlideData(int index, TData value);
    }
}
