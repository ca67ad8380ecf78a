/*
 * Exposes the loaded LDrawFile and its change events; ActiveModelChanged is a settable delegate
 * property rather than an event.
 */
using System;

namespace Script.Services
{
    public interface ILoadedFileService
    {
        event Action PrepareActiveModelChanged;
        event Action PrepareActiveModelChangedComplete;
        event Action FileChanged;
        Action ActiveModelChanged { get; set; }

        LDrawFile LoadedFile { get; }
    }
}
