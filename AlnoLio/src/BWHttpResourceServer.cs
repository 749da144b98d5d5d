/*
 * Serves application resources on a local HTTP listener: a request names a resource in its "name"
 * query parameter and receives the resource's bytes. Default creates one server on RES_BASE
 * lazily. start opens the listener and runs doServe on a background thread, and SUPPORTED records
 * whether listening succeeded. doServe answers one request at a time, turning images, icons,
 * strings or byte arrays into a body with a content type. The loop runs until stop clears _running
 * and stops the listener.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Threading;


namespace AlnoLio
{
  public class BWHttpResourceServer
  {
    public static string RES_BASE = "http://127.0.0.1:4711/bwresource/";
    public static bool SUPPORTED = false;
    static private BWHttpResourceServer _default = null;
    HttpListener _hListener; //listens to incoming resource requests
    public static BWHttpResourceServer Default
    {
      get
      {
        if (_default == null)
        {
          _default = new BWHttpResourceServer(RES_BASE);
        }
        return _default;
      }
    }
    string _prefix = null;
    Thread _thread = null;
    bool _running = false;

    public BWHttpResourceServer(string prefix)
    {
      _prefix = prefix;
      _hListener = new HttpListener();
      _hListener.Prefixes.Add(prefix);
    }


    /// <summary>
    /// Returns true only for the call that starts listening. A call while already running, or a
    /// failed Start, returns false, and a failure clears _running so start can be tried again.
    /// </summary>
    public bool start()
    {
      if (!_running)
      {
        _running = true;
        try
        {
          _hListener.Start();
          _thread = new Thread(doServe);
          _thread.IsBackground = true;
          _thread.Start();
          SUPPORTED = true;
          return true;
        }
        catch (Exception)
        {
          SUPPORTED = false;
          _running = false;
        }
      }
      return false;
    }
    public void stop()
    {
      if (_running)
      {
        _running = false;
        _hListener.Stop();
      }
    }
    /// <summary>
    /// Turns ext into an ImageFormat property name and returns that format. Example: ".png" becomes
    /// "png" and ImageFormat.Png, and ".jpg" becomes "jpeg". A missing extension, or a name with no
    /// matching property, makes the lookup fail and falls back to gif. The adjusted ext also
    /// becomes the MIME subtype.
    /// </summary>
    private ImageFormat getImageFormat(ref string ext)
    {
      if (string.IsNullOrEmpty(ext))
        ext = "gif";
      else if (ext.equalsIgnoreCase(".jpg"))
        ext = "jpeg";
      else if (ext.StartsWith("."))
        ext = ext.Substring(1);
      try
      {
        PropertyInfo iInfo = typeof(ImageFormat).GetProperty(ext, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
        return (ImageFormat)iInfo.GetValue(null, null);
      }
      catch (Exception)
      {
        ext = "gif";
        return ImageFormat.Gif;
      }
    }
    private void doServe()
    {
      do
      {
        HttpListenerContext hContext;
        try
        {
          hContext = _hListener.GetContext();
        }
        catch (HttpListenerException)
        {
          if (!_running)
            break;
          continue;
        }
        catch (ObjectDisposedException)
        {
          break;
        }
        byte[] buffer = null;
        string resName = hContext.Request.QueryString["name"];
        string ext = Path.GetExtension(resName);
        object resObj = BWResourceManager.getResource<object>(resName);
        // Images are encoded again in the format that matches the extension of the requested name.
        if (resObj is Image)
        {
          using (MemoryStream stream = new MemoryStream())
          {
            ImageFormat fmt = getImageFormat(ref ext);
            (resObj as Image).Save(stream, fmt);
            stream.Seek(0, SeekOrigin.Begin);
            buffer = stream.ToArray();

            hContext.Response.ContentType = String.Format("image/{0}", ext);
          }
        }
        else if (resObj is Icon)
        {
          using (MemoryStream stream = new MemoryStream())
          {
            (resObj as Icon).Save(stream);
            stream.Seek(0, SeekOrigin.Begin);
            buffer = stream.ToArray();
            hContext.Response.ContentType = "icon";
          }
        }
        else if (resObj is string)
        {
          string strRes = resObj as string;
          string resolve = hContext.Request.QueryString["resolve"];
          if (!String.IsNullOrEmpty(resolve))
          {

          }
          // Text is encoded with the session encoding, and that encoding is declared in the
          // response.
          Encoding enc = BWSession.Enc;
          buffer = enc.GetBytes(strRes);
          hContext.Response.ContentType = "text/plain";
          hContext.Response.Headers["content-encoding"] = enc.HeaderName;
          hContext.Response.ContentEncoding = enc;
        }
        else if (resObj is byte[])
        {
          // A byte array is sent unchanged with no content type. Any other or missing resource
          // gets an empty response, which is still closed.
          buffer = (byte[])resObj;
        }
        try
        {
          if (buffer != null)
          {
            hContext.Response.ContentLength64 = buffer.Length;
            hContext.Response.OutputStream.Write(buffer, 0, buffer.Length);
          }
          // Closing the output stream completes the response. A write error from a client that
          // went away is answered by aborting.
          hContext.Response.OutputStream.Close();
        }
        catch (HttpListenerException)
        {
          hContext.Response.Abort();
        }
        catch (IOException)
        {
          hContext.Response.Abort();
        }
      }
      while (_running);
      _running = false;
    }
  }
}
