// Stand-in for the A* Pathfinding Project's Pathfinding.Util.Guid: a 128-bit random id.
using System;

namespace Pathfinding.Util
{
    public struct Guid : IEquatable<Guid>
    {
        private readonly ulong _a;
        private readonly ulong _b;

        public static readonly Guid zero = default;

        public Guid(byte[] bytes)
        {
            _a = BitConverter.ToUInt64(bytes, 0);
            _b = BitConverter.ToUInt64(bytes, 8);
        }

        public static Guid NewGuid() => new Guid(System.Guid.NewGuid().ToByteArray());

        public bool Equals(Guid other) => _a == other._a && _b == other._b;

        public override bool Equals(object obj) => obj is Guid other && Equals(other);

        public override int GetHashCode()
        {
            var x = _a ^ _b;
            return (int)(x >> 32) ^ (int)x;
        }

        public static bool operator ==(Guid lhs, Guid rhs) => lhs.Equals(rhs);

        public static bool operator !=(Guid lhs, Guid rhs) => !lhs.Equals(rhs);

        public override string ToString() => _a.ToString("x16") + _b.ToString("x16");
    }
}
