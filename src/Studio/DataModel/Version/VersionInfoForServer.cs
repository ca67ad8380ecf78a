using System.Collections.Generic;
using System.Linq;

namespace Studio.DataModel.Version
{
    /// <summary>
    /// The versions the update server offers. Text form: one version a line, oldest first; a line
    /// may end in " mandatory" (an update every older client must take) and lines starting with
    /// '#' are comments.
    /// </summary>
    public class VersionInfoForServer
    {
        private readonly HashSet<Version_Date> _mandatoryVersions = new HashSet<Version_Date>();

        public List<Version_Date> patchVersionList = new List<Version_Date>();

        /// <summary>
        /// False when the text lists no version.
        /// </summary>
        public bool parseString(string contents)
        {
            patchVersionList.Clear();
            _mandatoryVersions.Clear();
            if (string.IsNullOrWhiteSpace(contents))
                return false;

            foreach (var rawLine in contents.Split('\n'))
            {
                var line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;

                var fields = line.Split(new[] { ' ', '\t', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                var version = new Version_Date(fields[0]);
                patchVersionList.Add(version);
                if (fields.Skip(1).Any(f => f.Equals("mandatory", System.StringComparison.OrdinalIgnoreCase)))
                    _mandatoryVersions.Add(version);
            }

            return patchVersionList.Count > 0;
        }

        /// <summary>
        /// The offered versions newer than the client's.
        /// </summary>
        public ICollection<Version_Date> getNewVersionDates(Version_Date clientVersion)
        {
            return patchVersionList.Where(v => v.CompareTo(clientVersion) > 0).ToList();
        }

        /// <summary>
        /// A client version is valid when the server lists it or it is newer than every listed one.
        /// </summary>
        public bool isMyVersionIsValid(Version_Date clientVersion)
        {
            return patchVersionList.Any(v => v.CompareTo(clientVersion) == 0)
                || patchVersionList.All(v => v.CompareTo(clientVersion) < 0);
        }

        /// <summary>
        /// True when a version newer than the client's is mandatory.
        /// </summary>
        public bool isHaveMandatory(Version_Date clientVersion)
        {
            return _mandatoryVersions.Any(v => v.CompareTo(clientVersion) > 0);
        }
    }
}
