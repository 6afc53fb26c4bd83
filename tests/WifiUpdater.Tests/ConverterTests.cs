/*
 * Unit tests for the FortProtocols helpers. They cover SoftwareVersion parsing and the static
 * ByteConverter routines, which read numbers low-byte-first (LI) or high-byte-first (BI) from a
 * byte array or a buffer, pick out bits, nibbles and bit fields, and convert BCD, hex text and
 * ASCII. Each expected value is worked out by hand from the shared Data array or a small literal,
 * so a failing assert points to one conversion rule.
 */
using FortProtocols;
using System;
using Xunit;

namespace WifiUpdater.Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// Byte 0 is zero so that reads at offset 1 prove the offset is honoured, and the remaining
        /// eight distinct bytes make any byte-order mix-up show up in the result.
        /// </summary>
        private static readonly byte[] Data = { 0x00, 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0xDE, 0xF0 };

        [Fact]
        public void SoftwareVersionSplitsMainAndBeta()
        {
            // The text before 'b' becomes Main (2.01), the digits after it become Beta (5), and
            // the trailing " x" is ignored.
            var beta = new SoftwareVersion("2.01b5 x");
            Assert.Equal(2.01, beta.Main);
            Assert.Equal(5u, beta.Beta);

            var release = new SoftwareVersion("1.69");
            Assert.Equal(1.69, release.Main);
            Assert.Equal(0u, release.Beta);

            // Empty text must not throw; both parts fall back to zero.
            var empty = new SoftwareVersion("");
            Assert.Equal(0, empty.Main);
            Assert.Equal(0u, empty.Beta);
        }

        [Fact]
        public void NumbersReadLowAndHighByteFirstAlikeFromBothSources()
        {
            var buf = new buffer(Data);

            // From offset 1 the bytes are 0x12, 0x34: low-byte-first gives 0x3412 and
            // high-byte-first gives 0x1234.
            Assert.Equal((ushort)0x3412, ByteConverter.GetUshortFromLI(Data, 1));
            Assert.Equal((ushort)0x1234, ByteConverter.GetUshortFromBI(Data, 1));
            // At offset 5 the bytes are 0x9A, 0xBC; the top bit of the high byte is set, so both
            // signed results are negative.
            Assert.Equal(unchecked((short)0xBC9A), ByteConverter.GetShortFromLI(Data, 5));
            Assert.Equal(unchecked((short)0x9ABC), ByteConverter.GetShortFromBI(Data, 5));
            Assert.Equal(0x78563412u, ByteConverter.GetUintFromLI(Data, 1));
            Assert.Equal(0x12345678u, ByteConverter.GetUintFromBI(Data, 1));
            Assert.Equal(unchecked((int)0xF0DEBC9A), ByteConverter.GetIntFromLI(Data, 5));
            Assert.Equal(unchecked((int)0x9ABCDEF0), ByteConverter.GetIntFromBI(Data, 5));
            // An 8-byte read from offset 1 uses every byte up to the end of the nine-byte array.
            Assert.Equal(0xF0DEBC9A78563412UL, ByteConverter.GetUlongFromLI(Data, 1));
            Assert.Equal(0x123456789ABCDEF0UL, ByteConverter.GetUlongFromBI(Data, 1));
            Assert.Equal(unchecked((long)0xF0DEBC9A78563412UL), ByteConverter.GetLongFromLI(Data, 1));
            Assert.Equal(0x123456789ABCDEF0L, ByteConverter.GetLongFromBI(Data, 1));
            // The float and double cases check that the raw IEEE bytes are taken in the stated
            // order, using the encodings of 1.0.
            Assert.Equal(1.0f, ByteConverter.GetFloatFromBI(new byte[] { 0x3F, 0x80, 0, 0 }, 0));
            Assert.Equal(1.0f, ByteConverter.GetFloatFromLI(new byte[] { 0, 0, 0x80, 0x3F }, 0));
            Assert.Equal(1.0, ByteConverter.GetDoubleFromBI(new byte[] { 0x3F, 0xF0, 0, 0, 0, 0, 0, 0 }, 0));
            Assert.Equal(1.0, ByteConverter.GetDoubleFromLI(new byte[] { 0, 0, 0, 0, 0, 0, 0xF0, 0x3F }, 0));

            // The buffer overloads read the same values.
            Assert.Equal(ByteConverter.GetUshortFromLI(Data, 1), ByteConverter.GetUshortFromLI(buf, 1));
            Assert.Equal(ByteConverter.GetUshortFromBI(Data, 1), ByteConverter.GetUshortFromBI(buf, 1));
            Assert.Equal(ByteConverter.GetShortFromLI(Data, 1), ByteConverter.GetShortFromLI(buf, 1));
            Assert.Equal(ByteConverter.GetShortFromBI(Data, 1), ByteConverter.GetShortFromBI(buf, 1));
            Assert.Equal(ByteConverter.GetUintFromLI(Data, 1), ByteConverter.GetUintFromLI(buf, 1));
            Assert.Equal(ByteConverter.GetUintFromBI(Data, 1), ByteConverter.GetUintFromBI(buf, 1));
            Assert.Equal(ByteConverter.GetIntFromLI(Data, 1), ByteConverter.GetIntFromLI(buf, 1));
            Assert.Equal(ByteConverter.GetIntFromBI(Data, 1), ByteConverter.GetIntFromBI(buf, 1));
            Assert.Equal(ByteConverter.GetUlongFromLI(Data, 1), ByteConverter.GetUlongFromLI(buf, 1));
            Assert.Equal(ByteConverter.GetUlongFromBI(Data, 1), ByteConverter.GetUlongFromBI(buf, 1));
            Assert.Equal(ByteConverter.GetLongFromLI(Data, 1), ByteConverter.GetLongFromLI(buf, 1));
            Assert.Equal(ByteConverter.GetLongFromBI(Data, 1), ByteConverter.GetLongFromBI(buf, 1));
            // Offset 1 is used for every pair, so the buffer overloads must honour the offset
            // exactly as the array overloads do.
            Assert.Equal(ByteConverter.GetFloatFromLI(Data, 1), ByteConverter.GetFloatFromLI(buf, 1));
            Assert.Equal(ByteConverter.GetFloatFromBI(Data, 1), ByteConverter.GetFloatFromBI(buf, 1));
            Assert.Equal(ByteConverter.GetDoubleFromLI(Data, 1), ByteConverter.GetDoubleFromLI(buf, 1));
            Assert.Equal(ByteConverter.GetDoubleFromBI(Data, 1), ByteConverter.GetDoubleFromBI(buf, 1));
        }

        [Fact]
        public void BitsAndBitFields()
        {
            // For 0xA7 the high nibble is 0xA and the low nibble is 0x7.
            Assert.Equal(0x0A, ByteConverter.GetLeftHalfByte(0xA7));
            Assert.Equal(0x07, ByteConverter.GetRightHalfByte(0xA7));
            Assert.Equal(1, ByteConverter.GetBit((byte)0x80, 7));
            // Bit index 8 lies outside a byte and yields 0 rather than an exception.
            Assert.Equal(0, ByteConverter.GetBit((byte)0x80, 8));
            Assert.Equal(1, ByteConverter.GetBit(-1, 31));
            Assert.Equal(1, ByteConverter.GetBit(1L << 63, 63));
            Assert.Equal(0x80000001u, ByteConverter.SetBit(1, 31, true));
            Assert.Equal(0x1u, ByteConverter.SetBit(0x80000001, 31, false));
            // Setting bit 32 of a uint is out of range and leaves the value, 5, unchanged.
            Assert.Equal(5u, ByteConverter.SetBit(5, 32, true));

            // GetPartUInt(value, start, length): bits 4..7 of 0xAB are 0xA, while a field starting
            // at bit 30 covers only zero bits.
            Assert.Equal(0xA, ByteConverter.GetPartUInt(0xAB, 4, 4));
            Assert.Equal(0, ByteConverter.GetPartUInt(0xAB, 30, 4));
            // The field taken from -1 is not sign-extended: four set bits give 0xF.
            Assert.Equal(0xF, ByteConverter.GetPartInt(-1, 28, 4));
            Assert.Equal(unchecked((short)0x8001), ByteConverter.GetPartShort(unchecked((short)0x8001), 0, 16));
            Assert.Equal(0x3L, ByteConverter.GetPartLong(unchecked((long)0xC000000000000000UL), 62, 2));
            // Bits 1..3 of 0b1110 are 111, which is 7.
            Assert.Equal(7, ByteConverter.GetPartByte(0b1110, 1, 3));
        }

        [Fact]
        public void BcdHexAndAscii()
        {
            // Each nibble is one decimal digit, so 0x12 0x34 reads as 1234; the LI variant reads
            // the same digits from reversed bytes.
            Assert.Equal(1234, ByteConverter.GetBcdFromBI(new byte[] { 0x12, 0x34 }, 0, 2));
            Assert.Equal(1234, ByteConverter.GetBcdFromLI(new byte[] { 0x34, 0x12 }, 0, 2));
            // The nibble 0xA is not a decimal digit, and the whole result is 0.
            Assert.Equal(0, ByteConverter.GetBcdFromBI(new byte[] { 0x1A }, 0, 1));

            // An optional 0x prefix is accepted and letter case is ignored.
            Assert.Equal(new byte[] { 0x0A, 0xFF }, ByteConverter.ConvertToByteArray("0x0aFF"));
            // Odd-length text is read as if a leading zero were added, so "ABC" becomes 0x0A,
            // 0xBC.
            Assert.Equal(new byte[] { 0x0A, 0xBC }, ByteConverter.ConvertToByteArray("ABC"));
            Assert.Empty(ByteConverter.ConvertToByteArray("0x"));
            // A non-hex character such as 'G' raises InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => ByteConverter.ConvertToByteArray("0G"));
            // Output is uppercase with no separators; the three-argument form takes an offset and
            // a count.
            Assert.Equal("0AFF", ByteConverter.GetHexString(new byte[] { 0x0A, 0xFF }));
            Assert.Equal("FF", ByteConverter.GetHexString(new byte[] { 0x0A, 0xFF }, 1, 1));

            var text = new byte[] { 0x46, 0x4F, 0x52, 0x54, 0xE9 };
            // The array overload turns the byte above 0x7F into '?', while the buffer overload
            // keeps it as the character with that code.
            Assert.Equal("FORT?", ByteConverter.GetStringAscii(text, 0, 5));
            Assert.Equal("FORTé", ByteConverter.GetStringAscii(new buffer(text), 0, 5));
        }
    }
}
