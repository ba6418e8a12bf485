/*
 * Draws 20 random non-zero bytes and Base64-encodes them into 28 characters, then returns the 8
 * starting at index 3, which can include '+' and '/'.
 */
using System;
using System.Security.Cryptography;

namespace ForeignMigratorCore
{
    public class Password
    {
        private const int c_passwordLength = 8;

        public static string GenerateRandomString()
        {
            byte[] rndSource = new byte[20];
            RNGCryptoServiceProvider rngp = new RNGCryptoServiceProvider();
            rngp.GetNonZeroBytes(rndSource);
            
            string rndString = Convert.ToBase64String(rndSource);
            return rndString.Substring(3, c_passwordLength);
        }

    }
}
