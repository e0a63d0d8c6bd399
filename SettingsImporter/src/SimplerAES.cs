using System;
using System.Security.Cryptography;
using System.Text;

namespace Chime.Utils
{
    /// <summary>
    /// Decrypts the AES (CBC, PKCS7) passwords stored in settings.xml when pwdMode is 1.
    /// </summary>
    public class SimplerAES
    {
        private static readonly byte[] Key = { 171, 235, 79, 154, 132, 183, 4, 49, 98, 155, 89, 76, 121, 164, 205, 37, 195, 121, 240, 175, 16, 170, 180, 74, 53, 30, 158, 66, 99, 188, 249, 66 };
        private static readonly byte[] Vector = { 218, 132, 211, 60, 23, 208, 170, 94, 216, 208, 187, 2, 83, 168, 245, 8 };

        /// <summary>
        /// Decrypts a Base64 value into UTF-8 text; anything that can't be decrypted (null, not
        /// Base64, wrong length or padding) gives an empty string.
        /// </summary>
        public string TryDecrypt(string encrypted)
        {
            try
            {
                using (var aes = Aes.Create())
                using (var decryptor = aes.CreateDecryptor(Key, Vector))
                {
                    var cipher = Convert.FromBase64String(encrypted);
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
