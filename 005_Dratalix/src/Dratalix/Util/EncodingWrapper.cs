/*
 * Wraps an EncodingStandard value, maps it to a .NET Encoding and guesses the value from raw
 * bytes. CheckEncoding tests byte-order marks first, then counts zero bytes and bytes at or above
 * 0x80 to choose between UTF-16, ASCII, UTF-8 and code page 1251. Callers decode from the returned
 * pos so any mark is skipped.
 */
using System;
using System.Text;

namespace Dratalix.Util
{
    /// <summary>
    /// Кодировка, определённая по содержимому байтового массива
    /// </summary>
    public class EncodingWrapper
    {
        public EncodingWrapper(EncodingStandard typ)
        {
            StdTyp = typ;
        }

        public EncodingStandard StdTyp;

        public Encoding Encoding
        {
            get
            {
                // Undefined and CP1251 both fall to code page 1251; UTF-8 is created without a
                // byte-order mark.
                switch (StdTyp)
                {
                    case EncodingStandard.UTF_8: return new UTF8Encoding(false);
                    case EncodingStandard.UTF_16LE: return Encoding.Unicode;
                    case EncodingStandard.UTF_16BE: return Encoding.BigEndianUnicode;
                    case EncodingStandard.ACSII: return Encoding.ASCII;
                    default: return Encoding.GetEncoding(1251);
                }
            }
        }

        /// <summary>
        /// Декодировать байты (count &lt; 0 - до конца массива)
        /// </summary>
        public string Decode(byte[] data, int offset, int count)
        {
            if (data == null) return null;
            // A negative count, or one running past the end, is cut to the rest of the array after
            // offset.
            if (count < 0 || offset + count > data.Length) count = data.Length - offset;
            return Encoding.GetString(data, offset, count);
        }

        public override string ToString()
        {
            return StdTyp.ToString();
        }

        /// <summary>
        /// Определить кодировку. pos - длина преамбулы (BOM), с которой начинается текст.
        /// null, если данных нет.
        /// </summary>
        public static EncodingWrapper CheckEncoding(byte[] data, out int pos)
        {
            pos = 0;
            if (data == null || data.Length == 0) return null;
            if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
            {
                pos = 3;
                return new EncodingWrapper(EncodingStandard.UTF_8);
            }
            if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE)
            {
                pos = 2;
                return new EncodingWrapper(EncodingStandard.UTF_16LE);
            }
            if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF)
            {
                pos = 2;
                return new EncodingWrapper(EncodingStandard.UTF_16BE);
            }
            // буфер может быть заполнен не до конца: хвостовые нули не учитываются
            int len = data.Length;
            while (len > 0 && data[len - 1] == 0) len--;
            // Zeros are tallied by even or odd index; a high byte that starts a 2-, 3- or 4-byte
            // UTF-8 pattern is checked against the bytes after it.
            int zeroEven = 0, zeroOdd = 0, high = 0, utf8 = 0;
            for (int i = 0; i < len; i++)
            {
                byte b = data[i];
                if (b == 0)
                {
                    if ((i & 1) == 0) zeroEven++; else zeroOdd++;
                    continue;
                }
                if (b < 0x80) continue;
                high++;
                int n = (b & 0xE0) == 0xC0 ? 1 : ((b & 0xF0) == 0xE0 ? 2 : ((b & 0xF8) == 0xF0 ? 3 : -1));
                if (n < 0) continue;
                int j;
                for (j = 1; j <= n && i + j < len; j++)
                    if ((data[i + j] & 0xC0) != 0x80) break;
                // An early break means a bad continuation byte, so the lead counts only in high: a
                // lone 0xE9 before an ASCII byte gives high 1 and utf8 0. A sequence cut off by
                // the end of the data still counts as whole.
                if (j <= n && i + j < len) continue;
                utf8 += n + 1;
                // Skips the continuation bytes so they are not tallied again: C3 A9 gives high 1
                // and utf8 2.
                i += j - 1;
            }
            // Bytes 41 00 42 00 trim to length 3 with one zero at an odd index; 1 > 3 / 4 = 0 and
            // 1 > 0, so UTF_16LE.
            if (zeroOdd > len / 4 && zeroOdd > zeroEven) return new EncodingWrapper(EncodingStandard.UTF_16LE);
            if (zeroEven > len / 4) return new EncodingWrapper(EncodingStandard.UTF_16BE);
            if (high == 0) return new EncodingWrapper(EncodingStandard.ACSII);
            // все старшие байты складываются в корректные последовательности UTF-8
            if (utf8 >= high) return new EncodingWrapper(EncodingStandard.UTF_8);
            return new EncodingWrapper(EncodingStandard.CP1251);
        }
    }
}
