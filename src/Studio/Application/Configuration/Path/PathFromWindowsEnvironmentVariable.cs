/*
 * Resolves a directory from a named environment variable, ALLUSERSPROFILE by default, and caches
 * the result until ReInitialize clears it. Only rooted values are accepted; otherwise an error is
 * logged and an empty string is cached, so later reads do not retry.
 */
#nullable enable
using System;
using System.IO;
using System.Linq;
using Studio.Common.Path;
using UnityEngine;

namespace Studio.Application.Configuration.Path
{
    [CreateAssetMenu(menuName = "Studio/Path/PathFromWindowsEnvironmentVariable")]
    public class PathFromWindowsEnvironmentVariable : DynamicPathBase
    {
        [SerializeField] private string environmentVariableName = "ALLUSERSPROFILE";

        private string? _completePath;

        public override string Path
        {
            get
            {
                // When IsMac is true the lookup is skipped and the cached value, null unless set
                // earlier, is returned.
                if (_completePath != null || IsMac)
                    return _completePath!;

                _completePath = PathFromEnvironmentVariable(environmentVariableName);

                return _completePath;
            }
        }

        public override void ReInitialize() => _completePath = null;

        private static string PathFromEnvironmentVariable(string environmentVariable)
        {
            try
            {
                var environmentVariableValue = System.Environment.GetEnvironmentVariable(environmentVariable);

                // An unset variable or a relative value such as "data" falls through to the error
                // log.
                if (environmentVariableValue != null && System.IO.Path.IsPathRooted(environmentVariableValue))
                    return environmentVariableValue;

                Debug.LogError("Rooted path could not be found from User Environment Variable: " + environmentVariable + ", Path: " + environmentVariableValue);
                return String.Empty;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return string.Empty;
            }
        }
    }
}
