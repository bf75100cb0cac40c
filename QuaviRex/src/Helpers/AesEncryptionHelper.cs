/*
 * Encrypts and decrypts byte arrays and UTF-8 strings with AES using a key and IV supplied by the
 * caller, and converts ciphertext to and from hex text. EncryptString pads the string bytes with
 * zeros before calling Encrypt, and DecryptString cuts the decrypted bytes at the first zero byte,
 * so the two are meant to be used as a pair with the same key and IV. EncryptStringRandom
 * generates a new key and IV, encrypts with them, and logs them together with the hex ciphertext
 * as a C# snippet that can be pasted into code.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System;

namespace QuaviRex.Helpers
{
    // https://mcmap.net/q/114045/-simple-aes-encryption-decryption-with-a-user-supplied-password-in-c
    public class AesEncryptionHelper
    {
        /// <summary>
        /// Tag passed to Log.d by EncryptStringRandom.
        /// </summary>
        const string TAG = "AesEncryptionHelper";

        /// <summary>
        /// Returns null for null input. Otherwise it returns the ciphertext, which the default
        /// padding of Aes.Create rounds up to the next whole 16-byte block: 15 bytes give 16, and
        /// 16 bytes give 32.
        /// </summary>
        public static byte[] Encrypt(byte[] value, byte[] key, byte[] IV)
        {
            if (value == null)
                return null;

            byte[] encrypted = null;

            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = IV;

                using (ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                using (MemoryStream ms = new MemoryStream())
                using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix.
                    // Disposing the writer closes the CryptoStream, which flushes the final padded
                    // block, so ms must be read only after this block ends.
                    using (BinaryWriter bw = new BinaryWriter(cs))
                    {
                        bw.Write(value);
                    }
                    // ToArray still works after the CryptoStream has closed the MemoryStream.
                    encrypted = ms.ToArray();
                }
            }

            return encrypted;
        }

        /// <summary>
        /// Returns null for null input. The padded ciphertext is never shorter than the plaintext,
        /// so ReadBytes(value.Length) reads to the end of the stream and returns only the bytes
        /// actually produced.
        /// </summary>
        public static byte[] Decrypt(byte[] value, byte[] key, byte[] IV)
        {
            if (value == null)
                return null;

            byte[] decrypted = null;
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = IV;

                using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                using (MemoryStream ms = new MemoryStream(value))
                using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (BinaryReader br = new BinaryReader(cs))
                {
                    decrypted = br.ReadBytes(value.Length);
                }
            }

            return decrypted;
        }

        /// <summary>
        /// Encodes the string as UTF-8 and encrypts it. When the length is not a multiple of 16,
        /// Array.Resize first appends zero bytes, and DecryptString later trims them.
        /// </summary>
        public static byte[] EncryptString(string sString, byte[] key, byte[] IV)
        {
            byte[] value = Encoding.UTF8.GetBytes(sString);

            // Needed for Decrypt, size of data must be multiple of 16
            if (value.Length % 16 != 0)
                Array.Resize(ref value, value.Length + (16 - (value.Length % 16)) - 1);

            return Encrypt(value, key, IV);
        }

        public static byte[] EncryptStringRandom(string sString, out byte[] key, out byte[] IV)
        {
            // One generator fills the IV and then the key with 16 random bytes each, so the key is
            // AES-128.
            RandomNumberGenerator r = RandomNumberGenerator.Create();

            IV = new byte[16];
            r.GetBytes(IV);

            key = new byte[16];
            r.GetBytes(key);

            byte[] encrypted = EncryptString(sString, key, IV);

            // Builds text such as "0x3F, 0x0A" from each key byte. BitConverter.ToString with a
            // count of 1 yields two uppercase hex digits.
            string sCode = "";
            for(int i = 0; i < key.Length; i++)
            {
                if (sCode.Length > 0)
                    sCode += ", ";
                sCode += "0x" + BitConverter.ToString(key, i, 1);
            }
            sCode = "byte[] key = {" + sCode + "};";

            string sCode2 = "";
            for (int i = 0; i < IV.Length; i++)
            {
                if (sCode2.Length > 0)
                    sCode2 += ", ";
                sCode2 += "0x" + BitConverter.ToString(IV, i, 1);
            }
            sCode2 = "byte[] iv = {" + sCode2 + "};";

            string sCode3 = sCode + "\r\n" + sCode2;
            // Joins the key, the IV and a DecryptString call over the hex ciphertext into C#
            // source that rebuilds the original string.
            sCode3 += "\r\nreturn AesEncryptionHelper.DecryptString(AesEncryptionHelper.FromHexString(\"" + ToHexString(encrypted) + "\"), key, iv);";

            Log.d(TAG, "EncryptStringRandom()\r\n" + sCode3);

            return encrypted;
        }

        /// <summary>
        /// Decrypts and then ends the string at the first zero byte, which drops the zero padding
        /// added by EncryptString. If there is no zero byte, the whole output is decoded. A string
        /// that itself contains a NUL character is also cut off there.
        /// </summary>
        public static string DecryptString(byte[] value, byte[] key, byte[] IV)
        {
            byte[] decrypted = Decrypt(value, key, IV);

            int iStringLength = decrypted.Length;
            for (int i = 0; i < decrypted.Length; i++)
            {
                if (decrypted[i] == '\0')
                {
                    iStringLength = i;
                    break;
                }
            }

            string sDecryptedString = Encoding.UTF8.GetString(decrypted, 0, iStringLength);

            return sDecryptedString;
        }

        /// <summary>
        /// BitConverter.ToString gives "0A-FF", and removing the dashes leaves "0AFF": two
        /// uppercase digits per byte.
        /// </summary>
        public static string ToHexString(byte[] value)
        {
            return BitConverter.ToString(value).Replace("-", "");
        }

        /// <summary>
        /// Parses two characters per byte in base 16, so "0AFF" becomes {0x0A, 0xFF}. It expects an
        /// even number of digits; with an odd count the final Substring call throws.
        /// </summary>
        public static byte[] FromHexString(string sValue)
        {
            int NumberChars = sValue.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(sValue.Substring(i, 2), 16);
            return bytes;
        }
    }
}
