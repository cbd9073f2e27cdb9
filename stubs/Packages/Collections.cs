// Stand-in for Unity.Collections: a string of at most 125 UTF-8 bytes held by value.
using System;
using System.Text;

namespace Unity.Collections
{
    public struct FixedString128Bytes : IEquatable<FixedString128Bytes>
    {
        public const int UTF8MaxLengthInBytes = 125;
        readonly string m_Value;

        public FixedString128Bytes(string value)
        {
            if (Encoding.UTF8.GetByteCount(value ?? "") > UTF8MaxLengthInBytes)
                throw new ArgumentException($"'{value}' does not fit in {UTF8MaxLengthInBytes} bytes");
            m_Value = value;
        }

        public static implicit operator FixedString128Bytes(string value) => new(value);
        public static bool operator ==(FixedString128Bytes a, FixedString128Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString128Bytes a, FixedString128Bytes b) => !a.Equals(b);
        public bool Equals(FixedString128Bytes other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is FixedString128Bytes other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString() => m_Value ?? "";
    }
}
