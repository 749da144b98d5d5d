using System;
using System.Drawing;

namespace AlnoLio
{
	public class BWData
	{
		protected string _baseUri;

		public BWData(string uri) { _baseUri = uri; }

		public Uri getBaseUri() { return new Uri(_baseUri); }
		public Uri resolveUri(string u) { return new Uri(getBaseUri(), u); }
		public Image getImage(string src) { throw new NotImplementedException(); }
		public Image getImage(string src, Image def) { throw new NotImplementedException(); }
		public Image getImage(string src, Image def, BWSession s) { throw new NotImplementedException(); }
		public Image[] getImages(string[] uris, Image[] defaults) { throw new NotImplementedException(); }
	}
}
