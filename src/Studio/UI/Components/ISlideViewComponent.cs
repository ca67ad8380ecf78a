/*
 * Contract for a slide that can be marked current and reports clicks.
 */
namespace Studio.UI.Components
{
    using System;

    public interface ISlideViewComponent
    {
        public bool IsCurrent { get; set; }

        public event Action Clicked;
    }
}
