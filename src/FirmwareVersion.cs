/*
 * Holds a two-part major.minor firmware version that compares, equals and hashes by value, so
 * versions work with the usual comparison operators.
 */
using System;

namespace AscentInstaller
{
    public class FirmwareVersion : IComparable<FirmwareVersion>
    {
        public int Major;
        public int Minor;

        public FirmwareVersion(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        public override string ToString()
        {
            // Minor 10 prints as 1.10, which still sorts after 1.9 because the parts compare as
            // integers, not text.
            return $"{Major}.{Minor}";
        }

        /// <summary>
        /// Orders by Major first and uses Minor only on a tie, so 2.0 sorts after 1.9; any version
        /// sorts after null.
        /// </summary>
        public int CompareTo(FirmwareVersion? other)
        {
            if (other is null)
            {
                return 1;
            }

            int majorCompare = Major.CompareTo(other.Major);
            return majorCompare != 0 ? majorCompare : Minor.CompareTo(other.Minor);
        }

        public override bool Equals(object? obj)
        {
            return obj is FirmwareVersion other && Major == other.Major && Minor == other.Minor;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Major, Minor);
        }

        public static bool operator ==(FirmwareVersion? a, FirmwareVersion? b)
        {
            // When a is null the result is whether b is also null, so two nulls are equal.
            return a?.Equals(b) ?? b is null;
        }

        public static bool operator !=(FirmwareVersion? a, FirmwareVersion? b)
        {
            return !(a == b);
        }

        public static bool operator <(FirmwareVersion a, FirmwareVersion b)
        {
            return a.CompareTo(b) < 0;
        }

        public static bool operator >(FirmwareVersion a, FirmwareVersion b)
        {
            return a.CompareTo(b) > 0;
        }

        public static bool operator <=(FirmwareVersion a, FirmwareVersion b)
        {
            return a.CompareTo(b) <= 0;
        }

        public static bool operator >=(FirmwareVersion a, FirmwareVersion b)
        {
            return a.CompareTo(b) >= 0;
        }
    }
}
