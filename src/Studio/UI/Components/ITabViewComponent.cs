/*
 * Contracts for a disposable tab view with a nullable current tab and a change event, plus per-tab
 * listeners that have Activate and Deactivate calls.
 */
namespace Studio.UI.Components
{
    using System;

    public interface ITabListener
    {
        void Activate();

        void Deactivate();
    }

    public interface ITabViewComponent<T> : IDisposable where T : struct
    {
        T? CurrentTab { get; set; }

        event Action<T?> CurrentTabChanged;

        void SetListenerForTab(ITabListener listener, T tab);
    }
}
