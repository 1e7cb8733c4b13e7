// Stand-in for the Unity engine's Hash128.
using System;
using System.Text;

namespace UnityEngine
{
    public struct Hash128 : IEquatable<Hash128>
    {
        private ulong u64_0;
        private ulong u64_1;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
        {
            u64_0 = ((ulong)u32_1 << 32) | u32_0;
            u64_1 = ((ulong)u32_3 << 32) | u32_2;
        }

        // Hex of the 16 bytes in memory (little-endian) order, as Unity prints it.
        public override string ToString()
        {
            var sb = new StringBuilder(32);
            for (int i = 0; i < 8; i++) sb.Append(((byte)(u64_0 >> (8 * i))).ToString("x2"));
            for (int i = 0; i < 8; i++) sb.Append(((byte)(u64_1 >> (8 * i))).ToString("x2"));
            return sb.ToString();
        }

        public static Hash128 Parse(string hashString)
        {
            var h = new Hash128();
            if (hashString == null) return h;
            for (int i = 0; i < 16 && 2 * i + 1 < hashString.Length; i++)
            {
                int hi = HexValue(hashString[2 * i]), lo = HexValue(hashString[2 * i + 1]);
                if (hi < 0 || lo < 0) break;
                ulong b = (ulong)((hi << 4) | lo);
                if (i < 8) h.u64_0 |= b << (8 * i);
                else h.u64_1 |= b << (8 * (i - 8));
            }
            return h;
        }

        private static int HexValue(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            return -1;
        }

        public static bool operator ==(Hash128 a, Hash128 b) => a.u64_0 == b.u64_0 && a.u64_1 == b.u64_1;
        public static bool operator !=(Hash128 a, Hash128 b) => !(a == b);

        public bool Equals(Hash128 other) => this == other;
        public override bool Equals(object obj) => obj is Hash128 h && this == h;
        public override int GetHashCode() => u64_0.GetHashCode() ^ u64_1.GetHashCode();
    }
}
