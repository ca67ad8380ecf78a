using Studio.UI;
using Studio.UI.Utility;
using Studio.View;
using Studio.View.Utility;

namespace Studio.View
{

    /// <summary>
    /// Extension of view base for adding functionality specific to studio application e.g. event handling
    ///
    /// This is not to be used for most views, as we don't want to be broadcasting things like button presses.
    /// If you want to do that, instead make a thing extending PopupView and treat it like a modal dialog.
    /// </summary>
    public class StudioViewBase : ViewBase, IViewEventProducer
    {
        protected virtual bool ShouldBlockEventsWhenTextFieldFocused => true;
        protected virtual bool ShouldBlockAllEventsToBelow => false;

        private readonly ViewEventDelegator _eventDelegator = new ViewEventDelegator();

        public StudioViewBase(IViewRoot viewRoot) : base(viewRoot)
        {
        }

        /// <summary>
        /// The checks run in order, and the first one that returns true stops the event.
        /// </summary>
        public override bool HandleCustomEvent<T>(T evt)
        {
            //check base propagation
            if (base.HandleCustomEvent(evt))
            {
                return true;
            }

            //block events when a text field is focused, if that is enabled
            if (ShouldBlockEventsWhenTextFieldFocused && IsTextFieldFocused)
            {
                return true;
            }

            //send to event hander
            if (_eventDelegator.HandleEvent(new ViewEvent<T>(this, evt)))
            {
                return true;
            }

            //block events to below, if that is enabled
            if (ShouldBlockAllEventsToBelow)
            {
                return true;
            }

            return false;
        }

        public void Subscribe<T>(ViewEventHandler<T> handler)
        {
            _eventDelegator.Subscribe(handler);
        }

        public void Unsubscribe<T>(ViewEventHandler<T> handler)
        {
            _eventDelegator.Unsubscribe(handler);
        }
    }
}
