/*
 * Stores typed values in the preference store as encrypted strings with an integrity check. Set
 * serializes the value, appends the MD5 hex digest of that text, encrypts the result with Rijndael
 * in CBC mode and writes it as Base64. The entry's name is the MD5 of the caller's key plus a salt
 * derived from the device. Get reverses these steps and returns the default value when the entry
 * is missing, too short or fails its digest. The salt, key and IV are derived once in the
 * constructor and shared by every call on the instance.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Studio.Application.Utility
{
    /// <summary>
    /// Utility class that stores and reads data with unity player prefs with encryption and signing
    /// </summary>
    public class EncryptedPreferenceStorage : IEncryptedPreferenceStorage
    {
        /// <summary>
        /// Base64 of 16 bytes derived from the device's unique identifier, appended to every key
        /// before hashing.
        /// </summary>
        private readonly string _saltForKey;
        /// <summary>
        /// 32-byte cipher key, matching the 256-bit k_KeySize.
        /// </summary>
        private readonly byte[] _keys;
        private readonly byte[] _iv;

        private const int k_KeySize = 256;
        private const int k_BlockSize = 128;
        /// <summary>
        /// Used both as the byte length of the derived key and as the character length of the MD5
        /// hex digest that GetSecurityValue splits off: 16 bytes at two hex characters each.
        /// </summary>
        private const int k_HashLen = 32;

        private readonly IPreferenceReader _preferenceReader;
        private readonly IPreferenceWriter _preferenceWriter;
        private readonly IPreferenceSerializer _preferenceSerializer;

        /// <summary>
        /// Constructor
        /// </summary>
        public EncryptedPreferenceStorage(IPreferenceReader preferenceReader, IPreferenceWriter preferenceWriter,
            IPreferenceSerializer preferenceSerializer)
        {
            _preferenceReader = preferenceReader;
            _preferenceWriter = preferenceWriter;
            _preferenceSerializer = preferenceSerializer;

            // generate prefs key
            byte[] bytes = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            // PBKDF2 with 1000 iterations over the device identifier, so the salt stays the same
            // across runs on one device.
            var key = new Rfc2898DeriveBytes(SystemInfo.deviceUniqueIdentifier, bytes, 1000);
            _saltForKey = Convert.ToBase64String(key.GetBytes(16));

            // Generate keys and IV
            const string accountFixedPassword = "REPLACE_WITH_FIXED_PASSWORD";
            // Key and IV come from one derivation stream, read in order, so the IV is the 16 bytes
            // that follow the key; reordering or resizing the GetBytes calls changes both and
            // leaves stored values unreadable.
            var keyGenerator = new Rfc2898DeriveBytes(accountFixedPassword, bytes, 1000);
            _keys = keyGenerator.GetBytes(k_HashLen);
            _iv = keyGenerator.GetBytes(16);
        }

        /// <summary>
        /// Returns the MD5 of the UTF-8 text as 32 lowercase hex characters, used both to name
        /// entries and as the integrity digest.
        /// </summary>
        private string MakeHash(string original)
        {
            using (var md5 = new MD5CryptoServiceProvider())
            {
                var data = Encoding.UTF8.GetBytes(original);
                var hash = md5.ComputeHash(data);

                var output = "";

                for (var i = 0; i < hash.Length; i++)
                {
                    // x2 keeps leading zeros so each byte gives exactly two characters, which the
                    // fixed 32-character split relies on.
                    output += hash[i].ToString("x2");
                }

                return output;
            }
        }

        /// <summary>
        /// Encrypt and Decrypt must use identical settings. PKCS7 padding rounds the output up to a
        /// multiple of 16 bytes, e.g. 40 input bytes give 48.
        /// </summary>
        private byte[] Encrypt(byte[] bytesToBeEncrypted)
        {
            using (var cryptography = new RijndaelManaged())
            {
                cryptography.KeySize = k_KeySize;
                cryptography.BlockSize = k_BlockSize;
                cryptography.Key = _keys;
                cryptography.IV = _iv;
                cryptography.Mode = CipherMode.CBC;
                cryptography.Padding = PaddingMode.PKCS7;

                using (var encryptor = cryptography.CreateEncryptor())
                {
                    var encryption = encryptor.TransformFinalBlock(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                    return encryption;
                }
            }
        }

        private byte[] Decrypt(byte[] bytesToBeDecrypted)
        {
            using (var cryptography = new RijndaelManaged())
            {
                cryptography.KeySize = k_KeySize;
                cryptography.BlockSize = k_BlockSize;
                cryptography.Key = _keys;
                cryptography.IV = _iv;
                cryptography.Mode = CipherMode.CBC;
                cryptography.Padding = PaddingMode.PKCS7;

                using (var decryptor = cryptography.CreateDecryptor())
                {
                    // Bad padding or the wrong length throws here, and nothing in this class
                    // catches it, so the exception reaches Get's caller.
                    var decryption = decryptor.TransformFinalBlock(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                    return decryption;
                }
            }
        }

        private string Encrypt(string input)
        {
            var inputBytes = Encoding.UTF8.GetBytes(input);
            var encryptedBytes = Encrypt(inputBytes);
            return Convert.ToBase64String(encryptedBytes);
        }

        private string Decrypt(string input)
        {
            var inputBytes = Convert.FromBase64String(input);
            var decryptedBytes = Decrypt(inputBytes);
            return Encoding.UTF8.GetString(decryptedBytes);
        }

        private void SetSecurityValue(string key, string value)
        {
            var keyHash = MakeHash(key + _saltForKey);
            // The digest goes after the value, e.g. a 5-character value becomes 37 characters
            // before encryption.
            var valueHashEncrypt = Encrypt(value + MakeHash(value));

            _preferenceWriter.Write(keyHash, valueHashEncrypt);
        }

        private string GetSecurityValue(string key)
        {
            var keyHash = MakeHash(key + _saltForKey);
            var value = PlayerPrefs.GetString(keyHash);

            // A missing entry reads as empty and is treated as absent.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var valueDecrypt = Decrypt(value);

            // Text shorter than a digest cannot hold one. At exactly 32 characters the value is
            // empty and is still checked against its digest.
            if (k_HashLen > valueDecrypt.Length)
            {
                return string.Empty;
            }

            // Example: 40 decrypted characters give an 8-character value and the last 32
            // characters as its digest.
            var str = valueDecrypt.Substring(0, valueDecrypt.Length - k_HashLen);
            var hash = valueDecrypt.Substring(valueDecrypt.Length - k_HashLen);

            // If the hash is wrong
            if (MakeHash(str) != hash)
            {
                // A digest mismatch looks the same to callers as a missing key.
                return string.Empty;
            }

            return str;
        }

        /// <inheritdoc/>
        public void DeleteKey(string key)
        {
            // Uses the same salted hash as Set, so it removes exactly the entry Set wrote.
            _preferenceWriter.Delete(MakeHash(key + _saltForKey));
        }

        /// <inheritdoc/>
        public void Set<T>(string key, T value)
        {
            // The serialized text, not the value itself, is what gets the digest and encryption.
            var jsonData = _preferenceSerializer.Serialize(ref value);
            SetSecurityValue(key, jsonData);
        }

        /// <inheritdoc/>
        public T Get<T>(string key, T defaultValue = default)
        {
            var jsonData = GetSecurityValue(key);

            if (string.IsNullOrEmpty(jsonData))
            {
                // Missing, too short or mismatched entries return defaultValue without calling the
                // serializer.
                return defaultValue;
            }

            return _preferenceSerializer.Deserialize(jsonData, ref defaultValue);
        }
    }
}
