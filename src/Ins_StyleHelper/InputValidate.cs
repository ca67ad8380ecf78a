/*
 * Character validators for UIInput fields that take only unsigned numbers; each returns the
 * character to keep it, or '\0' otherwise.
 */
using UnityEngine;

namespace Ins_StyleHelper
{
    public class InputValidate
    {
        /// <summary>
        /// Digits always pass, and a '.' passes only while the current text has none, so there is
        /// at most one decimal point. A '-' is never accepted.
        /// </summary>
        public static UIInput.OnValidate onValidatePositiveFloat = (string text,int charIndex, char ch) => !(ch < '0' || ch > '9') || (ch == '.' && !text.Contains("."))? ch : '\0';
        public static UIInput.OnValidate onValidatePositiveInt = (string text, int charIndex, char ch) => !(ch < '0' || ch > '9')? ch : '\0';
    }
}
