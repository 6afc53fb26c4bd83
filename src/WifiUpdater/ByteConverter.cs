using FortProtocols;
using System;
using System.Text;


namespace WifiUpdater
{
    /// <summary>
    /// Static helpers that decode numbers, bits, BCD, hex and ASCII from raw device data. "LI"
    /// reads the lowest byte first and "BI" reads the highest byte first. Each overload taking a
    /// buffer does the same work as its byte[] twin. None of them check bounds, so start plus the
    /// field width must lie inside data.
    /// </summary>
    public class ByteConverter
    {

        /// <summary>
        /// (b & 0xF0) >> 4
        /// </summary>
        public static byte GetLeftHalfByte(byte b)
        {
            // Upper nibble: 0xA7 gives 0x0A.
            return (byte)((b & 0xF0) >> 4);
        }

        /// <summary>
        /// b & 0x0F
        /// </summary>
        public static byte GetRightHalfByte(byte b)
        {
            // Lower nibble: 0xA7 gives 0x07.
            return (byte)(b & 0x0F);
        }

        /// <summary>
        /// Получение значения ushort с учетом Little Endian
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static ushort GetUshortFromLI(byte[] data, int start)
        {
            // Bytes {0x34, 0x12} give 0x1234.
            return (ushort)(data[start] | (ushort)(data[start + 1] << 8));
        }

        /// <summary>
        /// Получение значения ushort с учетом Little Endian
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static ushort GetUshortFromLI(buffer data, int start)
        {
            return (ushort)(data[start] | (ushort)(data[start + 1] << 8));
        }

        ////-------------------------------------------------------- Float
        public static Single GetFloatFromLI(byte[] data, int start)
        {
            // BitConverter follows the host byte order, so this matches "LI" only on a
            // little-endian machine such as x86 Windows.
            return BitConverter.ToSingle(data, start);
        }
        public static Single GetFloatFromLI(buffer data, int start)
        {
            // The bytes are copied into a fresh array because BitConverter accepts only byte[].
            byte[] bytearray = new byte[4];
            bytearray[0] = data[start];
            bytearray[1] = data[start + 1];
            bytearray[2] = data[start + 2];
            bytearray[3] = data[start + 3];

            return BitConverter.ToSingle(bytearray, 0);
        }

        /// <summary>
        /// The four bytes are reversed into a temporary array so a big-endian float can be passed
        /// to the little-endian BitConverter. For example {0x3F,0x80,0,0} gives 1.0f.
        /// </summary>
        public static Single GetFloatFromBI(byte[] data, int start)
        {
            byte[] bytearray = new byte[4];
            bytearray[0] = data[start + 3];
            bytearray[1] = data[start + 3 - 1];
            bytearray[2] = data[start + 3 - 2];
            bytearray[3] = data[start + 3 - 3];

            return BitConverter.ToSingle(bytearray, 0);
        }

        public static Single GetFloatFromBI(buffer data, int start)
        {
            byte[] bytearray = new byte[4];
            bytearray[0] = data[start + 3];
            bytearray[1] = data[start + 3 - 1];
            bytearray[2] = data[start + 3 - 2];
            bytearray[3] = data[start + 3 - 3];

            return BitConverter.ToSingle(bytearray, 0);
        }

        //-------------------------------------------------------- Double
        public static double GetDoubleFromLI(byte[] data, int start)
        {
            // As with the float version, this relies on the host being little-endian.
            return BitConverter.ToDouble(data, start);
        }
        public static double GetDoubleFromLI(buffer data, int start)
        {
            byte[] bytearray = new byte[8];
            bytearray[0] = data[start];
            bytearray[1] = data[start + 1];
            bytearray[2] = data[start + 2];
            bytearray[3] = data[start + 3];
            bytearray[4] = data[start + 4];
            bytearray[5] = data[start + 5];
            bytearray[6] = data[start + 6];
            bytearray[7] = data[start + 7];

            return BitConverter.ToDouble(bytearray, 0);
        }

        public static double GetDoubleFromBI(byte[] data, int start)
        {
            // Eight bytes are reversed so that data[start+7] becomes the least significant byte.
            byte[] bytearray = new byte[8];
            bytearray[0] = data[start + 7];
            bytearray[1] = data[start + 7 - 1];
            bytearray[2] = data[start + 7 - 2];
            bytearray[3] = data[start + 7 - 3];
            bytearray[4] = data[start + 7 - 4];
            bytearray[5] = data[start + 7 - 5];
            bytearray[6] = data[start + 7 - 6];
            bytearray[7] = data[start + 7 - 7];

            return BitConverter.ToDouble(bytearray, 0);
        }

