using System;
using System.IO;
using System.Text;

namespace lf2dat
{
    /// <summary>
    /// The LF2 .dat file format: 123 header bytes, then one byte per text character, shifted by
    /// the password character at the same position in the file.
    /// </summary>
    public static class functions
    {
        private const int HeaderLength = 123;

        public static string DatFileToPlainText(string path, string password)
        {
            byte[] data = File.ReadAllBytes(path);
            StringBuilder sb = new StringBuilder(Math.Max(0, data.Length - HeaderLength));
            for (int i = HeaderLength; i < data.Length; i++)
            {
                sb.Append((char)(byte)(data[i] - password[i % password.Length]));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The header string's characters fill the first bytes, the rest of the header is zeros.
        /// </summary>
        public static void PlainTextToDatFile(string text, string path, string password, string header)
        {
            byte[] data = new byte[HeaderLength + text.Length];
            for (int i = 0; i < header.Length && i < HeaderLength; i++)
            {
                data[i] = (byte)header[i];
            }
            for (int i = 0; i < text.Length; i++)
            {
                int pos = HeaderLength + i;
                data[pos] = (byte)(text[i] + password[pos % password.Length]);
            }
            File.WriteAllBytes(path, data);
        }
    }
}
