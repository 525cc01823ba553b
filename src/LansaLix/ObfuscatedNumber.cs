using System;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// A number that is never held in memory as itself: its bits are kept XORed with a key of its
    /// own, and the key changes every time the value is written. Both halves are serialized, so a
    /// save file does not show the plain number either.
    /// </summary>
    [Serializable]
    public class ObfuscatedNumber
    {
        [ThreadStatic]
        private static System.Random _keys;

        [SerializeField]
        private long obfuscated;
        [SerializeField]
        private long key;

        public ObfuscatedNumber()
            : this(0.0)
        {
        }

        public ObfuscatedNumber(double value)
        {
            Value = value;
        }

        public double Value
        {
            get { return BitConverter.Int64BitsToDouble(obfuscated ^ key); }
            set
            {
                key = NewKey();
                obfuscated = BitConverter.DoubleToInt64Bits(value) ^ key;
            }
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        private static long NewKey()
        {
            if (_keys == null)
            {
                _keys = new System.Random();
            }
            long high = _keys.Next();
            long low = _keys.Next();
            return (high << 32) ^ low ^ ((long)_keys.Next() << 16);
        }
    }
}
