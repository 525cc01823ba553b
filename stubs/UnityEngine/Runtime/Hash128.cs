// Stand-in for the Unity engine (UnityEngine): Hash128, a 128-bit hash value (asset keys); all-zero is invalid.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    [Serializable]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
    public struct Hash128 : IComparable, IComparable<Hash128>, IEquatable<Hash128>
    {
        [SerializeField] private ulong u64_0;
        [SerializeField] private ulong u64_1;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
        {
            u64_0 = ((ulong)u32_1 << 32) | u32_0;
            u64_1 = ((ulong)u32_3 << 32) | u32_2;
        }

        public Hash128(ulong u64_0, ulong u64_1)
        {
            this.u64_0 = u64_0;
            this.u64_1 = u64_1;
        }

        public bool isValid { get { return u64_0 != 0 || u64_1 != 0; } }

        public static Hash128 Compute(string data)
        {
            // The hash is the MD5 of the UTF-8 bytes, so the values differ from Unity's own
            // Hash128.Compute, which uses a different hash function.
            using (MD5 md5 = MD5.Create())
            {
                byte[] h = md5.ComputeHash(Encoding.UTF8.GetBytes(data ?? ""));
                return new Hash128(BitConverter.ToUInt64(h, 0), BitConverter.ToUInt64(h, 8));
            }
        }

        /// <summary>Parses the 32 hex digits that ToString writes (shorter strings are padded with zeros).</summary>
        public static Hash128 Parse(string hashString)
        {
            string s = (hashString ?? "").Trim();
            if (s.Length > 32) s = s.Substring(0, 32);
            s = s.PadRight(32, '0');
            byte[] bytes = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                byte b;
                if (!byte.TryParse(s.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b)) b = 0;
                bytes[i] = b;
            }
            return new Hash128(BitConverter.ToUInt64(bytes, 0), BitConverter.ToUInt64(bytes, 8));
        }

        public override string ToString()
        {
            byte[] bytes = new byte[16];
            Array.Copy(BitConverter.GetBytes(u64_0), 0, bytes, 0, 8);
            Array.Copy(BitConverter.GetBytes(u64_1), 0, bytes, 8, 8);
            StringBuilder sb = new StringBuilder(32);
            foreach (byte b in bytes) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        public int CompareTo(Hash128 rhs)
        {
            int c = u64_0.CompareTo(rhs.u64_0);
            return c != 0 ? c : u64_1.CompareTo(rhs.u64_1);
        }

        public int CompareTo(object obj)
        {
            if (!(obj is Hash128)) return 1;
            return CompareTo((Hash128)obj);
        }

        public bool Equals(Hash128 obj) { return u64_0 == obj.u64_0 && u64_1 == obj.u64_1; }
        public override bool Equals(object obj) { return obj is Hash128 && Equals((Hash128)obj); }
        public override int GetHashCode() { return u64_0.GetHashCode() ^ (u64_1.GetHashCode() * 31); }

        public static bool operator ==(Hash128 hash1, Hash128 hash2) { return hash1.Equals(hash2); }
        public static bool operator !=(Hash128 hash1, Hash128 hash2) { return !hash1.Equals(hash2); }
        public static bool operator <(Hash128 x, Hash128 y) { return x.CompareTo(y) < 0; }
        public static bool operator >(Hash128 x, Hash128 y) { return x.CompareTo(y) > 0; }
    }
}
