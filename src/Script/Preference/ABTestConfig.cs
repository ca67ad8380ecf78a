/*
 * Holds which A/B test group this user belongs to and the test version that group was assigned
 * for. It round-trips through a "TesterType,version" string via the string constructor and
 * ToString. AssignTesterType draws a new group only for an unassigned user or a newer test
 * version.
 */
using Studio.DataModel.Version;

namespace Script.Preference
{
    public class ABTestConfig
    {
        public enum TesterTypeT {
            A,
            B,
            Default,
            TBD,
        }
        private Version_Date _lastAssignedVersion = null;

        public TesterTypeT TesterType => _testerType;
        private TesterTypeT _testerType = TesterTypeT.TBD;

        public ABTestConfig() {
            _lastAssignedVersion = new Version_Date();
        }
        /// <summary>
        /// An empty string leaves the defaults (TBD and a new Version_Date). Enum.Parse throws if
        /// the first field is not one of the enum names.
        /// </summary>
        public ABTestConfig(string contents) : this() {
            if (string.IsNullOrEmpty(contents))
                return;
            var strs = contents.Split(',');
            if( strs.Length > 0)
                _testerType = (TesterTypeT) System.Enum.Parse(typeof(TesterTypeT), strs[0]);
            if(strs.Length > 1)
                _lastAssignedVersion = new Version_Date(strs[1]);
        }

        public override string ToString() {
            return _testerType.ToString() + "," + _lastAssignedVersion;
        }

        public void AssignTesterType(RuntimeTestConfig testConfig) {
            var lastAssignedVersion = new Version_Date(testConfig.abTest_VersionDate_Str);
            // A new draw happens only when no group is set yet or the stored version is older than
            // the config's version.
            if (TesterType == TesterTypeT.TBD || _lastAssignedVersion.CompareTo(lastAssignedVersion) < 0) {
                // With ChangeRatio (keep previous if it exists), a user already in A or B keeps that group even when a
                // newer test version arrives.
                if (testConfig.abTest_OverwriteMethod == RuntimeTestConfig.ABTestOverwriteMethodT.ChangeRatio) {
                    if (TesterType == TesterTypeT.A || TesterType == TesterTypeT.B) {
                        // keep previous
                        return;
                    }
                }

                // Unity's integer Range excludes its maximum, so seed is 0 to 98. With ratio_A 0.3
                // and ratio_B 0.2, seeds 0-29 give A, 30-49 give B, and the rest give Default.
                var seed = UnityEngine.Random.Range(0, 99);
                if (seed < testConfig.abTest_ratio_A * 100f)
                    _testerType = TesterTypeT.A;
                else if (seed < (testConfig.abTest_ratio_A + testConfig.abTest_ratio_B) * 100f) {
                    _testerType = TesterTypeT.B;
                }
                else
                    _testerType = TesterTypeT.Default;

                // Storing the version means a later call with the same version does not draw
                // again.
                _lastAssignedVersion = lastAssignedVersion;
            }
        }
    }
}
