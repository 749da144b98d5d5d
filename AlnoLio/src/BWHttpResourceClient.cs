/*
 * Fetches named resources from the resource server's "res?name=" endpoint and decodes each answer
 * by its content type into an image, an icon or text; other types, a missing type or a T that does
 * not match give default(T).
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;


namespace AlnoLio
{
  public class BWHttpResourceClient
  {
    private WebClient _client;
    static private BWHttpResourceClient _default = null;
    public static BWHttpResourceClient Default
    {
      get
      {
        if (_default == null)
          _default = new BWHttpResourceClient(BWHttpResourceServer.RES_BASE);
        return _default;
      }
    }
    private string _resBase = BWHttpResourceServer.RES_BASE;
    public BWHttpResourceClient(string resBase)
    {
      _resBase = resBase;
      _client = new WebClient();
      BWNetUtils.applyCookies(_client, _resBase, null);
    }
    public Stream getResourceStream(string resName)
    {
      // The caller owns the returned response stream and must close it.
      return _client.OpenRead(_resBase + "res?name=" + resName);
    }
    public T getResource<T>(string resName)
    {
      // The answer is read whole, so that its connection goes back to the pool (left open, the
      // next requests wait for a free connection); an image keeps reading from the copy.
      MemoryStream s = new MemoryStream();
      using (Stream rs = _client.OpenRead(_resBase + "res?name=" + resName)) rs.CopyTo(s);
      s.Position = 0;
      // ResponseHeaders describe the request just read, so this must follow OpenRead.
      string ct = _client.ResponseHeaders["content-type"];
      try
      {
        if (String.IsNullOrEmpty(ct))
        {

        }
        else if (ct.StartsWith("image/"))
        {
          Image img = Image.FromStream(s);
          return (T)(object)img;
        }
        else if (ct.StartsWith("icon"))
        {
          return (T)(object)new Icon(s);
        }
        else if (ct.StartsWith("text/"))
        {
          Encoding enc = _client.Encoding;
          // The server sends the charset name here, which replaces the client's default encoding.
          string charSet = _client.ResponseHeaders["content-encoding"];
          if (!String.IsNullOrEmpty(charSet))
            enc = Encoding.GetEncoding(charSet);
          StreamReader r = new StreamReader(s, enc);
          return (T)(object)r.ReadToEnd();
        }
        else if (ct.StartsWith("application/"))
        {

        }
      }
      catch (Exception) { }
      // Reached for an empty or application/ type, or when decoding or the cast to T throws.
      return default(T);
    }
  }
}
