using Studio.NorveVik.Settings.Interfaces;
using UnityEngine;

namespace Studio.NorveVik.Settings
{
    /// <summary>
    /// The settings asset StudioMonoInstaller binds as the web services' shared settings.
    /// </summary>
    [CreateAssetMenu(menuName = "Studio/NorveVik/Shared Settings")]
    public class NorveVikSharedSettings : ScriptableObject, INorveVikSharedSettings
    {
        [SerializeField]
        private string _appToken;

        public string AppToken => _appToken;
    }
}
