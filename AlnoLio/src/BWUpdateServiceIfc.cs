/*
 * The contract for checking, downloading, installing and starting updates, and for reading config
 * data and a magic-number string.
 */
using System.Windows.Forms;

namespace AlnoLio
{
	public interface BWUpdateServiceIfc
	{
		bool check();
		byte[] getConfigData();
		string getMagicNumber();
		bool download(BWSession s, string uri, int size, bool install);
		bool install(BWSession s, int current, int total, byte[] data);
		bool start(BWSession s, Form owner, string uri, string user, string passwd);
	}
}
