using System;
using System.Xml;

namespace AlnoLio
{
	public class BWExtension
	{
		protected BWSession _session;

		public BWExtension(BWSession s) { _session = s; }

		public void processCmd(XmlNode n) { throw new NotImplementedException(); }
		public bool shutDown(out string s) { throw new NotImplementedException(); }
	}
}
