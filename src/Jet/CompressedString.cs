/*
 * Turns text into a compact Base64 string and back: Encode passes the UTF-8 bytes through GZip
 * compression and then Base64, and Decode undoes those steps in reverse order.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Jet
{
    /// <summary>
    /// The text format of the world layout files: the UTF-8 text compressed with GZip, written as
    /// Base64.
    /// </summary>
    public static class CompressedString
    {
        public static string Encode(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                }
                // ToArray runs only after the GZip stream is disposed, because disposing it writes
                // its last block and trailer into output.
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decode(string data)
        {
            using (MemoryStream input = new MemoryStream(Convert.FromBase64String(data)))
            using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
