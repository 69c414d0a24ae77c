using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace WelnoRio.Base
{
    /// <summary>
    /// The encrypted file format of analyte files: a header, a random salt and IV, then the
    /// content encrypted with AES, its key derived from the given keyword (PBKDF2).
    /// </summary>
    public static class Encryption
    {
        public enum FileType
        {
            FT_NOT_RECOGNIZED,
            FT_UNENCRYPTED,
            FT_ENCRYPTED
        }

        private static readonly byte[] s_byHeader = Encoding.ASCII.GetBytes("WRENC1");
        private const int SaltLength = 16;
        private const int KeyIterations = 10000;

        /// <summary>
        /// Encrypted when the file starts with the header, unencrypted when it is XML text,
        /// otherwise (or when missing) not recognised.
        /// </summary>
        public static FileType GetFileType(string strFilename)
        {
            if (!File.Exists(strFilename))
            {
                return FileType.FT_NOT_RECOGNIZED;
            }

            byte[] byStart = new byte[64];
            int nRead;
            using (var fs = File.OpenRead(strFilename))
            {
                nRead = fs.Read(byStart, 0, byStart.Length);
            }

            if (nRead >= s_byHeader.Length && byStart.Take(s_byHeader.Length).SequenceEqual(s_byHeader))
            {
                return FileType.FT_ENCRYPTED;
            }

            string strStart = Encoding.UTF8.GetString(byStart, 0, nRead).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
            return strStart.StartsWith("<") ? FileType.FT_UNENCRYPTED : FileType.FT_NOT_RECOGNIZED;
        }

        /// <summary>
        /// Encrypts the whole stream into strFilename; the stream is closed.
        /// </summary>
        public static void EncryptFile(ref MemoryStream stream, string strFilename, string strKeyword)
        {
            byte[] byPlain = stream.ToArray();
            stream.Close();

            byte[] bySalt = new byte[SaltLength];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bySalt);
            }

            using (var aes = CreateAes(strKeyword, bySalt))
            using (var fs = new FileStream(strFilename, FileMode.Create))
            {
                aes.GenerateIV();
                fs.Write(s_byHeader, 0, s_byHeader.Length);
                fs.Write(bySalt, 0, bySalt.Length);
                fs.Write(aes.IV, 0, aes.IV.Length);
                using (var cs = new CryptoStream(fs, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(byPlain, 0, byPlain.Length);
                }
            }
        }

        /// <summary>
        /// Returns the decrypted content of a file written by EncryptFile; a wrong keyword throws
        /// CryptographicException.
        /// </summary>
        public static Stream DecryptFile(string strFilename, string strKeyword)
        {
            byte[] byFile = File.ReadAllBytes(strFilename);
            int nOffset = s_byHeader.Length;
            byte[] bySalt = new byte[SaltLength];
            Buffer.BlockCopy(byFile, nOffset, bySalt, 0, SaltLength);
            nOffset += SaltLength;

            using (var aes = CreateAes(strKeyword, bySalt))
            {
                byte[] byIV = new byte[aes.BlockSize / 8];
                Buffer.BlockCopy(byFile, nOffset, byIV, 0, byIV.Length);
                nOffset += byIV.Length;
                aes.IV = byIV;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return new MemoryStream(decryptor.TransformFinalBlock(byFile, nOffset, byFile.Length - nOffset));
                }
            }
        }

        /// <summary>
        /// The hash (e.g. "MD5", "SHA1", "SHA256") of the UTF-8 text as upper-case hex.
        /// </summary>
        public static string ComputeHash(string strText, string strAlgorithm)
        {
            using (var hash = HashAlgorithm.Create(strAlgorithm))
            {
                byte[] byHash = hash.ComputeHash(Encoding.UTF8.GetBytes(strText ?? string.Empty));
                return BitConverter.ToString(byHash).Replace("-", string.Empty);
            }
        }

        private static Aes CreateAes(string strKeyword, byte[] bySalt)
        {
            var aes = Aes.Create();
            using (var derive = new Rfc2898DeriveBytes(strKeyword, bySalt, KeyIterations))
            {
                aes.Key = derive.GetBytes(32);
            }
            return aes;
        }
    }
}