        public static double GetDoubleFromBI(buffer data, int start)
        {
            byte[] bytearray = new byte[8];
            bytearray[0] = data[start + 7];
            bytearray[1] = data[start + 7 - 1];
            bytearray[2] = data[start + 7 - 2];
            bytearray[3] = data[start + 7 - 3];
            bytearray[4] = data[start + 7 - 4];
            bytearray[5] = data[start + 7 - 5];
            bytearray[6] = data[start + 7 - 6];
            bytearray[7] = data[start + 7 - 7];

            return BitConverter.ToDouble(bytearray, 0);
        }

        public static short GetShortFromBI(byte[] data, int start)
        {
            // The high byte is shifted into the top half. Casting to short lets 0xFF,0xFF wrap to
            // -1.
            return (short)(((short)data[start] << 8) + data[start + 1]);
        }
        public static short GetShortFromBI(buffer data, int start)
        {
            return (short)(((short)data[start] << 8) + data[start + 1]);
        }
        public static short GetShortFromLI(byte[] data, int start)
        {
            // Bytes {0xFE, 0xFF} give -2 once the sum is cast to short.
            return (short)(data[start] + ((short)data[start + 1] << 8));
        }
        public static short GetShortFromLI(buffer data, int start)
        {
            return (short)(data[start] + ((short)data[start + 1] << 8));
        }
        public static ushort GetUshortFromBI(byte[] data, int start)
        {
            return (ushort)(((ushort)data[start] << 8) + data[start + 1]);
        }
        public static ushort GetUshortFromBI(buffer data, int start)
        {
            return (ushort)(((ushort)data[start] << 8) + data[start + 1]);
        }
        public static uint GetUintFromLI(byte[] data, int start)
        {
            // The first byte is the lowest. Bytes {1,0,0,0} give 1.
            return data[start] + ((uint)data[start + 1] << 8) + ((uint)data[start + 2] << 16) + ((uint)data[start + 3] << 24);
        }

        /// <summary>
        /// Получение значения uint с учетом Little Endian
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static uint GetUintFromLI(buffer data, int start)
        {
            return data[start] + ((uint)data[start + 1] << 8) + ((uint)data[start + 2] << 16) + ((uint)data[start + 3] << 24);
        }
        public static uint GetUintFromBI(byte[] data, int start)
        {
            // The first byte is the highest. Bytes {0,0,1,0} give 256.
            return ((uint)data[start] << 24) + ((uint)data[start + 1] << 16) + ((uint)data[start + 2] << 8) + data[start + 3];
        }
        /// <summary>
        /// Получение значения uint с учетом Big Indian
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static uint GetUintFromBI(buffer data, int start)
        {
            return ((uint)data[start] << 24) + ((uint)data[start + 1] << 16) + ((uint)data[start + 2] << 8) + data[start + 3];
        }
        public static int GetIntFromLI(byte[] data, int start)
        {
            // The arithmetic is done in int, so a top byte of 0x80 or above shifts into the sign
            // bit and gives a negative result. For example {0,0,0,0x80} gives int.MinValue.
            return data[start] + (data[start + 1] << 8) + (data[start + 2] << 16) + (data[start + 3] << 24);
        }

        /// <summary>
        /// Получение значения int с учетом Little Endian
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static int GetIntFromLI(buffer data, int start)
        {
            return data[start] + (data[start + 1] << 8) + (data[start + 2] << 16) + (data[start + 3] << 24);
        }
        public static int GetIntFromBI(byte[] data, int start)
        {
            // A first byte of 0x80 or above gives a negative value in the same way.
            return (data[start] << 24) + (data[start + 1] << 16) + (data[start + 2] << 8) + data[start + 3];
        }
        /// <summary>
        /// Получение значения int с учетом Big Indian
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static int GetIntFromBI(buffer data, int start)
        {
            return (data[start] << 24) + (data[start + 1] << 16) + (data[start + 2] << 8) + data[start + 3];
        }
        public static ulong GetUlongFromBI(byte[] data, int start)
        {
            // Each byte is widened to ulong before shifting, so shifts of 32 and more keep their
            // bits.
            return ((ulong)data[start] << 56) + ((ulong)data[start + 1] << 48) + ((ulong)data[start + 2] << 40) + ((ulong)data[start + 3] << 32) + ((ulong)data[start + 4] << 24) +
                   ((ulong)data[start + 5] << 16) + ((ulong)data[start + 6] << 8) + (data[start + 7]);
        }
        /// <summary>
        /// Получение значения ulong с учетом Big Indian
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static ulong GetUlongFromBI(buffer data, int start)
        {
            return ((ulong)data[start] << 56) + ((ulong)data[start + 1] << 48) + ((ulong)data[start + 2] << 40) + ((ulong)data[start + 3] << 32) + ((ulong)data[start + 4] << 24) +
                   ((ulong)data[start + 5] << 16) + ((ulong)data[start + 6] << 8) + (data[start + 7]);
        }
        public static ulong GetUlongFromLI(byte[] data, int start)
        {
            return (ulong)(data[start]) + ((ulong)data[start + 1] << 8) + ((ulong)data[start + 2] << 16) + ((ulong)data[start + 3] << 24) + ((ulong)data[start + 4] << 32) +
                   ((ulong)data[start + 5] << 40) + ((ulong)data[start + 6] << 48) + ((ulong)data[start + 7] << 56);
        }

