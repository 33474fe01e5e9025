/*
 * Turns a username, password and one-time challenge into a proof string, so the plain password is
 * never part of the result. The password is hashed with a salt derived from the username, and that
 * hash is hashed again with the challenge. Every step uses lowercase hex SHA-1 over UTF-8 text,
 * with salting done by appending the salt.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace TORBEVIA.Client
{
    public static class Auth
    {
        public static string ComputeProof(string username, string password, string challenge)
        {
            return ComputeHash1FromHash0(ComputeHash0FromPlaintext(username, password), challenge);
        }

        private static string ComputeHexSha1Hash(string data)
        {
            var bytes = Encoding.UTF8.GetBytes(data);
            var sha1 = new SHA1CryptoServiceProvider();

            var hash = sha1.ComputeHash(bytes);
            // BitConverter yields "AB-CD-..."; removing the dashes and lowering gives 40 lowercase
            // hex characters.
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }

        private static string MakeSaltedHash(string input, string salt)
        {
            return ComputeHexSha1Hash(input + salt);
        }

        /// <summary>
        /// The salt is the hash of the lowercased, reversed username, e.g. "Admin" becomes "admin"
        /// and then "nimda" before hashing.
        /// </summary>
        private static string ComputeStaticSalt(string username)
        {
            var chars = username.ToLower().ToCharArray();
            Array.Reverse(chars);
            return ComputeHexSha1Hash(new string(chars));
        }

        private static string ComputeHash0FromPlaintext(string username, string plainText)
        {
            return MakeSaltedHash(plainText, ComputeStaticSalt(username));
        }

        private static string ComputeHash1FromHash0(string hash0, string oneTimePad)
        {
            return MakeSaltedHash(hash0, oneTimePad);
        }
    }
}
