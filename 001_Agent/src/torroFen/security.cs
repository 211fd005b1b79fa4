/*
 * Encrypts and decrypts strings with AES. The key and the IV are both derived from the password
 * with PBKDF2 (Rfc2898DeriveBytes), using a salt built from the password through shuffle. Encrypt
 * returns the ciphertext as Base64, and Decrypt reverses it and returns null on any failure. Salt,
 * key and IV depend only on the password, so Decrypt with the same password rebuilds exactly the
 * values Encrypt used.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace torroFen
{
    public class security
    {
        public string Encrypt(string dataToEncrypt, string password)
        {

            AesManaged aes = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;
            
            // The salt is made at least 8 bytes long, as Rfc2898DeriveBytes requires.
            string salt=(shuffle(password.ToUpper()) + password + shuffle(password.ToLower())).PadRight(8);
            try
            {
                
                // For the password "abc", shuffle("ABC") gives "?AC" and shuffle("abc") gives
                // "_ac", so the salt is "?ACabc_ac": 9 characters, which are left unpadded. A null
                // password throws at ToUpper.
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(password, UTF8Encoding.UTF8.GetBytes(salt));

                aes = new AesManaged();
                // With AesManaged's default 256-bit key and 128-bit block, this takes 32 bytes for
                // the key and the next 16 bytes of the same derivation for the IV. Decrypt has to
                // take them in the same order.
                aes.Key = key.GetBytes(aes.KeySize / 8);
                aes.IV = key.GetBytes(aes.BlockSize / 8);

                memoryStream = new MemoryStream();
                cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
                byte[] data = Encoding.UTF8.GetBytes(dataToEncrypt);
                cryptoStream.Write(data, 0, data.Length);
                // FlushFinalBlock writes the last padded block. Without it, that block would be
                // missing from memoryStream.
                cryptoStream.FlushFinalBlock();
                return Convert.ToBase64String(memoryStream.ToArray());
                
            }
            finally
            {
                // These resources are released whether or not encryption throws; any exception
                // from Encrypt still reaches the caller.
                if (cryptoStream != null)
                    cryptoStream.Close();
                if (memoryStream != null)
                    memoryStream.Close();
                if (aes != null)
                    aes.Clear();
            }
                       
        }

        /// <summary>
        /// Returns null when the input is not valid Base64 or when the padding check fails, as it
        /// usually does with a wrong password.
        /// </summary>
        public string Decrypt(string dataToDecrypt, string password)
        {
            AesManaged aes = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;
            string salt = (shuffle(password.ToUpper()) + password + shuffle(password.ToLower())).PadRight(8);
           
            try
            {
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(password, UTF8Encoding.UTF8.GetBytes(salt));
                aes = new AesManaged();
                aes.Key = key.GetBytes(aes.KeySize / 8);
                aes.IV = key.GetBytes(aes.BlockSize / 8);

                memoryStream = new MemoryStream();
                cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
                byte[] data = Convert.FromBase64String(dataToDecrypt);
                cryptoStream.Write(data, 0, data.Length);
                // FlushFinalBlock checks and strips the padding, and a mismatch throws here into
                // the catch.
                cryptoStream.FlushFinalBlock();
                byte[] byteArray = memoryStream.ToArray();


                if (cryptoStream != null)
                    cryptoStream.Close();
                if (memoryStream != null)
                    memoryStream.Close();
                if (aes != null)
                    aes.Clear();
              
                return UTF8Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
            }
            catch {
                return null;
            }
            
               

            
        }
        /// <summary>
        /// Shifts each character code by an offset that cycles -2, -1, 0, 1, 2, 3, 4 and then back
        /// to -2, so "abc" becomes "_ac". U+0000 or U+0001 in a slot with a negative offset gives a
        /// negative code, and Convert.ToChar then throws OverflowException.
        /// </summary>
        private static string shuffle(string input)
        {
            int offset = -2;
            string output = "";
            for (int i = 0; i < input.Length; i++)
            {
                output = output + Convert.ToChar(input[i] + offset);
                offset++;
                if (offset == 5) offset = -2;
            }
            return output;
        }
    }
}
