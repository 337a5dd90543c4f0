using System;
using System.Security.Cryptography;

namespace TALRORO.Common.Util
{
    /// <summary>Random passwords for shares.</summary>
    public static class PasswordGenerator
    {
        // Letters and digits that can't be taken for one another (no 0/O, 1/l/I).
        private const string Chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";

        /// <summary>length characters from a cryptographic random source.</summary>
        public static string GetRandPsw(int length)
        {
            return RandomNumberGenerator.GetString(Chars, Math.Max(length, 0));
        }
    }
}
