using System;
using System.Drawing;
using System.IO;
using System.Net;

namespace AlnoLio
{
	/// <summary>
	/// The session's data loader: resolves URIs against the server's base URI and loads images
	/// for the session's caches (BWImageCache, BWImageMap). Loaded images are kept on disk per
	/// host (BWPersistentImageCache), so the next start reads them from there.
	/// </summary>
	public class BWData
	{
		protected string _baseUri;
		protected BWSession _session;

		public BWData(string uri) { _baseUri = uri; }

		/// <summary>
		/// The loader of that session: images asked for without a session (the image maps of lists,
		/// trees, notebooks) come from it too.
		/// </summary>
		public BWData(string uri, BWSession s) : this(uri) { _session = s; }

		public Uri getBaseUri() { return new Uri(_baseUri); }
		public Uri resolveUri(string u) { return new Uri(getBaseUri(), u); }
		public Image getImage(string src) { return getImage(src, null, _session); }
		public Image getImage(string src, Image def) { return getImage(src, def, _session); }

		/// <summary>
		/// A relative src is a resource of the session's server, asked for by bws.getResource when
		/// a session is given; other URIs are read by a web request carrying the session cookie.
		/// Anything that loads no image gives def.
		/// </summary>
		public Image getImage(string src, Image def, BWSession s)
		{
			if (String.IsNullOrEmpty(src)) return def;
			try
			{
				bool rel = !Uri.IsWellFormedUriString(src, UriKind.Absolute);
				Uri u = rel ? resolveUri(src) : new Uri(src);
				Image img = null;
				if (BWPersistentImageCache.getImage(u, ref img)) return img;

				byte[] data = rel && s != null ? s.getResource(src).Data : download(u, s);
				if (data == null || data.Length == 0) return def;
				// The stream stays open with the image, which GDI+ reads from it later.
				img = Image.FromStream(new MemoryStream(data));
				try
				{
					BWPersistentImageCache.putImage(u, img);
				}
				catch (Exception e)
				{
					BWLog.warning("Image not cached: " + u, e);
				}
				return img;
			}
			catch (Exception e)
			{
				BWLog.warning("Image not loaded: " + src, e);
				return def;
			}
		}

		private static byte[] download(Uri u, BWSession s)
		{
			WebRequest req = WebRequest.Create(u);
			if (!BWNetUtils.applyCookies(req, s)) BWNetUtils.applyCookies(req);
			BWLog.logHttpRequest(req);
			using (WebResponse resp = req.GetResponse())
			using (Stream st = resp.GetResponseStream())
			using (MemoryStream ms = new MemoryStream())
			{
				st.CopyTo(ms);
				BWLog.logHttpResponse(resp);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// One image per URI, each with the default at the same place.
		/// </summary>
		public Image[] getImages(string[] uris, Image[] defaults)
		{
			Image[] imgs = new Image[uris.Length];
			for (int i = 0; i < uris.Length; i++)
				imgs[i] = getImage(uris[i], defaults != null && i < defaults.Length ? defaults[i] : null);
			return imgs;
		}
	}
}
