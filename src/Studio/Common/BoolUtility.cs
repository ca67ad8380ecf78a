/*
 * Converts text to bool by its first character. TryParse does the work, Parse and the ParseBool
 * extension drop its success flag, and BoolToIntString writes the opposite direction as "1" or
 * "0".
 */
namespace Studio.Common
{
    public static class BoolUtility
    {
        public static bool Parse(string value)
        {
            // Unrecognised, null or empty input gives false here, the same as a real false.
            TryParse(value, out var result);
            return result;
        }

        public static bool ParseBool(this string value)
        {
            return Parse(value);
        }

        public static bool TryParse(string value, out bool result)
        {
            result = false;

            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // Only the first character counts, so "false" and "0x" read as false and "true" or
            // "Tuesday" as true; when the method returns false, result stays false.
            switch (value[0])
            {
                case '0':
                case 'f':
                case 'F':
                    return true;
            }

            switch (value[0])
            {
                case '1':
                case 't':
                case 'T':
                    result = true;
                    return true;
            }

            return false;
        }

        public static string BoolToIntString(this bool value)
        {
            return value ? "1" : "0";
        }
    }
}
