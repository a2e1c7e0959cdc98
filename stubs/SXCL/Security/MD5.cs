// Stand-in for the maker's library SXCL, written from its callers: despite its name a reversible cipher
// (our own: AES-256-CBC with a fixed key and IV, so equal text always encrypts equally; base64url text out).
using System;
using System.Security.Cryptography;
using System.Text;

namespace SXCL.Security
{
    public static class MD5
    {
        private static readonly byte[] Key;
        private static readonly byte[] IV;

        static MD5()
        {
            using (SHA256 sha = SHA256.Create())
            {
                Key = sha.ComputeHash(Encoding.UTF8.GetBytes("SXCL stand-in cipher key"));
                byte[] iv = sha.ComputeHash(Encoding.UTF8.GetBytes("SXCL stand-in cipher iv"));
                IV = new byte[16];
                Array.Copy(iv, IV, 16);
            }
        }

        private static Aes Cipher()
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = Key;
            aes.IV = IV;
            return aes;
        }

        /// <summary>Encrypts the text to base64url (letters, digits, '-' and '_' only; no ',' or '=').</summary>
        public static string Encrypt(string text)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
            byte[] secret;
            using (Aes aes = Cipher())
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
                secret = encryptor.TransformFinalBlock(plain, 0, plain.Length);
            return Convert.ToBase64String(secret).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>The text Encrypt was given; "" for empty, tampered or garbage input.</summary>
        public static string Decrypt(string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text)) return string.Empty;
                string base64 = text.Trim().Replace('-', '+').Replace('_', '/');
                base64 += new string('=', (4 - base64.Length % 4) % 4);
                byte[] secret = Convert.FromBase64String(base64);
                if (secret.Length == 0 || secret.Length % 16 != 0) return string.Empty;
                byte[] plain;
                using (Aes aes = Cipher())
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    plain = decryptor.TransformFinalBlock(secret, 0, secret.Length);
                return new UTF8Encoding(false, true).GetString(plain);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
