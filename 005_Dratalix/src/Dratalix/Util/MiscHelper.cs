using System;
using System.Globalization;

namespace Dratalix.Util
{
    /// <summary>
    /// Разные полезные функции
    /// </summary>
    public static class MiscHelper
    {
        /// <summary>
        /// Разобрать вещественное число (допускается и точка, и запятая)
        /// </summary>
        public static bool TryParseDouble(string str, out double res)
        {
            res = 0;
            if (string.IsNullOrEmpty(str)) return false;
            return double.TryParse(str.Trim().Replace(',', '.'), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out res);
        }

        /// <summary>
        /// Вывести вещественное число с точкой
        /// </summary>
        public static string OutDouble(this double val)
        {
            return val.ToString(NumberFormatInfo.InvariantInfo);
        }
    }
}
