// Stands in for Microsoft.JScript.GlobalObject (Microsoft.JScript.dll is absent from Mono):
// escape and unescape as the ECMAScript specification (Annex B.2.1, B.2.2) defines them.
using System.Globalization;
using System.Text;

namespace Microsoft.JScript
{
    public class GlobalObject
    {
        const string Unescaped = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789@*_+-./";

        public static string escape(string @string)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in @string)
            {
                if (Unescaped.IndexOf(c) >= 0) sb.Append(c);
                else if (c < 256) sb.Append('%').Append(((int)c).ToString("X2"));
                else sb.Append("%u").Append(((int)c).ToString("X4"));
            }
            return sb.ToString();
        }

        public static string unescape(string @string)
        {
            StringBuilder sb = new StringBuilder();
            int n = @string.Length;
            for (int k = 0; k < n; k++)
            {
                char c = @string[k];
                int v;
                if (c == '%' && k + 6 <= n && @string[k + 1] == 'u' && int.TryParse(@string.Substring(k + 2, 4), NumberStyles.AllowHexSpecifier, null, out v))
                {
                    c = (char)v; k += 5;
                }
                else if (c == '%' && k + 3 <= n && int.TryParse(@string.Substring(k + 1, 2), NumberStyles.AllowHexSpecifier, null, out v))
                {
                    c = (char)v; k += 2;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