        /// <summary>
        ///  Получение значения ulong с учетом Little Endian
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static ulong GetUlongFromLI(buffer data, int start)
        {
            return (ulong)(data[start]) + ((ulong)data[start + 1] << 8) + ((ulong)data[start + 2] << 16) + ((ulong)data[start + 3] << 24) + ((ulong)data[start + 4] << 32) +
                   ((ulong)data[start + 5] << 40) + ((ulong)data[start + 6] << 48) + ((ulong)data[start + 7] << 56);
        }
        public static long GetLongFromBI(byte[] data, int start)
        {
            // Every byte except the last is cast to long before shifting, so the sign comes only
            // from data[start].
            return ((long)data[start] << 56) + ((long)data[start + 1] << 48) + ((long)data[start + 2] << 40) + ((long)data[start + 3] << 32) + ((long)data[start + 4] << 24) +
                   ((long)data[start + 5] << 16) + ((long)data[start + 6] << 8) + (data[start + 7]);
        }
        /// <summary>
        /// Получение значения long с учетом Big Indian
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static long GetLongFromBI(buffer data, int start)
        {
            return ((long)data[start] << 56) + ((long)data[start + 1] << 48) + ((long)data[start + 2] << 40) + ((long)data[start + 3] << 32) + ((long)data[start + 4] << 24) +
                   ((long)data[start + 5] << 16) + ((long)data[start + 6] << 8) + (data[start + 7]);
        }
        public static long GetLongFromLI(byte[] data, int start)
        {
            return (long)(data[start]) + ((long)data[start + 1] << 8) + ((long)data[start + 2] << 16) + ((long)data[start + 3] << 24) + ((long)data[start + 4] << 32) +
                   ((long)data[start + 5] << 40) + ((long)data[start + 6] << 48) + ((long)data[start + 7] << 56);
        }

        /// <summary>
        ///  Получение значения long с учетом Little Endian
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static long GetLongFromLI(buffer data, int start)
        {
            return (long)(data[start]) + ((long)data[start + 1] << 8) + ((long)data[start + 2] << 16) + ((long)data[start + 3] << 24) + ((long)data[start + 4] << 32) +
                   ((long)data[start + 5] << 40) + ((long)data[start + 6] << 48) + ((long)data[start + 7] << 56);
        }

        /// <summary>
        ///  Извлечь бит из байта
        /// </summary>
        /// <param name="b"></param>
        /// <param name="number">номер бита</param>
        /// <returns></returns>
        public static byte GetBit(byte b, int number)
        {
            // A bit number outside 0..7 yields 0 rather than throwing an exception.
            if (number > 7 || number < 0)
            {
                return 0x00;
            }
            return (byte)((b >> number) & 1);
        }
        public static byte GetBit(uint b, int number)
        {
            if (number > 31 || number < 0)
            {
                return 0x00;
            }
            return (byte)((b >> number) & 1);
        }
        public static uint SetBit(uint num, int bitPosition, bool value)
        {
            // An out-of-range position returns num unchanged.
            if (bitPosition > 31 || bitPosition < 0)
                return num;

            if (value)
                num |= (uint)(1 << bitPosition);
            else
                num &= ~(uint)(1 << bitPosition);
            return num;
        }
        public static byte GetBit(int b, int number)
        {
            // A negative int is reinterpreted bit-for-bit, so bit 31 is its sign.
            return GetBit((uint)b, number);
        }
        public static byte GetBit(ulong b, int number)
        {
            if (number > 63 || number < 0)
            {
                return 0x00;
            }
            return (byte)((b >> number) & 1);
        }
        public static byte GetBit(long b, int number)
        {
            return GetBit((ulong)b, number);
        }

