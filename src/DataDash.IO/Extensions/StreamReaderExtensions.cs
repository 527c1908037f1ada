/*
 * Reads a StreamReader one char at a time until a delimiter string appears. It returns the text
 * before the delimiter with the delimiter removed, or all text up to the end of the stream if the
 * delimiter never appears.
 */
using System.IO;
using System.Text;

namespace DataDash.IO.Extensions;

internal static class StreamReaderExtensions
{
    public static string ReadUntil(this StreamReader sr, string delim)
    {
        var sb = new StringBuilder();
        var isMatch = false;

        while (!isMatch && !sr.EndOfStream)
        {
            for (var i = 0; i < delim.Length; i++)
            {
                char c = (char)sr.Read();
                sb.Append(c);

                // A char that breaks a partial match may start the delimiter over.
                if (c != delim[i])
                {
                    if (c != delim[0])
                        break;
                    // Setting i to 0 lets the loop's increment resume matching at delim[1], since
                    // c already matched delim[0]; with "\r\n\r\n", the input "\r\n\r\r\n\r\n"
                    // still stops after its last char.
                    i = 0;
                }

                if (i == delim.Length - 1)
                {
                    // this cuts off the end delimiter chars
                    sb.Remove(sb.Length - delim.Length, delim.Length);
                    isMatch= true;
                }
            }
        }

        return sb.ToString();
    }
}
