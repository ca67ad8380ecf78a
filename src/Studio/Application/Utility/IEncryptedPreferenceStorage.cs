using UnityEngine;

namespace Studio.Application.Utility
{
    /// <summary>
    /// Stores and reads values in the player preferences, encrypted and signed.
    /// </summary>
    public interface IEncryptedPreferenceStorage
    {
        void DeleteKey(string key);
        void Set<T>(string key, T value);
        T Get<T>(string key, T defaultValue = default);
    }
}
