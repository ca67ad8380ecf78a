using UnityEngine;

namespace Studio.NorveVik
{
    /// <summary>
    /// Settings asset of the analytics calls: the root address, set per asset (a server on this
    /// machine for local runs), never built in.
    /// </summary>
    public class AnalyticsAPISettings : ScriptableObject, IAnalyticsAPISettings
    {
        [SerializeField] private string _baseUrl = string.Empty;

        public string BaseUrl => _baseUrl;
    }
}
