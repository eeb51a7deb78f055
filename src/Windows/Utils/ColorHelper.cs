/*
 * Formats a colour as hex text.
 */
using System.Drawing;

namespace FSLib.Windows.Utils
{
    public static class ColorHelper
    {
        /// <summary>
        /// 将颜色转换为大写十六进制RRGGBB字符串, withSharp为true时前面加上'#'
        /// </summary>
        public static string TransFormColor2String(Color color, bool withSharp)
        {
            // Alpha is dropped; for example Color.FromArgb(255, 128, 0) with withSharp true gives
            // "#FF8000".
            return (withSharp ? "#" : "") + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }
    }
}
