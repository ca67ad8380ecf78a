/*
 * Contract for updating the palette asynchronously, showing its related dialogs, and announcing
 * when the palette has synced.
 */
using System;
using Cysharp.Threading.Tasks;

namespace Script.Services
{
    public interface IMyCollectionPartsPaletteService
    {
        UniTask<bool> UpdatePaletteAsync();
        void CheckAndShowInformingDialog();
        void ShowRemoveMyCollectionPaletteDialog();
        event Action MyCollectionPartsPaletteSynced;
    }
}
