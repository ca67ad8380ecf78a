/*
 * Contract for a closable view with a Closed event, an awaitable close, a text-focus query and
 * custom event handling.
 */
using System;

namespace Studio.UI
{
    using Cysharp.Threading.Tasks;

    public interface IView
    {
        event Action Closed;
        
        bool IsTextFieldFocused { get; }
        
        void Close();

        bool HandleCustomEvent<T>(T evt);

        UniTask AwaitClose();
    }
}
