/*
 * Produces lowercase hexadecimal MD5 digests, either of a string's UTF-8 bytes through the static
 * Encrypt or of a file's bytes through the instance method AbstractFile.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Linq;
using System.IO;

namespace Web3Tool.FunClass
{
    public class MD5Helper
    {
        /// <summary>
        /// 对字符串进行MD5加密
        /// </summary>
        /// <param name="source">源字符串</param>
        public static string Encrypt(string source, int length = 32)
        {
            // Null and empty strings both give an empty string, not the digest of zero bytes.
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }
            else
            {
                HashAlgorithm md5 = CryptoConfig.CreateFromName("MD5") as HashAlgorithm;
                byte[] bytes = Encoding.UTF8.GetBytes(source);
                byte[] hashValue = md5.ComputeHash(bytes);
                StringBuilder result = new StringBuilder();

                switch (length)
                {
                    //16位密文
                    case 16:
                        // Bytes 4 to 11 are the middle eight of the 16-byte digest, so the
                        // 16-character form equals characters 8 through 23 of the 32-character
                        // form.
                        for (int i = 4; i < 12; i++)
                        {
                            result.Append(hashValue[i].ToString("x2"));
                        }
                        break;

                    //32位密文
                    case 32:
                        for (int i = 0; i < 16; i++)
                        {
                            result.Append(hashValue[i].ToString("x2"));
                        }
                        break;

                    // An MD5 digest is always 16 bytes, so any other length yields the same 32
                    // characters as case 32.
                    default:
                        for (int i = 0; i < hashValue.Length; i++)
                        {
                            result.Append(hashValue[i].ToString("x2"));
                        }
                        break;
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// 返回文件的MD5值
        /// </summary>
        public   string AbstractFile(string fileName)
        {
            // FileMode.Open throws if the file is missing; ComputeHash then reads the whole
            // stream.
            FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            Byte[] hash = new MD5CryptoServiceProvider().ComputeHash(fileStream);
            fileStream.Close();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // Uses the same x2 format as Encrypt, so a file holding a string's UTF-8 bytes
                // gives the same text as Encrypt of that string.
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
