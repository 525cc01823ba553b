using System;

namespace LansaLix
{
    /// <summary>
    /// Names one input control. An ID is built either from an enum value (InputManager.Controls),
    /// whose numeric value becomes the ID, or from a string ("Horizontal"), whose CRC becomes the
    /// ID. Two IDs are equal when their values are equal and both come from the same enum type (or
    /// both from strings), so an ID can key dictionaries and sets.
    /// IDs are mutable so that CoreInput can pool them; an ID must not be changed while it keys a
    /// collection.
    /// </summary>
    public class MappingID : IEquatable<MappingID>
    {
        /// <summary>
        /// The numeric ID: the enum's value, or the CRC of the string.
        /// </summary>
        public uint m_value;

        /// <summary>
        /// The enum the ID was built from; null for string IDs.
        /// </summary>
        public Enum m_evalue;

        /// <summary>
        /// The string the ID was built from; null for enum IDs.
        /// </summary>
        public string m_name;

        public MappingID()
        {
        }

        public MappingID(string value)
        {
            Set(value);
        }

        public MappingID(Enum value)
        {
            Set(value);
        }

        public void Set(string value)
        {
            m_name = value;
            m_evalue = null;
            m_value = (uint)CoreCRC.GenerateCRC(value ?? string.Empty);
        }

        public void Set(Enum value)
        {
            m_name = null;
            m_evalue = value;
            // Negative enum values wrap around, so -1 keeps a distinct ID.
            m_value = value == null ? 0u : unchecked((uint)Convert.ToInt64(value));
        }

        public bool IsEnum()
        {
            return m_evalue != null;
        }

        public uint GetID()
        {
            return m_value;
        }

        public static implicit operator MappingID(Enum value)
        {
            return new MappingID(value);
        }

        public static explicit operator MappingID(string value)
        {
            return new MappingID(value);
        }

        public bool Equals(MappingID other)
        {
            if (ReferenceEquals(other, null)) {
                return false;
            }
            if (ReferenceEquals(this, other)) {
                return true;
            }
            return m_value == other.m_value && m_evalue?.GetType() == other.m_evalue?.GetType();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MappingID);
        }

        public override int GetHashCode()
        {
            return (int)m_value;
        }

        public static bool operator ==(MappingID a, MappingID b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(MappingID a, MappingID b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            if (m_evalue != null) {
                return m_evalue.ToString();
            }
            return m_name ?? m_value.ToString();
        }
    }
}
