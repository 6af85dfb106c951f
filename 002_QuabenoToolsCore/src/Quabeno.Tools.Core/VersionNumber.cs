/*
 * Represents a four-part version Major.Minor.Revision.Build. It can be parsed from dotted text,
 * given as numbers, or built with the build part derived from a timestamp. The comparison
 * operators, Equals and the non-generic CompareTo all route through the generic CompareTo, which
 * compares parts left to right, so ordering and equality agree. ToString produces the same dotted
 * form that the string constructor parses, and GetHashCode hashes that text.
 */
using System;

namespace Quabeno.Tools.Core
{
    public struct VersionNumber : IComparable, IComparable<VersionNumber>
    {
        public readonly int Major;
        public readonly int Minor;
        public readonly int Revision;
        public readonly long Build;

        public VersionNumber(string version)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            // Exactly four dot-separated parts are required, so "1.2.3" or "1.2.3.4.5" throws
            // FormatException. A non-numeric or out-of-range part makes Parse throw. Build is a
            // long so it can hold the 12-digit timestamp form below.
            var versionNumbers = version.Split('.');

            if (versionNumbers.Length != 4)
            {
                throw new FormatException(@"Product version has to be in format <major>.<minor>.<revision>.<build>");
            }

            this.Major = int.Parse(versionNumbers[0]);
            this.Minor = int.Parse(versionNumbers[1]);
            this.Revision = int.Parse(versionNumbers[2]);
            this.Build = long.Parse(versionNumbers[3]);
        }

        public VersionNumber(int major, int minor, int revision, long build)
        {
            this.Major = major;
            this.Minor = minor;
            this.Revision = revision;
            this.Build = build;
        }

        public VersionNumber(int major, int minor, int revision, DateTime buildDate)
        {
            this.Major = major;
            this.Minor = minor;
            this.Revision = revision;
            // Build becomes the digits yyyyMMddHHmm joined together, always 12 digits since
            // DateTime years fit in four. The fixed zero padding keeps the width constant, so a
            // later minute gives a larger Build. Seconds are dropped.
            this.Build = long.Parse(
                                        buildDate.Year.ToString("0000") +
                                        buildDate.Month.ToString("00") +
                                        buildDate.Day.ToString("00") +
                                        buildDate.Hour.ToString("00") +
                                        buildDate.Minute.ToString("00"));
        }

        public static bool operator <(VersionNumber left, VersionNumber right)
        {
            return left.CompareTo(right) < 0;
        }

        public static bool operator <=(VersionNumber left, VersionNumber right)
        {
            return left.CompareTo(right) <= 0;
        }

        public static bool operator ==(VersionNumber left, VersionNumber right)
        {
            return left.CompareTo(right) == 0;
        }

        public static bool operator !=(VersionNumber left, VersionNumber right)
        {
            return left.CompareTo(right) != 0;
        }

        public static bool operator >(VersionNumber left, VersionNumber right)
        {
            return left.CompareTo(right) > 0;
        }

        public static bool operator >=(VersionNumber left, VersionNumber right)
        {
            return left.CompareTo(right) >= 0;
        }

        int IComparable.CompareTo(object versionNumber)
        {
            // Null is not a VersionNumber either, so it also throws instead of sorting first.
            if (!(versionNumber is VersionNumber))
            {
                throw new ArgumentException("Argument is not of type VersionNumber");
            }

            return this.CompareTo((VersionNumber)versionNumber);
        }

        public int CompareTo(VersionNumber other)
        {
            if (this.Major < other.Major)
            {
                return -1;
            }
            if (this.Major > other.Major)
            {
                return 1;
            }
            if (this.Minor < other.Minor)
            {
                return -1;
            }
            if (this.Minor > other.Minor)
            {
                return 1;
            }
            if (this.Revision < other.Revision)
            {
                return -1;
            }
            if (this.Revision > other.Revision)
            {
                return 1;
            }
            if (this.Build < other.Build)
            {
                return -1;
            }
            if (this.Build > other.Build)
            {
                return 1;
            }
            return 0;
        }

        public override bool Equals(object obj)
        {
            return obj is VersionNumber && this.CompareTo((VersionNumber)obj) == 0;
        }

        public override int GetHashCode()
        {
            // Equal versions have equal parts and therefore equal ToString text, which keeps the
            // hash consistent with Equals and ==.
            return this.ToString().GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(@"{0}.{1}.{2}.{3}", Major, Minor, Revision, Build);
        }
    }
}
