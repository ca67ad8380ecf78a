/*
 * Wraps an IViewRoot: it tracks the root's current visual element and turns the root's destruction
 * into a Closed event and an AwaitClose task. It also forwards custom events to the focused
 * element. Close only asks the root to destroy itself, and Closed fires later from the root's
 * destroyed callback.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine.UIElements;

namespace Studio.UI
{
    public class ViewBase : IView
    {
        public event Action Closed;

        public IViewRoot ViewRoot { get; }

        public VisualElement VisualElement { get; protected set; }

        public virtual bool IsTextFieldFocused => VisualElement?.focusController?.focusedElement is TextField;

        private readonly UniTaskCompletionSource _closeCompletionSource;

        public ViewBase(IViewRoot viewRoot)
        {
            ViewRoot = viewRoot;
            // Refreshed by HandleViewReloaded, because the root element can change when the tree
            // reloads.
            VisualElement = ViewRoot.RootVisualElement;
            
            _closeCompletionSource = new UniTaskCompletionSource();

            ViewRoot.VisualTreeReloaded += HandleViewReloaded;
            viewRoot.ViewDestroyed += HandleViewRootDestroyed;
        }
        
        public virtual void Close()
        {
            if (!ViewRoot.IsDestroyed)
            {
                ViewRoot.Destroy();
            }
        }

        protected virtual void HandleViewReloaded()
        {
            VisualElement = ViewRoot.RootVisualElement;
        }

        protected virtual void HandleViewRootDestroyed()
        {
            Closed?.Invoke();
            // TrySetResult completes the task once and ignores any later call.
            _closeCompletionSource.TrySetResult();
        }
        
        public virtual bool HandleCustomEvent<T>(T evt)
        {
            using var customViewEvent = CustomViewEvent.GetPooled(evt);
            // The event targets the focused element. The result is true only if a handler stopped
            // propagation, and the using statement returns the event to the pool after that flag
            // is read.
            customViewEvent.target = VisualElement?.focusController?.focusedElement;
            VisualElement?.SendEvent(customViewEvent);
            return customViewEvent.isPropagationStopped;
        }
        
        public UniTask AwaitClose()
        {
            return _closeCompletionSource.Task;
        }
    }
}