        /// <summary>
        /// Получить часть бит числа number начиная с bit позиции start длиной length.
        /// </summary>
        /// <param name="number">Число</param>
        /// <param name="start">Начальная позиция</param>
        /// <param name="length">Длина</param>
        /// <returns></returns>
        public static int GetPartUInt(uint number, int start, int length)
        {
            // A zero length or a window past bit 31 gives 0. A negative length is not rejected
            // here.
            if (start < 0 || length == 0 || (start + length) > 32)
            {
                return 0;
            }
            // The mask is built from the top so that length 32 keeps all bits. With start 4 and
            // length 4, 0xAB gives 0xA.
            return (int)((number >> start) & (uint.MaxValue >> (32 - length)));
        }

        /// <summary>
        /// Получить часть бит числа number начиная с bit позиции start длиной length.
        /// </summary>
        /// <param name="number">Число</param>
        /// <param name="start">Начальная позиция</param>
        /// <param name="length">Длина</param>
        /// <returns></returns>
        public static int GetPartInt(int number, int start, int length)
        {
            return GetPartUInt((uint)number, start, length);
        }

        /// <summary>
        /// Получить часть бит числа number начиная с bit позиции start длиной length.
        /// </summary>
        /// <param name="number">Число</param>
        /// <param name="start">Начальная позиция</param>
        /// <param name="length">Длина</param>
        /// <returns></returns>
        public static short GetPartShort(short number, int start, int length)
        {
            return GetPartUShort((ushort)number, start, length);
        }

        /// <summary>
        /// Вернуть часть бит числа number начиная с bit позиции start длиной length.
        /// Значения разсматриваются как беззнаковые.
        /// </summary>
        /// <param name="number">Число</param>
        /// <param name="start">Начальная позиция</param>
        /// <param name="length">Длина</param>
        /// <returns></returns>
        public static short GetPartUShort(ushort number, int start, int length)
        {
            if (start < 0 || length == 0 || (start + length) > 16)
            {
                return 0;
            }
            // The result fits a short because the field is at most 16 bits wide. A full 16-bit
            // field with its top bit set wraps to a negative value.
            return (short)((number >> start) & ((1 << length) - 1));
        }

        /// <summary>
        /// Вернуть часть бит числа number начиная с bit позиции start длиной length.
        /// </summary>
        /// <param name="number">Число</param>
        /// <param name="start">Начальная позиция</param>
        /// <param name="length">Длина</param>
        /// <returns></returns>
        public static long GetPartLong(long number, int start, int length)
        {
            return GetPartULong((ulong)number, start, length);
        }

        /// <summary>
        /// Вернуть часть бит числа number начиная с bit позиции start длиной length.
        /// Значения разсматриваются как беззнаковые.
        /// </summary>
        /// <param name="number">Число</param>
        /// <param name="start">Начальная позиция</param>
        /// <param name="length">Длина</param>
        /// <returns></returns>
        public static long GetPartULong(ulong number, int start, int length)
        {
            // This method uses the same zero-on-bad-window rule as the 32-bit version, over 64
            // bits.
            if (start < 0 || length == 0 || (start + length) > 64)
            {
                return 0;
            }
            // The mask is built from the top so that length 64 keeps all bits.
            return (long)((number >> start) & (ulong.MaxValue >> (64 - length)));
        }

        /// <summary>
        /// Получить часть бит числа number начиная с bit позиции start длиной length.
        /// </summary>
        /// <param name="number">Число</param>
        /// <param name="start">Начальная позиция</param>
        /// <param name="length">Длина</param>
        /// <returns></returns>
        public static byte GetPartByte(byte number, int start, int length)
        {
            if (start < 0 || length == 0 || (start + length) > 8)
            {
                return 0;
            }
            // With start 1 and length 3, 0b1110 gives 0b111, which is 7.
            return (byte)((number >> start) & ((1 << length) - 1));
        }

