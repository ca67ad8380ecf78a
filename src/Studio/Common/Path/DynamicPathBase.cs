/*
 * Base asset for path providers: subclasses supply Path and may cache it. ReInitialize, called
 * from OnValidate when the editor validates the asset, is where they drop that cache. IsMac and
 * the separator helpers are there for subclasses.
 */
using UnityEngine;

namespace Studio.Common.Path
{
    public abstract class DynamicPathBase : ScriptableObject
    {
        protected static bool IsMac
        {
            get
            {
                var runtimePlatform = UnityEngine.Application.platform;
                return runtimePlatform == RuntimePlatform.OSXEditor ||  runtimePlatform == RuntimePlatform.OSXPlayer;
            }
        }

        public abstract string Path { get; }

        private static readonly string s_DirectorySeparator = System.IO.Path.DirectorySeparatorChar.ToString();
        protected static string DirectorySeparator => s_DirectorySeparator;

        public virtual void ReInitialize()
        {
        }
        
        protected virtual void OnValidate()
        {
            ReInitialize();
        }
        
        /// <summary>
        /// Prefixes the platform separator when it is missing, so "data/x" becomes "/data/x" where
        /// the separator is '/'. Null or empty input is returned unchanged.
        /// </summary>
        protected string FixPathSlashes(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            
            if (!path.StartsWith(DirectorySeparator))
            {
                path = DirectorySeparator + path;
            }

            return path;
        }
    }
}
