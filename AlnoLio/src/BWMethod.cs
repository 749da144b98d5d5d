using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Text;

namespace AlnoLio
{					  
	/// <summary>
	/// represents a method specification.
	/// This is NOT idempotent.
	/// </summary>
	[XmlRoot("method", Namespace=BWXmlNamespace.EXTENDED_HTML, IsNullable = false)]
	[XmlType(Namespace=BWXmlNamespace.EXTENDED_HTML, TypeName="method")]
	public class BWMethod
	{
		private string _host;
		private string _name;
		private ArrayList _args = new ArrayList();
		[XmlAttribute("host")]
		public string Host
		{
			get { return _host; }
			set { _host = value;}
		}

		[XmlAttribute("name")]
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

        // in mili sec.. -1 for unlimited
        private int _timeout = -1;

        /// <summary>
        /// used for the XmlSer!
        /// should not be used directly!
        /// </summary>
		[XmlAttribute("timeout",DataType="int")]
		[System.ComponentModel.DefaultValue(-1)]
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }



        /// <summary>
        /// used fro the xmlser
        /// should not be used directly!
        /// </summary>
        [XmlAttribute("type")]
		[Browsable(false)]
        public string SType
        {
            // Round-trips Type through its enum name; an unrecognised scheme string falls back to
            // xmlrpc.
            get { return _type.ToString(); }
            set { _type = BWSysUtils.parseEnum<EventType>(value, EventType.xmlrpc); }
        }

        private EventType _type = EventType.xmlrpc;

        [Description("type")]
        [Category("Spec")]
        [PropertyOrder(2)]
        [XmlIgnore]		
		public EventType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        [XmlAnyElement("args")]
		public XmlElement  _xargs;
		
		/// <summary>
		/// The setter copies into the existing list rather than replacing it, so the list instance
		/// never changes.
		/// </summary>
		public ArrayList Args
		{
			get 
			{
                return _args;
			}
			set 
			{
				_args.Clear();
				_args.AddRange(value);
			}
		}
		/// <summary>
		/// avoid for xs
		/// </summary>
		[XmlIgnore]
		public object[] ArgsArray
		{
			get { return _args.ToArray();}
		}

		/// <summary>
		/// add args and return this mth
		/// </summary>
		public BWMethod addArgs(params object[] extraArgs) 
		{
            _args.AddRange(extraArgs);
			return this;
		}

		public BWMethod addArg(object arg) 
		{
			_args.Add(arg);
			return this;
		}

		public static BWMethod parse(string spec, params object[] srcs)
		{
			return parseExt(spec, null, srcs);
		}

        /// <summary>
        /// return whether or not this spec is known by bw-smartcleint.
        /// <example>return false for non bw-xml like "http://www.hp.com"</example>
        /// </summary>
		public static bool canHandle(string spec)
		{
			// A spec without "://" counts as handled; a scheme that is not an EventType name, such
			// as "http", does not.
			int i = spec.IndexOf( "://" );
			if( i > 0 )
			{
				EventType t = BWSysUtils.parseEnum<EventType>( spec.Substring(0,i), EventType.unknown );
				return t != EventType.unknown;
			}
			else
			{
				return true;
			}
        }

        /// <summary>
        /// Splits on commas that lie outside single quotes: a comma followed by an odd number of
        /// quotes is inside a quoted run.
        /// </summary>
        static Regex _reArgSplit = new Regex(",(?=(?:[^']*'[^']*')*(?![^']*'))");
		/// <summary>
		/// ok to re-init this object after deserialize...
		/// (modify xml-serialized method string)
		/// </summary>
		internal void init()
		{
			// Moves any "(a,b)" suffix of the deserialized name into Args; quotes are not
			// honoured, so "f('x,y')" gives two args.
			string nm = _name;
			int iLeft = nm.LastIndexOf('(');
			
			if( iLeft > -1 )
			{
				_name = nm.Substring(0, iLeft);
				string[] vars = nm.Substring(iLeft).Split(new char[] {'(', ',', ')'}, StringSplitOptions.RemoveEmptyEntries);
				_args.AddRange( vars );
			}
		}

		/// <summary>
		/// [scheme]:[/]*[host/]method(args)
		/// </summary>
        private static Regex _reMthParse =
			new Regex(@"(?:(?<scheme>[^:/(?#]+):)?(?:[/]*(?<method>[^(]*))?(?:[(]*(?<args>[^)]*))",
					  RegexOptions.Compiled | RegexOptions.IgnoreCase);

