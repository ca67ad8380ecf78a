// Stand-in for the game engine's UI Toolkit (UnityEngine.UIElements), written from the program's calls: manipulators
// (a target element whose callbacks they register) and Clickable, which raises `clicked` when a pointer goes down
// and up again on its target.
using System;

namespace UnityEngine.UIElements
{
    public interface IManipulator
    {
        VisualElement target { get; set; }
    }

    public abstract class Manipulator : IManipulator
    {
        private VisualElement _target;

        protected abstract void RegisterCallbacksOnTarget();

        protected abstract void UnregisterCallbacksFromTarget();

        public VisualElement target
        {
            get => _target;
            set
            {
                if (_target != null) UnregisterCallbacksFromTarget();
                _target = value;
                if (_target != null) RegisterCallbacksOnTarget();
            }
        }
    }

    /// <summary>Raises clicked when the left pointer button is pressed and released on the target.</summary>
    public class Clickable : Manipulator
    {
        private bool _active;

        public Clickable(Action handler)
        {
            if (handler != null) clicked += handler;
        }

        public event Action clicked;

        public bool active => _active;

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerDownEvent>(OnPointerDown);
            target.RegisterCallback<PointerUpEvent>(OnPointerUp);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerDownEvent>(OnPointerDown);
            target.UnregisterCallback<PointerUpEvent>(OnPointerUp);
            _active = false;
        }

        private void OnPointerDown(PointerDownEvent evt)
        {
            if (evt.button != 0) return;
            _active = true;
            evt.StopPropagation();
        }

        private void OnPointerUp(PointerUpEvent evt)
        {
            if (!_active) return;
            _active = false;
            evt.StopPropagation();
            if (target.enabledInHierarchy) Invoke(evt);
        }

        protected void Invoke(EventBase evt)
        {
            clicked?.Invoke();
        }
    }

    public static class VisualElementExtensions
    {
        public static void AddManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null) manipulator.target = ele;
        }

        public static void RemoveManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null && manipulator.target == ele) manipulator.target = null;
        }
    }

}
