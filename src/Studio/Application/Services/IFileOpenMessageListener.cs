/*
 * Disposable listener for file-open messages that begins work when StartListening is called.
 */
using System;

namespace Studio.Application.Services
{
    public interface IFileOpenMessageListener : IDisposable
    {
        void StartListening();
    }
}