		/// <summary>
		/// parse args from vars and replace occurences in srcs of "@varName" with real property values or 
        /// check an optional IDictionary (kv) for arguments also (it will Contains look in the dictionary first with '@'+variablename)
		/// </summary>
		/// <param name="spec"></param>
		/// <param name="dict"></param>
		/// <param name="srcs"></param>
		/// <returns></returns>
		public static BWMethod parseExt(string spec, IDictionary dict, params object[] srcs)
		{
			BWMethod mth = new BWMethod();

            Match m = _reMthParse.Match(spec);

            if (m.Groups["scheme"].Success)
				mth.SType = m.Groups["scheme"].Value;

            if (m.Groups["method"].Success)
            {
                string mthvalue = m.Groups["method"].Value;
                // Only the first slash divides host from name; with no slash Host stays null.
                int idxSlash = mthvalue.IndexOf('/');
                if (idxSlash > -1)
                {
                    mth.Host = mthvalue.Substring(0, idxSlash);
                    mth.Name = mthvalue.Substring(idxSlash + 1);
                }
                else
                    mth.Name = mthvalue;
            }
            // The args group always succeeds, possibly empty, and an empty string yields no args.
            if (m.Groups["args"].Success)
            {
                string[] vars = parseVars(m.Groups["args"].Value.Trim());
                mth.parseArgs(vars, dict, srcs);
            }
			return mth;
			
		}

		/// <summary>
		/// deprecated
		/// </summary>
		public static BWMethod parseExtLegacy(string spec, IDictionary dict, params object[] srcs)
		{
			BWMethod mth = new BWMethod();
			int idxCol = spec.IndexOf( ':' );
			if( idxCol > 0 )
				mth.SType = spec.Substring( 0, idxCol );
			idxCol++;
			// Skips any run of slashes after the colon; a spec ending at the colon or slashes runs
			// past the end and throws.
			while( spec[idxCol] == '/' ) // :// :/ :
			{
				idxCol++;
			}
			int iLeft = spec.IndexOf( '(', idxCol);
			int idxSlash = spec.IndexOf( '/', idxCol );
			// A slash that is the last character is not taken as a host separator.
			if( idxSlash > 0 && idxSlash < spec.Length - 1 )
			{
				if( iLeft == -1 || idxSlash < iLeft )
				{
					mth.Host = spec.Substring(idxCol, idxSlash-idxCol);
					idxCol = idxSlash + 1;
				}
			}
			if( iLeft == -1 )
			{
				mth.Name = spec.Substring(idxCol);
				return mth;
			}

			mth.Name = spec.Substring(idxCol, iLeft - idxCol);

			int iRight = spec.LastIndexOf(')');
			if( iRight < 0 ) iRight = spec.Length;

			string[] vars = parseVars(spec.Substring(iLeft + 1, iRight - iLeft - 1).Trim());
			mth.parseArgs(vars, dict, srcs);

			return mth;
		}

		/// <summary>
		/// splits a string of args respecting single quotes
		/// </summary>
		/// <param name="spec"></param>
		/// <returns></returns>
		public static string[] parseVars(string spec)
		{
			if (string.IsNullOrEmpty(spec)) return new string[0];
            string[] varsRaw = _reArgSplit.Split(spec);
            for (int j = 0; j < varsRaw.Length; j++)
            {
                // A quoted arg loses its first and last character, so "'a,b'" becomes "a,b"; a
                // lone "'" would throw.
                if (varsRaw[j].Trim().StartsWith("'"))
                    varsRaw[j] = varsRaw[j].Trim().Substring(1, varsRaw[j].Trim().Length-2);
            }
            return varsRaw;
		}

		/// <summary>
		/// adds tp Args.. can be used to append more args after the default spec is parsed.. pass "extra.add(@Xxx)" end method is "hostXy/method(1,2,3)" will hava 4 args? :-)
		/// </summary>
		/// <param name="vars"></param>
		/// <param name="dict"></param>
		/// <param name="srcs"></param>
		public void parseArgs(string[] vars, IDictionary dict, params object[] srcs)
		{
			foreach(string var in vars)
			{	
				string v = var.Trim();
				// Empty args are kept so positions still match the spec; "f(1,,2)" gives three
				// args.
				if(v.Length == 0) 
				{
					addArg(v);
					continue;
				}
					
				if(v[0] == '@')
				{
					bool found = false;
					//read property names or other arbitrary data
					string propName = v.Substring(1);
					
					// The dictionary key includes the "@", and a matching key wins over every
					// property source.
					if (dict != null && dict.Contains(v))
					{
						// addArgs spreads an array value into several args; a null value is added
						// as a single null arg.
						addArgs(dict[v]);
						found = true;
					}

					foreach(object src in srcs)
					{
						// Sources are tried in order; a property that is missing or null falls
						// through to the next source.
						if(!found && src != null)
						{
							PropertyInfo pi = src.GetType().GetProperty(propName, 
																		BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase );

							if( pi != null )
							{
								object val = pi.GetValue(src,null);
								if(val != null)
								{
									addArg(val);
									found = true;
									break;
								}
							}
						}
					}
					// An unresolved "@name" is passed on literally.
					if(!found)
						addArg(v);
				}
				else
				{
					addArg(v);
				}
			}		
		}

		/// <summary>
		/// info
		/// </summary>
		/// <returns></returns>
        public override string ToString() 
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(_host))
                sb.Append("host: " + _host + ", ");
            sb.Append("method: ").Append(_name).Append('(');
            if (_args != null)
            {
                for (int j = 0; j < _args.Count; j++)
                {
                    sb.Append(_args[j]);
                    if (j < _args.Count - 1) sb.Append(',');
                }
            }
            sb.Append(')');
             return sb.ToString();
        }

		public BWMethod() {}
	}
}
