// Stand-in for the TinyMTCS port of TinyMT32 (not here): the Tiny Mersenne Twister (Saito & Matsumoto), 32-bit, written from the published algorithm.
namespace TinyMTCS
{
    public class TinyMT32
    {
        private const int SH0 = 1;
        private const int SH1 = 10;
        private const int SH8 = 8;
        private const uint MASK = 0x7fffffffu;
        private const int MIN_LOOP = 8;
        private const int PRE_LOOP = 8;

        private readonly uint[] status = new uint[4];
        private readonly uint mat1;
        private readonly uint mat2;
        private readonly uint tmat;

        public TinyMT32(uint seed, uint mat1, uint mat2, uint tmat)
        {
            this.mat1 = mat1;
            this.mat2 = mat2;
            this.tmat = tmat;

            status[0] = seed;
            status[1] = mat1;
            status[2] = mat2;
            status[3] = tmat;
            for (uint i = 1; i < MIN_LOOP; i++)
            {
                uint prev = status[(i - 1) & 3];
                status[i & 3] ^= i + 1812433253u * (prev ^ (prev >> 30));
            }
            PeriodCertification();
            for (int i = 0; i < PRE_LOOP; i++)
                NextState();
        }

        // 32 random bits.
        public uint GetRandInt()
        {
            NextState();
            return Temper();
        }

        // [0, 1) with 32-bit resolution.
        public double GetRandDouble()
        {
            return GetRandInt() * (1.0 / 4294967296.0);
        }

        public void GetRandBytes(byte[] buffer, int offset, int count)
        {
            int end = offset + count;
            while (offset < end)
            {
                uint r = GetRandInt();
                for (int b = 0; b < 4 && offset < end; b++)
                {
                    buffer[offset++] = (byte)r;
                    r >>= 8;
                }
            }
        }

        private void PeriodCertification()
        {
            if ((status[0] & MASK) == 0 && status[1] == 0 && status[2] == 0 && status[3] == 0)
            {
                status[0] = 'T';
                status[1] = 'I';
                status[2] = 'N';
                status[3] = 'Y';
            }
        }

        private void NextState()
        {
            uint y = status[3];
            uint x = (status[0] & MASK) ^ status[1] ^ status[2];
            x ^= x << SH0;
            y ^= (y >> SH0) ^ x;
            status[0] = status[1];
            status[1] = status[2];
            status[2] = x ^ (y << SH1);
            status[3] = y;
            uint m = (uint)-(int)(y & 1);
            status[1] ^= m & mat1;
            status[2] ^= m & mat2;
        }

        private uint Temper()
        {
            uint t0 = status[3];
            uint t1 = status[0] + (status[2] >> SH8);
            t0 ^= t1;
            t0 ^= (uint)-(int)(t1 & 1) & tmat;
            return t0;
        }
    }
}
