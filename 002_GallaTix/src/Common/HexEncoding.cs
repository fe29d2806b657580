/*
 * Turns a byte array into lowercase hexadecimal text, two characters per byte, so a 16-byte hash
 * gives 32 characters.
 */
using System.Text;

namespace GallaTix.Common
{
    public static class HexEncoding
    {
        public static string ByteArrayToHexString(byte[] bytes)
        {
            var hex = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
                hex.Append(b.ToString("x2"));
            return hex.ToString();
        }
    }
}
