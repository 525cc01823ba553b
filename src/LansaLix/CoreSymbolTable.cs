using System;
using System.Collections.Generic;

namespace LansaLix
{
    /// <summary>
    /// Maps stored symbol numbers to the members of an enum. A member's symbol is the CRC of its
    /// name (CoreCRC), so stored values stay valid when members are reordered or renumbered.
    /// </summary>
    public class CoreSymbolTable<T> where T : struct, Enum
    {
        private readonly Dictionary<uint, T> _symbols = new Dictionary<uint, T>();

        public CoreSymbolTable()
        {
            foreach (T value in (T[])Enum.GetValues(typeof(T)))
            {
                uint symbol = CoreCRC.GenerateCRC(value.ToString());
                if (!_symbols.ContainsKey(symbol))
                {
                    _symbols.Add(symbol, value);
                }
            }
        }

        /// <summary>
        /// Looks the symbol up; when it is unknown, value is set to defaultValue and false
        /// returned.
        /// </summary>
        public bool TryGetValue(uint symbol, out T value, T defaultValue)
        {
            if (_symbols.TryGetValue(symbol, out value))
            {
                return true;
            }
            value = defaultValue;
            return false;
        }
    }
}
