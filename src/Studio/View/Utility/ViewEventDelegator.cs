/*
 * Keeps handlers grouped by event payload type and offers each event to the handlers of its type
 * in subscription order until one returns true, which marks it handled; a type with no list
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Studio.View.Utility
{
    public class ViewEventDelegator : IViewEventProducer
    {
        private readonly Dictionary<Type, List<Delegate>> _handlers = new();

        public bool HandleEvent<T>(ViewEvent<T> evt)
        {
            if (!_handlers.TryGetValue(typeof(T), out var handlers))
            {
                return false;
            }

            // Any stops at the first true, so later handlers never see an event already handled.
            return handlers
                .Cast<ViewEventHandler<T>>()
                .Any(typedHandler => typedHandler(evt));
        }

        public void Subscribe<T>(ViewEventHandler<T> handler)
        {
            if (!_handlers.TryGetValue(typeof(T), out var handlers))
            {
                handlers = new List<Delegate>();
                _handlers[typeof(T)] = handlers;
            }

            handlers.Add(handler);
        }

        public void Unsubscribe<T>(ViewEventHandler<T> handler)
        {
            if (!_handlers.TryGetValue(typeof(T), out var handlers))
            {
                return;
            }
            
            // List.Remove deletes only the first matching entry, so a handler added twice needs
            // two calls.
            handlers.Remove(handler);
        }
    }
}
