// Stand-in for the TorlevikCryptorEngine library: decrypts a base64 text with Triple DES keyed by SecurityKey.

using System;
using System.Security.Cryptography;
using System.Text;

namespace TorlevikCryptorEngine
{
    public static class CryptorEngine
    {
        public static string SecurityKey = "";

        // The decrypted text, "" when the text can't be decrypted with SecurityKey.
        // useHashing: the key is the MD5 hash of SecurityKey, else its own UTF-8 bytes (16 or 24 of them).
        public static string Decrypt(string cipherText, bool useHashing)
        {
            try
            {
                byte[] data = Convert.FromBase64String(cipherText);
                byte[] key = Encoding.UTF8.GetBytes(SecurityKey);
                if(useHashing)
                {
                    using(MD5 md5 = MD5.Create())
                    {
                        key = md5.ComputeHash(key);
                    }
                }

                using(TripleDES tripleDes = TripleDES.Create())
                {
                    tripleDes.Key = key;
                    tripleDes.Mode = CipherMode.ECB;
                    tripleDes.Padding = PaddingMode.PKCS7;
                    using(ICryptoTransform decryptor = tripleDes.CreateDecryptor())
                    {
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
                    }
                }
            }
            catch
            {
                return "";
            }
        }
    }
}