        /// <summary>
        /// Получение значения из байтового массива как десятичного BCD
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static long GetBcdFromBI(byte[] data, int start, int count)
        {
            // Each byte's two hex digits are read as decimal digits. {0x12,0x34} gives 1234. Any
            // failure, such as a nibble of A to F, an empty count or bad bounds, returns 0.
            try
            {
                string s = string.Empty;
                for (int i = 0; i < count; i++)
                {
                    s += data[start + i].ToString("X2");
                }
                // Convert.ToInt64 parses the concatenated text as a decimal number.
                return Convert.ToInt64(s);
            }
            catch { return 0; }
        }
        /// <summary>
        /// Получение значения из байтового массива как десятичного BCD с учетом little endian
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static long GetBcdFromLI(byte[] data, int start, int count)
        {
            try
            {
                string s = string.Empty;
                // Bytes are taken from last to first, so {0x34,0x12} gives 1234.
                for (int i = count - 1; i >= 0; i--)
                {
                    s += data[start + i].ToString("X2");
                }
                return Convert.ToInt64(s);
            }
            catch { return 0; }
        }

        /// <summary>
        /// Конвертирование из hex строки в байтовый массив
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] ConvertToByteArray(string value)
        {
            // This accepts an optional "0x" prefix. An odd digit count is treated as having a
            // leading zero, so "ABC" becomes {0x0A, 0xBC}. An empty string or a bare "0x" gives an
            // empty array.
            byte[] byteArray = null;
            int stringLength = value.Length;
            int characterIndex = (value.StartsWith("0x", StringComparison.Ordinal)) ? 2 : 0;     //  Does the string define leading HEX indicator '0x'. Adjust starting index accordingly.               
            int numberOfCharacters = stringLength - characterIndex;

            bool addLeadingZero = false;
            if (0 != (numberOfCharacters % 2))
            {
                addLeadingZero = true;
                numberOfCharacters++;  // Leading '0' added.
            }

            byteArray = new byte[numberOfCharacters / 2];   // Allocate byte array based on number of characters in string.

            int index = 0;
            if (addLeadingZero)
            {
                // The lone first digit fills a whole byte as its low nibble.
                byteArray[index++] = FromCharacterToByte(value[characterIndex], characterIndex);
                characterIndex += 1;
            }

            for (int i = characterIndex; i < value.Length; i += 2)
            {
                // The upper digit is shifted left by 4 and then OR-ed with the lower digit.
                byte upper = FromCharacterToByte(value[i], i, 4);
                byte lower = FromCharacterToByte(value[i + 1], i + 1);

                byteArray[index++] = (byte)(upper | lower);
            }

            return byteArray;
        }

        /// <summary>
        /// Конвертирование симола hex строки в байт
        /// </summary>
        /// <param name="character">Символ</param>
        /// <param name="index">(только для ошибки) позиция символа hex строке</param>
        /// <param name="shift">Смещение</param>
        /// <returns></returns>
        private static byte FromCharacterToByte(char character, int index, int shift = 0)
        {
            // Letters A to F and a to f become 10 to 15, digits 0 to 9 stay as they are. Anything
            // else throws an exception.
            byte value = (byte)character;
            if (((0x40 < value) && (0x47 > value)) || ((0x60 < value) && (0x67 > value)))
            {
                if (0x40 == (0x40 & value))
                {
                    if (0x20 == (0x20 & value))
                        value = (byte)(((value + 10) - 0x61) << shift);
                    else
                        value = (byte)(((value + 10) - 0x41) << shift);
                }
            }
            else if ((0x2F < value) && (0x3A > value))
                value = (byte)((value - 0x30) << shift);
            else
                throw new InvalidOperationException(String.Format("Character '{0}' at index '{1}' is not valid alphanumeric character.", character, index));

            return value;
        }

        /// <summary>
        /// Получение строки ascii из массива байт
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static string GetStringAscii(byte[] data, int start, int count)
        {
            // Encoding.ASCII turns bytes above 0x7F into '?'.
            return Encoding.ASCII.GetString(data, start, count);
        }
        public static string GetStringAscii(buffer data, int start, int count)
        {
            StringBuilder s = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                // Each byte is mapped straight to the char of the same code, so bytes above 0x7F
                // become Latin-1 characters rather than '?'.
                s.Append(Convert.ToChar(data[start + i]));
            }
            return s.ToString();
        }

        /// <summary>
        /// Hex представление байтового массива data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetHexString(byte[] data)
        {
            return GetHexString(data, 0, data.Length);
        }

        /// <summary>
        /// Hex представление байтового массива data с указанной позиции и заданной длины
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string GetHexString(byte[] data, int startIndex, int length)
        {
            // The dashes from BitConverter are removed. {0x0A,0xFF} gives "0AFF".
            return BitConverter.ToString(data, startIndex, length).Replace("-", string.Empty);
        }
    }
}
