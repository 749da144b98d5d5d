/*
 * The contract for client directories, URL port resolution and writing bytes to a file.
 */
namespace AlnoLio
{
	public interface BWIOServiceIfc
	{
		string getClientBinDir();
		string getFatalLogDir();
		string resolveUrlPort(string uri);
		bool writeFile(string pathName, byte[] data);
	}
}
