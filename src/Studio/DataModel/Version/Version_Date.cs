using System;
using System.Collections.Generic;

namespace Studio.DataModel.Version
{
    /// <summary>
    /// An application version such as "2.24.2_1": numbers separated by '.', '_' or '-', compared
    /// number by number (a missing number counts as 0). A text without numbers (e.g. "Editor")
    /// sorts before every numbered version.
    /// </summary>
    public class Version_Date : IComparable<Version_Date>
    {
        private int[] _numbers = Array.Empty<int>();

        public string VersionString { get; private set; } = "";

        public Version_Date()
        {
        }

        public Version_Date(string version)
        {
            SetVersion(version);
        }

        public void SetVersion(string version)
        {
            VersionString = version?.Trim() ?? "";
            var numbers = new List<int>();
            foreach (var part in VersionString.Split('.', '_', '-'))
            {
                if (int.TryParse(part, out var number))
                    numbers.Add(number);
                else
                    break;
            }
            _numbers = numbers.ToArray();
        }

        public int CompareTo(Version_Date other)
        {
            if (other == null)
                return 1;

            int count = System.Math.Max(_numbers.Length, other._numbers.Length);
            for (int i = 0; i < count; i++)
            {
                int mine = i < _numbers.Length ? _numbers[i] : 0;
                int theirs = i < other._numbers.Length ? other._numbers[i] : 0;
                if (mine != theirs)
                    return mine.CompareTo(theirs);
            }

            // A version without numbers sorts first.
            return (_numbers.Length == 0).CompareTo(other._numbers.Length == 0) * -1;
        }

        public string ToStringForDisplay()
        {
            return VersionString;
        }

        public override string ToString()
        {
            return VersionString;
        }
    }
}
