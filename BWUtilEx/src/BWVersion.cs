using System;

namespace BWUtilEx
{
	/**
	 * Version holding
	 */
	public class BWVersion : IComparable<BWVersion> 
	{
		// comparison results
		public const int INCOMPATIBLE = -2; // versions are not comparable
		public const int LOWER_THAN   = -1;
		public const int EQUALS       =  0;
		public const int GREATER_THAN =  1;

		// we work with a two+ digit major/minor/revision version notation n.mm.rr 
		private int _major    =   1;
		private int _minor    =   0;
		private int _revision =   0;
		private int _buildNo  =   1;

		// version name
		private String _name         = null;
		private String _internalVersion = null;

		/**
		 * Release date reference
		 */
		private DateTime _releaseDate = DateTime.Now;

		/**
		 * Initialize with internal (raw format) version number 
		 */
		public BWVersion( string versionNo)
		{

			try 
			{
				// set release date to file time  date if possible
				string modName = System.Reflection.Assembly.GetEntryAssembly().Location;
				_releaseDate = System.IO.File.GetLastWriteTime ( modName );
			} 
#pragma warning disable 168
			catch ( Exception ex) {

				// If there is no entry assembly or the file cannot be read, the current time is
				// used instead, so two versions built this way seldom compare equal.
				_releaseDate = DateTime.Now;
			}
#pragma warning restore 168

			// default version is 1.0.0.0
			if ( versionNo == null ) 
			{
				versionNo = "1.0.0.0";
			}

			// keep internal version number
			_internalVersion = versionNo;

			// basic assumption: versions are either passed in clear form
			// like this (for simple integers)  : 12
			// or in the classic dotted format:
			// 2.2.0.000.3

			string[] versParts = versionNo.Split(new char[]{'.'});

			// Parts past the fourth are ignored, and any part that does not parse as an int leaves
			// that field at its default.
			for ( int i = 0; i < versParts.Length; i++) 
			{
				// A lone number such as "12" only sets the major number.
				if ( i == 0) 
				{
					int verMajor = 1;
					if ( int.TryParse( versParts[i], out verMajor)) 
					{
						_major = verMajor;
					}
				}

				if ( i == 1) 
				{
					int verMinor = 0;
					if ( int.TryParse( versParts[i], out verMinor)) 
					{
						_minor = verMinor;
					}
				}

				if ( i == 2) 
				{
					int verBuildNo = 1;
					// The third dotted part fills the build number, not the revision, and only
					// values above zero are taken, so "1.0.0" keeps build 1.
					if ( int.TryParse( versParts[i], out verBuildNo) && verBuildNo > 0) 
					{
						_buildNo = verBuildNo;
					}
				}

				if ( i == 3) 
				{
					int verRevision = 0;
					if ( int.TryParse( versParts[i], out verRevision)) 
					{
						_revision = verRevision;
					}
				}

			}    // for ends
		}

		public String Name 
		{
			get 
			{
				return _name;
			}
			set 
			{
				_name = value;
			}
		}

		/**
		 * Hard Major number
		 */
		public int Major 
		{
			get 
			{
				return _major;
			}
		}

		/**
		 * Flexible Minor number
		 */
		public int Minor 
		{
			get 
			{
				return _minor;
			}
		}

		/**
		 * Revision [small changes]
		 */
		public int Revision 
		{
			get 
			{
				return _revision;
			}
		}

		/**
		 * Build
		 */
		public int BuildNo 
		{
			get 
			{
				return _buildNo;
			}
		}


		/**
		 * Internal version string (raw format is the same as internal)
		 */
		public string InternalVersion 
		{
			get 
			{
				return _internalVersion;
			}
		}

		/**
		 * Release date
		 */
		public DateTime ReleaseDate
		{
			get 
			{
				return _releaseDate;
			}
			set 
			{
				_releaseDate = value;
			}
		}


		/**
		 * Short version string
		 * like 2.2.0
		 */
		public String ShortVersionString 
		{
			get 
			{
				return Major.ToString() + "." + Minor.ToString() + "." + Revision.ToString();
			}
		}

		/**
		 * Medium version string
		 * like 2.2.0 (15.9.2009)
		 */
		public String MediumVersionString 
		{
			get 
			{
				return ShortVersionString + " " + ReleaseDateString;
			}
		}

		/**
		 * Long version string
		 * like 2.2.0 (15.9.2009) Build: 3
		 */
		public String LongVersionString 
		{
			get 
			{
				return MediumVersionString + " " + BuildString;
			}
		}

		public String ReleaseDateString 
		{
			get 
			{
				// The date format follows the current culture.
				return "(" + ReleaseDate.ToShortDateString() + ")";
			}
		}

		public String BuildString 
		{
			get 
			{
				return "Build: " + BuildNo.ToString();
			}
		}

		////////////////////////////////////////////////////////
		// IComparable Members
		////////////////////////////////////////////////////////

		/**
		 * Compare version1 <-> version2
		 * returns INCOMPATIBLE    if version1 and version2 are incomparable
		 * returns LOWER_THAN      if version1 < version2
		 * returns EQUALS          if version1 == version2
		 * returns GREATER_THAN    if version1 > version2
		 */
		public int CompareTo( BWVersion vers) 
		{
			// Returns -2 rather than the usual positive value for null, so callers must test for
			// INCOMPATIBLE before treating the result as an ordering.
			if ( vers == null)
				return INCOMPATIBLE;

			// have to have the same name or be incomparable
			if ( this.Name != null && !this.Name.Equals( vers.Name)) 
			{
				return INCOMPATIBLE;
			}

			// now compare major version
			if ( this.Major > vers.Major) 
			{
				return GREATER_THAN;
			}
			if ( this.Major < vers.Major) 
			{
				return LOWER_THAN;
			}

			// now compare minor 
			if ( this.Minor > vers.Minor) 
			{
				return GREATER_THAN;
			}
			if ( this.Minor < vers.Minor) 
			{
				return LOWER_THAN;
			}

			// now compare revision 
			if ( this.Revision > vers.Revision) 
			{
				return GREATER_THAN;
			}
			if ( this.Revision < vers.Revision) 
			{
				return LOWER_THAN;
			}

			// now compare build no 
			if ( this.BuildNo > vers.BuildNo) 
			{
				return GREATER_THAN;
			}
			if ( this.BuildNo < vers.BuildNo) 
			{
				return LOWER_THAN;
			}

			// finally check release date
			if ( this.ReleaseDate.CompareTo( vers.ReleaseDate) > 0) 
			{
				return GREATER_THAN;
			}

			if ( this.ReleaseDate.CompareTo( vers.ReleaseDate) < 0) 
			{
				return LOWER_THAN;
			}

			// equal version if we're only here
			return EQUALS;
		}


	}

}
