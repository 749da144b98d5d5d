using System;

namespace AlnoLio
{
	public static class BWWebUtils
	{
		// An absolute http or https address with a host.
		public static bool isValidLoginUrl(string u)
		{
			Uri uri;
			return Uri.TryCreate(u, UriKind.Absolute, out uri)
				&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && uri.Host.Length > 0;
		}
	}
}
