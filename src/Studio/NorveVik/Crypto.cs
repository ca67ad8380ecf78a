/*
 * Turns a key string and a plain text into a lowercase hexadecimal ciphertext string.
 * EncryptString hashes the UTF-8 bytes of the key with MD5 to get 16 bytes. AESEncrypt128 then
 * encrypts the UTF-8 bytes of the text with a 128-bit Rijndael cipher in ECB mode, using those 16
 * bytes.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Studio.NorveVik
{
    /// <summary>
    /// Class with static methods to help do cryptography.  This
    /// class is meant to provide easy to use cryptography services
    /// for Web services developers.  As a result, a lot of the
    /// input and output is always in terms of string type.  This
    /// can easily be changed to add method overloads for input
    /// output in byte arrays.
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// Generate based128 key based on the various resources that is available here.
        /// https://stackoverflow.com/questions/11653791/c-sharp-how-can-i-generate-aes-keys-from-a-user-defined-string
        /// https://stackoverflow.com/questions/1066454/question-about-aes-256-encryption-decryption
        /// </summary>
        public static string EncryptString(string key, string jsonStr)
        {
            // A null or empty key returns null and nothing is encrypted. The text is not checked
            // here, so a null jsonStr reaches Encoding.UTF8.GetBytes, which throws
            // ArgumentNullException.
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            byte[] keySalt;
            using (var md5 = MD5.Create())
            {
                // MD5 always yields 16 bytes, which matches the 128-bit key size set in
                // AESEncrypt128.
                keySalt = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
            }

            return AESEncrypt128(jsonStr, keySalt);
        }

        private static string AESEncrypt128(string plain, byte[] key)
        {
            // Convert to byte array
            byte[] b = Encoding.UTF8.GetBytes(plain);

            RijndaelManaged AES = new RijndaelManaged();
            AES.Mode = CipherMode.ECB;
            AES.KeySize = 128; // This take care of 128 bit
            using (var ms = new MemoryStream())
            // Initialize encryptor
            {
                // The same array is passed as both key and IV. In ECB mode the IV argument plays
                // no part in the output.
                var encryptor = AES.CreateEncryptor(key, key);

                // Initialize stream
                using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    // Encrypt data
                    cs.Write(b, 0, b.Length);
                    // FlushFinalBlock writes the last padded block, so ms holds the whole
                    // ciphertext before ToArray is called. For example, a 5-byte input becomes 16
                    // bytes of output and then 32 hex characters.
                    cs.FlushFinalBlock();

                    // Get encrypted array of bytes
                    string result = System.BitConverter.ToString(ms.ToArray()).ToLower();
                    // BitConverter.ToString produces text like "AB-CD". After ToLower and removing
                    // the dashes this becomes "abcd".
                    result = result.Replace("-", string.Empty);

                    ms.Close();
                    cs.Close();

                    return result;
                }
            }
        }
    }
}
