/*
 * Decrypts 16-byte blocks with a 44-word expanded key held in l_key. setKey must run first because
 * it fills l_key, and decrypt only reads it, so one keyed instance can decrypt many blocks.
 * decrypt loads four little-endian words, walks the subkeys backwards through twenty i_rnd calls
 * and stores four words back.
 */
using System;

namespace Tools
{
    internal class Rc6
    {
        public enum dir_flag : int { enc = 1, dec = 2, both = 3 };
        private UInt32[] l_key = new UInt32[44];

        /// <summary>
        /// Reads bytes index to index+3 as a little-endian word, so bytes 01 02 03 04 give
        /// 0x04030201, and decrementing index changes only the local copy.
        /// </summary>
        private UInt32 u4byte_in(byte[] aInput, int index)
        {
            UInt32 x = aInput[(int)(index + 3)];
            x = x << 8;

            x |= aInput[(int)(--index + 3)];
            x = x << 8;

            x |= aInput[(int)(--index + 3)];
            x = x << 8;

            x |= aInput[(int)(--index + 3)];
            return x;
        }

        private void u4byte_out(byte[] aOut, int index, UInt32 v)
        {
            aOut[index++] = (byte)v;
            v >>= 8;

            aOut[index++] = (byte)v;
            v >>= 8;

            aOut[index++] = (byte)v;
            v >>= 8;

            aOut[index++] = (byte)v;
            v >>= 8;
        }

        /// <summary>
        /// The count is masked to 0..31, and with 0 the 32-bit shift also masks to zero in C#, so x
        /// comes back unchanged.
        /// </summary>
        private UInt32 rotr(UInt32 x, UInt32 n)
        {
            return ((x >> (int)(n & 0x1f)) | ((x) << (32 - (int)(n & 0x1f))));
        }

        private UInt32 rotl(UInt32 x, UInt32 n)
        {
            return ((x << (int)(n & 0x1f)) | ((x) >> (32 - (int)(n & 0x1f))));
        }

        /// <summary>
        /// Undoes one round: e and f come from d and b as x(2x+1) rotated left by 5, then subkeys
        /// i+1 and i are subtracted from c and a before they are rotated back.
        /// </summary>
        private void i_rnd(UInt32 i, ref UInt32 a, UInt32 b, ref UInt32 c, UInt32 d)
        {
            UInt32 e = rotl(d * (2 * d + 1), 5);
            UInt32 f = rotl(b * (2 * b + 1), 5);
            c = (rotr(c - l_key[i + 1], f)) ^ e;
            a = (rotr(a - l_key[i], e)) ^ f;
        }

        public void setKey(byte[] in_key, uint key_len, dir_flag f)
        {
            UInt32[] key = new UInt32[8];

            l_key[0] = 0xB7E15163;
            for (int i = 1; i < 44; i++)
            {
                l_key[i] = l_key[i - 1] + 0x9E3779B9;
            }

            // key_len is in bits and must be a multiple of 32 no larger than 256, because key
            // holds only eight words.
            for (int i = 0; i < key_len / 32; i++)
            {
                key[i] = u4byte_in(in_key, 4 * i);
            }

            UInt32 u = key_len / 32 - 1;
            UInt32 A = 0;
            UInt32 C = A;
            UInt32 B = A;
            UInt32 E = A;
            UInt32 D = A;
            // The 132 steps sweep the 44 subkeys three times, while B and C wrap independently.
            for (int i = 0; i < 4 * 33; i++)
            {
                D = rotl(l_key[B] + D + E, 3);
                E = E + D;
                E = rotl(key[C] + E, E);
                l_key[B] = D;
                key[C] = E;
                B = B == 43 ? 0U : B + 1U;
                C = C == u ? 0U : C + 1U;
            }
        }

        public void decrypt(byte[] in_blk, byte[] out_blk)
        {
            UInt32 a, b, c;

            // All input is read before any output is written, so in_blk and out_blk may be the
            // same array.
            UInt32 d = u4byte_in(in_blk, (0 + 3 * 4));
            c = (u4byte_in(in_blk, (0 + 2 * 4)) - l_key[43]);
            b = u4byte_in(in_blk, 0 + 1 * 4);
            a = u4byte_in(in_blk, 0 + 0 * 4) - l_key[42];

            //  Round 20
            i_rnd(40, ref d, a, ref b, c);
            // Passing the registers in rotated order takes the place of swapping them between
            // steps.
            i_rnd(38, ref c, d, ref a, b);
            i_rnd(36, ref b, c, ref d, a);
            i_rnd(34, ref a, b, ref c, d);

            //  Round 16
            i_rnd(32, ref d, a, ref b, c);
            i_rnd(30, ref c, d, ref a, b);
            i_rnd(28, ref b, c, ref d, a);
            i_rnd(26, ref a, b, ref c, d);

            //  Round 12
            i_rnd(24, ref d, a, ref b, c);
            i_rnd(22, ref c, d, ref a, b);
            i_rnd(20, ref b, c, ref d, a);
            i_rnd(18, ref a, b, ref c, d);

            //  Round  8
            i_rnd(16, ref d, a, ref b, c);
            i_rnd(14, ref c, d, ref a, b);
            i_rnd(12, ref b, c, ref d, a);
            i_rnd(10, ref a, b, ref c, d);

            //  Round  4
            i_rnd(8, ref d, a, ref b, c);
            i_rnd(6, ref c, d, ref a, b);
            i_rnd(4, ref b, c, ref d, a);
            i_rnd(2, ref a, b, ref c, d);

            //  write output block
            u4byte_out(out_blk, 0 + 3 * 4, (d - l_key[1]));
            u4byte_out(out_blk, 0 + 2 * 4, (c));
            u4byte_out(out_blk, 0 + 1 * 4, (b - l_key[0]));
            u4byte_out(out_blk, 0 + 0 * 4, a);
        }
    }
}
