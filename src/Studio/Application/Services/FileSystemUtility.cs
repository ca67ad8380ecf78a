/*
 * Turns an arbitrary string into a file name by replacing each character in
 * InvalidFileNameCharacter with a replacement character. For example, "a:b/c" becomes "a_b_c".
 */
using UnityEngine;

namespace Studio.Application.Services
{
    public static class FileSystemUtility
    {
        /// <summary>
        /// Windows banned characters -- https://docs.microsoft.com/en-us/windows/win32/fileio/naming-a-file?redirectedfrom=MSDN#naming-conventions
        /// </summary>
        public static readonly char[] InvalidFileNameCharacter = new char[]
        {
            '/', '\\', '|', '?', '*', ':', '<', '>', '"'
        };

        public static void SanitizeFileName(string fileName, out string sanitizedFilename, char replacement = '_')
        {
            var invalidCharList = InvalidFileNameCharacter;
            
            // A replacement that is itself banned would leave the name invalid, so an error is
            // logged and '_' is used instead.
            if (System.Array.IndexOf(invalidCharList, replacement) != -1)
            {
                Debug.LogError(string.Format("Replacement character: {0}, included one invalid characters.  Using default replacement character: '_'",replacement));
                replacement = '_';
            }

            // Splitting on the banned characters and joining with the replacement substitutes each
            // occurrence one for one, including adjacent ones.
            sanitizedFilename = string.Join(replacement, fileName.Split(invalidCharList));
        }
    }
}
