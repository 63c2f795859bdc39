// Stand-in for the Unity engine: ColorUtility.
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        // Accepts #RRGGBB.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#') return false;
            string hex = htmlString.Substring(1);
            // Unlike Unity, #RGB, #RRGGBBAA and colour names such as red give false here.
            if (hex.Length != 6) return false;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
            color = new Color(((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f, 1f);
            return true;
        }
    }
}
