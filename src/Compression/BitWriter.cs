/*
 * Packs values of any bit width into a byte stream, most significant bit first. Pending bits sit
 * left-aligned in a 32-bit buffer, and each WriteBits call first emits every complete pending
 * byte, then appends the new bits. Finish must come last, because it writes any final partial
 * byte, padded with low zero bits.
 */
using System.IO;

namespace Compression
{
    internal class BitWriter
    {
        private uint bitBuffer;
        private int bitCount;
        private Stream stream;
        private int byteCount;
        public byte CurrentByte()
        {
            // Returns the 8 most recently written pending bits, right-aligned.
            return (byte)(this.bitBuffer >> 32 - this.bitCount & 255u);
        }

        public int GetBitCount()
        {
            return this.bitCount;
        }

        public int GetByteCount()
        {
            return this.byteCount;
        }

        public void Reset()
        {
            this.bitBuffer = 0u;
            this.bitCount = 0;
            this.byteCount = 0;
            this.stream.Seek(0L, SeekOrigin.Begin);
            this.stream.SetLength(0L);
        }

        public void WriteBits(int count, uint value)
        {
            int bits = this.bitCount;
            uint buffer = this.bitBuffer;
            while (bits >= 8)
            {
                this.stream.WriteByte((byte)(buffer >> 24 & 255u));
                buffer <<= 8;
                bits -= 8;
                this.byteCount++;
            }
            // The value must fit in count bits because it is ORed into the buffer; for example,
            // with 3 bits pending, WriteBits(6, v) shifts v left by 23 and leaves 9 bits pending.
            this.bitBuffer = (buffer | value << 32 - bits - count);
            this.bitCount = bits + count;
        }

        public void WriteByte(byte value)
        {
            this.WriteBits(8, value);
        }

        public void WriteUInt32(uint value)
        {
            this.WriteBits(8, value >> 24 & 255u);
            this.WriteBits(8, value >> 16 & 255u);
            this.WriteBits(8, value >> 8 & 255u);
            this.WriteBits(8, value & 255u);
        }

        public void Flush()
        {
            this.WriteBits(0, 0u);
        }

        public void Finish()
        {
            this.Flush();
            if (this.GetBitCount() > 0)
            {
                this.stream.WriteByte((byte)(this.bitBuffer >> 24 & 255u));
                this.byteCount++;
            }
        }
    }
}
