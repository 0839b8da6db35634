/*
 * Encodes and decodes URL query values over their UTF-8 bytes, so non-ASCII text survives the
 * round trip. UrlEncode writes each byte outside the kept set as a lowercase %xx, and UrlDecode
 * collects decoded bytes in one buffer before turning them back into a string.
 */
using System;
using System.Text;

namespace symenia.Mobile.EvviDor.FeedCore.Helpers
{
    /// <summary>
    /// URL encoding of query values (UTF-8, spaces as '+').
    /// </summary>
    public static class HttpUtility
    {
        public static string UrlEncode(string value)
        {
            if (value == null)
                return null;
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                // Each UTF-8 byte is tested as a char, so é becomes two escapes, %c3%a9.
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || "-_.!*'()".IndexOf(c) >= 0)
                    sb.Append(c);
                else if (c == ' ')
                    sb.Append('+');
                else
                    sb.AppendFormat("%{0:x2}", b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Decodes %XX sequences (as UTF-8) and '+'; malformed sequences are kept as they are.
        /// </summary>
        public static string UrlDecode(string value)
        {
            if (value == null)
                return null;
            // No step writes more bytes than its input chars take in UTF-8, since an escape of
            // three chars yields one byte.
            byte[] bytes = new byte[Encoding.UTF8.GetByteCount(value)];
            int count = 0;
            for (int i = 0; i < value.Length; i++)
            {
                int hex;
                if (value[i] == '%' && i + 2 < value.Length && Int32.TryParse(value.Substring(i + 1, 2), System.Globalization.NumberStyles.HexNumber, null, out hex))
                {
                    bytes[count++] = (byte)hex;
                    i += 2;
                }
                else if (value[i] == '+')
                    bytes[count++] = (byte)' ';
                else
                {
                    // A surrogate pair is encoded together so it yields one four-byte UTF-8
                    // sequence.
                    int chars = Char.IsHighSurrogate(value[i]) && i + 1 < value.Length ? 2 : 1;
                    count += Encoding.UTF8.GetBytes(value, i, chars, bytes, count);
                    i += chars - 1;
                }
            }
            return Encoding.UTF8.GetString(bytes, 0, count);
        }
    }
}
