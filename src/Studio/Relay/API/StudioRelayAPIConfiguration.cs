/*
 * Supplies the Relay endpoint URLs to RelayServiceAPI, which reads one Url property per request.
 * Each property joins the inherited BasePath with a sub-path held in a serialized field, so a
 * stored value can replace the default. The constructor sets those defaults by cutting the shared
 * service prefix from each full route. The URL is rebuilt on every read, so a change to BasePath
 * or a field applies to the next request.
 */
using UnityEngine;
using Studio.Common.Client;

namespace Studio.Relay.API
{
    /// <summary>
    /// Represents a set of configuration settings
    /// </summary>
    public class StudioRelayAPIConfiguration : APIClientConfiguration, IStudioRelayAPIConfiguration
    {
        /// <summary>
        /// The constructor cuts exactly this many characters from each route, so it must match the
        /// start of every route there.
        /// </summary>
        private const string k_RelayServicePrefix = "/api/v1/RelayService";
        #region Properties

        [Header("Settings for RelayServiceAPI")]
        [SerializeField]
        private string _createSessionSubPath;
        [SerializeField]
        private string _getSessionInfoSubPath;
        [SerializeField]
        private string _listClientActionsSubPath;
        [SerializeField]
        private string _listHostActionsSubPath;
        [SerializeField]
        private string _putClientActionSubPath;
        [SerializeField]
        private string _putHostActionSubPath;
        [SerializeField]
        private string _terminateSessionSubPath;

        /// <summary>
        /// No separator is added, and each default sub-path already begins with "/". If BasePath
        /// ends with "/api/v1/RelayService", this gives that text plus "/CreateSession".
        /// </summary>
        public string CreateSessionUrl => BasePath + _createSessionSubPath;
        public string GetSessionInfoUrl => BasePath + _getSessionInfoSubPath;
        public string ListClientActionsUrl => BasePath + _listClientActionsSubPath;
        public string ListHostActionsUrl => BasePath + _listHostActionsSubPath;
        public string PutClientActionUrl => BasePath + _putClientActionSubPath;
        public string PutHostActionUrl => BasePath + _putHostActionSubPath;
        public string TerminateSessionUrl => BasePath + _terminateSessionSubPath;
        #endregion Properties
        
        public StudioRelayAPIConfiguration()
        { 
                // Substring(start, total - start) keeps everything after the prefix. The prefix
                // has 20 characters and the route has 34, so the result is the 14-character
                // "/CreateSession".
                _createSessionSubPath = "/api/v1/RelayService/CreateSession".Substring(k_RelayServicePrefix.Length, "/api/v1/RelayService/CreateSession".Length - k_RelayServicePrefix.Length);
                _getSessionInfoSubPath = "/api/v1/RelayService/GetSessionInfo".Substring(k_RelayServicePrefix.Length, "/api/v1/RelayService/GetSessionInfo".Length - k_RelayServicePrefix.Length);
                _listClientActionsSubPath = "/api/v1/RelayService/ListClientActions".Substring(k_RelayServicePrefix.Length, "/api/v1/RelayService/ListClientActions".Length - k_RelayServicePrefix.Length);
                _listHostActionsSubPath = "/api/v1/RelayService/ListHostActions".Substring(k_RelayServicePrefix.Length, "/api/v1/RelayService/ListHostActions".Length - k_RelayServicePrefix.Length);
                _putClientActionSubPath = "/api/v1/RelayService/PutClientAction".Substring(k_RelayServicePrefix.Length, "/api/v1/RelayService/PutClientAction".Length - k_RelayServicePrefix.Length);
                _putHostActionSubPath = "/api/v1/RelayService/PutHostAction".Substring(k_RelayServicePrefix.Length, "/api/v1/RelayService/PutHostAction".Length - k_RelayServicePrefix.Length);
                _terminateSessionSubPath = "/api/v1/RelayService/TerminateSession".Substring(k_RelayServicePrefix.Length, "/api/v1/RelayService/TerminateSession".Length - k_RelayServicePrefix.Length);
        }
    }
}
