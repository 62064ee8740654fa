// Helper for the ToString of the UnityEngine value-type stand-ins: invariant culture, and no "-0.0" (Unity's Mono prints "0.0").
using System.Globalization;

namespace UnityEngine
{
    internal static class MathFormat
    {
        internal static string F(float v, string format)
        {
            string s = v.ToString(format, CultureInfo.InvariantCulture);
            if (s.Length > 0 && s[0] == '-' && s.Trim('-', '0', '.').Length == 0) s = s.Substring(1);
            return s;
        }
    }
}
