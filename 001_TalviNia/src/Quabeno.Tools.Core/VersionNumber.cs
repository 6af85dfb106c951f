using System;

namespace Quabeno.Tools.Core
{
    /// <summary>
    /// Supplies a struct that contains a Major, Minor, Revision and Build version number.
    /// </summary>
    public struct VersionNumber : IComparable, IComparable<VersionNumber>
    {
        /// <summary>
        /// Initializes a new instance of <see cref="VersionNumber"/>.
        /// </summary>
        /// <param name="versionString">String representation of a version number in the form x.x.x.x.</param>
        public VersionNumber( string versionString )
            : this()
        {
            // The chained this() call zeroes every field first, so the property setters can be
            // used inside a struct constructor. A null string throws ArgumentNullException. A
            // string without exactly four dot-separated parts throws FormatException, and so does
            // a non-numeric part. A part too large for int or long throws OverflowException.
            var parsed = Parse( versionString );

            Major = parsed.Major;
            Minor = parsed.Minor;
            Revision = parsed.Revision;
            Build = parsed.Build;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="VersionNumber"/>.
        /// </summary>
        /// <param name="major">The Major version number.</param>
        /// <param name="minor">The Minor version number.</param>
        /// <param name="revision">The revision number.</param>
        /// <param name="build">The build number.</param>
        public VersionNumber( int major, int minor, int revision, long build )
            : this()
        {
            Major = major;
            Minor = minor;
            Revision = revision;
            Build = build;
        }

        /// <summary>
        /// Builds Build from the date as a four-digit year followed by two digits each for month,
        /// day, hour and minute. That gives a 12-digit number, and for four-digit years a later
        /// date always yields a larger Build. Seconds are dropped, so two dates within the same
        /// minute give the same Build.
        /// </summary>
        public VersionNumber( int major, int minor, int revision, DateTime buildDate )
            : this()
        {
            Major = major;
            Minor = minor;
            Revision = revision;

            // Year is full year
            // Month 0 - padded
            // Day - 0 padded
            // Hour - 0 padded - 24-hour
            // Minute - 0 padded
            Build = long.Parse( buildDate.Year.ToString( "0000" ) + buildDate.Month.ToString( "00" ) +
                buildDate.Day.ToString( "00" ) + buildDate.Hour.ToString( "00" ) +
                buildDate.Minute.ToString( "00" ) );
        }

        /// <summary>
        /// Gets the major version number.
        /// </summary>
        /// <value>The major version number.</value>
        public int Major { get; private set; }

        /// <summary>
        /// Gets the minor version number.
        /// </summary>
        /// <value>The minor version number.</value>
        public int Minor { get; private set; }

        /// <summary>
        /// Gets the revision version number.
        /// </summary>
        /// <value>The revision version number.</value>
        public int Revision { get; private set; }

        /// <summary>
        /// Gets the build version number.
        /// </summary>
        /// <value>The build version number.</value>
        public long Build { get; private set; }

        /// <summary>
        /// Parses the specified version number.
        /// </summary>
        /// <param name="versionString">The string to parse.</param>
        /// <returns>A <see cref="VersionNumber"/> instance.</returns>
        public static VersionNumber Parse( string versionString )
        {
            if ( versionString == null )
            {
                throw new ArgumentNullException( "version" );
            }

            // Exactly four parts are required, so "1.2.3" and "1.2.3.4.5" both fail. An empty
            // part, as in "1..3.4", reaches int.Parse and throws FormatException.
            var versionParts = versionString.Split( '.' );

            if ( versionParts.Length != 4 )
            {
                throw new FormatException( "Version number has to be in format <major>.<minor>.<revision>.<build>" );
            }

            return new VersionNumber(
                int.Parse( versionParts[ 0 ] ),
                int.Parse( versionParts[ 1 ] ),
                int.Parse( versionParts[ 2 ] ),
                long.Parse( versionParts[ 3 ] ) );
        }

        /// <summary>
        /// Tries to parse the specified version number.
        /// </summary>
        /// <param name="versionString">The string to parse.</param>
        /// <param name="version">A <see cref="VersionNumber"/> instance representing the parsed version number.</param>
        /// <returns>True if parsing was successfull, false otherwise.</returns>
        public static bool TryParse( string versionString, out VersionNumber version )
        {
            // Never throws. Null is treated as an empty string, which splits into a single part
            // and fails the length check.
            var major = 0;
            var minor = 0;
            var revision = 0;
            long build = 0;

            var versionParts = ( versionString ?? string.Empty ).Split( '.' );

            // The parts are tried left to right and the first failure stops the chain. On any
            // failure the out value is 0.0.0.0.
            if ( versionParts.Length != 4 ||
                !int.TryParse( versionParts[ 0 ], out major ) ||
                !int.TryParse( versionParts[ 1 ], out minor ) ||
                !int.TryParse( versionParts[ 2 ], out revision ) ||
                !long.TryParse( versionParts[ 3 ], out build ) )
            {
                version = new VersionNumber( 0, 0, 0, 0 );
                return false;
            }

            version = new VersionNumber( major, minor, revision, build );
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether the left side VersionNumber is less than the right side VersionNumber.
        /// </summary>
        /// <param name="left">A VersionNumber.</param>
        /// <param name="right">Another VersionNumber.</param>
        /// <returns>True if left is less than right, false otherwise.</returns>
        public static bool operator <( VersionNumber left, VersionNumber right )
        {
            // Every operator goes through CompareTo, so ordering and equality always agree with
            // each other.
            return left.CompareTo( right ) < 0;
        }

        /// <summary>
        /// Gets a value indicating whether the left side VersionNumber is less than or equal to the right side VersionNumber.
        /// </summary>
        /// <param name="left">A VersionNumber.</param>
        /// <param name="right">Another VersionNumber.</param>
        /// <returns>True if left is less than or equal to right, false otherwise.</returns>
        public static bool operator <=( VersionNumber left, VersionNumber right )
        {
            return left.CompareTo( right ) <= 0;
        }

        /// <summary>
        /// Gets a value indicating whether the left side VersionNumber is equal to the right side VersionNumber.
        /// </summary>
        /// <param name="left">A VersionNumber.</param>
        /// <param name="right">Another VersionNumber.</param>
        /// <returns>True if left is equal to right, false otherwise.</returns>
        public static bool operator ==( VersionNumber left, VersionNumber right )
        {
            return left.CompareTo( right ) == 0;
        }

        /// <summary>
        /// Gets a value indicating whether the left side VersionNumber is not equal to the right side VersionNumber.
        /// </summary>
        /// <param name="left">A VersionNumber.</param>
        /// <param name="right">Another VersionNumber.</param>
        /// <returns>True if left is not equal to right, false otherwise.</returns>
        public static bool operator !=( VersionNumber left, VersionNumber right )
        {
            return left.CompareTo( right ) != 0;
        }

        /// <summary>
        /// Gets a value indicating whether the left side VersionNumber is greater than the right side VersionNumber.
        /// </summary>
        /// <param name="left">A VersionNumber.</param>
        /// <param name="right">Another VersionNumber.</param>
        /// <returns>True if left is greater than right, false otherwise.</returns>
        public static bool operator >( VersionNumber left, VersionNumber right )
        {
            return left.CompareTo( right ) > 0;
        }

        /// <summary>
        /// Gets a value indicating whether the left side VersionNumber is greater than or equal to the right side VersionNumber.
        /// </summary>
        /// <param name="left">A VersionNumber.</param>
        /// <param name="right">Another VersionNumber.</param>
        /// <returns>True if left is greater than or equal to right, false otherwise.</returns>
        public static bool operator >=( VersionNumber left, VersionNumber right )
        {
            return left.CompareTo( right ) >= 0;
        }

        /// <summary>
        /// Compares this instance to a specified <see cref="VersionNumber"/> and indicates whether this
        /// instance precedes, follows, or appears in the same position in the sort order as the specified
        /// <see cref="VersionNumber"/>.
        /// </summary>
        /// <param name="versionNumber">A <see cref="VersionNumber"/> to compare.</param>
        /// <returns>-1 if this instance preceeds the specified instance, 0 if they are equal, 1 if this
        /// instance is greater than the specified instance.</returns>
        int IComparable.CompareTo( object versionNumber )
        {
            // The is-test is false for null too, so a null argument also throws ArgumentException.
            if ( !( versionNumber is VersionNumber ) )
            {
                throw new ArgumentException( "Argument is not of type VersionNumber" );
            }

            return CompareTo( (VersionNumber)versionNumber );
        }

        /// <summary>
        /// Compares this instance to a specified VersionNumber and indicates whether this
        /// instance precedes, follows, or appears in the same position in the sort order as the specified
        /// VersionNumber.
        /// </summary>
        /// <param name="other">A VersionNumber to compare.</param>
        /// <returns>
        /// -1 if this instance preceeds the specified instance, 0 if they are equal, 1 if this
        /// instance is greater than the specified instance.
        /// </returns>
        public int CompareTo( VersionNumber other )
        {
            if ( Major < other.Major )
            {
                return -1;
            }

            if ( Major > other.Major )
            {
                return 1;
            }

            if ( Minor < other.Minor )
            {
                return -1;
            }

            if ( Minor > other.Minor )
            {
                return 1;
            }

            if ( Revision < other.Revision )
            {
                return -1;
            }

            if ( Revision > other.Revision )
            {
                return 1;
            }

            if ( Build < other.Build )
            {
                return -1;
            }

            if ( Build > other.Build )
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Determines whether the specified <see cref="VersionNumber"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="VersionNumber"/> to compare with this instance.</param>
        /// <returns>
        /// True if the specified <see cref="VersionNumber"/> is equal to this instance; otherwise, false.
        /// </returns>
        public override bool Equals( object obj )
        {
            // Uses the same comparison as ==, so Equals and the operators cannot disagree.
            return ( obj is VersionNumber ) && ( CompareTo( (VersionNumber)obj ) == 0 );
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // Equal instances format to identical strings, so they always produce the same hash
            // code.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // The output has the four-part form that Parse and TryParse accept.
            return string.Format( "{0}.{1}.{2}.{3}", Major, Minor, Revision, Build );
        }
    }
}
