/*
 * Shows help either from a compiled CHM file or as HTML pages, picking the variant once from the
 * extension of the configured help URI. Default creates that single instance lazily. BaseUrl
 * re-reads the configured URI on every access: http, https and rooted paths are kept as they are,
 * and anything else is combined with BWVars.BaseUrl. The HTML variant resolves a relative URI
 * against BaseUrl and shows it in a shared help dialog. The CHM variant attaches HelpId topics to
 * controls through a HelpProvider.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace AlnoLio
{
  public abstract class BWHelpManager
  {
    public abstract void showHelp(Control parent, string relUri, bool f1);

    /// <summary>
    /// This is read once when the type initializes, and only Default uses it to choose the variant.
    /// </summary>
    static string _defUrl = BWSubsys.Default.getPath(String.Empty, "system", "help", "uri");
    static BWHelpManager _instance;
    public static BWHelpManager Default
    {
      get {
        if (_instance == null) {
          // Example: a configured uri ending in ".chm" gives the CHM manager; any other value,
          // including a web address, gives the HTML manager.
          if (_defUrl.EndsWith(".chm"))
            _instance = new BWChmHelpManager();
          else
            _instance = new BWHtmlHelpManager();
        }
        return _instance;
      }
    }

    public static string BaseUrl
    {
      get
      {
        string path = BWSubsys.Default.getPath(String.Empty, "system", "help", "uri");
        if (path.StartsWith("http:") || path.StartsWith("https:") || Path.IsPathRooted(path))
          return path;
        else
          return BWSysUtils.buildPath(BWVars.BaseUrl, path);
      }
    }

    public virtual bool registerControl(BWCtrl c)
    {
      return false;
    }
  }

  public class BWHtmlHelpManager : BWHelpManager
  {
    public override void showHelp(Control parent, string relUri, bool f1)
    {
      try
      {
        Uri baseUri = new Uri(BaseUrl);
        // The true argument takes relUri without escaping; it is resolved relative to the base, so
        // "a/b.html" under a folder URI points into that folder.
        Uri subUri = new Uri(baseUri, relUri, true);
        BWHelpDlg.Default.showHelp(subUri);
        // Bringing the dialog to the front is scheduled through processLater with parent instead
        // of being done at once.
        BWSysUtils.processLater(30, parent, delegate(Control p) { BWHelpDlg.Default.BringToFront(); });
      }
      catch (Exception)
      {
        BWLog.warning(String.Format("Unknown helpfile: "+BaseUrl));
      }
    }
  }

  public class BWChmHelpManager : BWHelpManager
  {
    HelpProvider _provider = null;
    bool _initialized = false;

    public BWChmHelpManager()
    {
      _provider = new HelpProvider();
    }

    public override bool registerControl(BWCtrl c)
    {
      if (_provider == null) return false;
      Control ctrl = c._ctrl;
      if (ctrl != null && c.HelpId != null)
      {
        _provider.SetShowHelp(ctrl, true);
        _provider.SetHelpNavigator(ctrl, HelpNavigator.Topic);
        _provider.SetHelpKeyword(ctrl, c.HelpId);
        return true;
      }
      else return false;
    }

    /// <summary>
    /// Returns true only on the first call; every later call, and any call without a provider,
    /// returns false.
    /// </summary>
    private bool checkInit()
    {
      if (_provider == null) return false;
      if (_initialized) return false;
      _initialized = true;
      return true;
    }

    public void showHelp(BWCtrl c)
    {
      if (!checkInit()) return;
      Control ctrl = c._ctrl;
      if (ctrl != null && c.HelpId != null)
      {
        _provider.HelpNamespace = BaseUrl; //-- every call may change the namespace
        Help.ShowHelp(ctrl, _provider.HelpNamespace, c.HelpId);
      }
    }
    public override void showHelp(Control parent, string id, bool f1)
    {
      // Help opens when this is the first call or when f1 is false; an F1 request after the first
      // call returns without showing anything.
      if (!checkInit() && f1) return;
      _provider.HelpNamespace = BaseUrl;
      Help.ShowHelp(parent, _provider.HelpNamespace, id);
    }
  }
}
