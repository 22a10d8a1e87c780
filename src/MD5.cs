using System;
using System.IO;

namespace SelveFen
{
    /// <summary>
    /// MD5 checksums of files.
    /// </summary>
    public class MD5
    {
        private static byte[] MD5Hash(string FilePath)
        {
            using (var Hasher = System.Security.Cryptography.MD5.Create())
            using (var Stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return Hasher.ComputeHash(Stream);
            }
        }

        /// <summary>
        /// The file's MD5 as 32 lower-case hex digits.
        /// </summary>
        public string MD5CalcFile(string FilePath)
        {
            return BitConverter.ToString(MD5Hash(FilePath)).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// The first four bytes of the file's MD5 as an unsigned 32-bit number.
        /// </summary>
        public uint MD5CalcFile32(string FilePath)
        {
            return BitConverter.ToUInt32(MD5Hash(FilePath), 0);
        }
    }
}
