/*
 * Gives access to one subtree of a BWXmlConfig document. The constructor resolves the root node
 * from a path of element names, and the value, font, color and brush lookups all start from a
 * movable scope node that begins at that root. setScope moves the scope to a node found from the
 * root by an expression, and resetScope returns it to the root, so callers set the scope before a
 * run of relative reads.
 */
using System.Drawing;
using System.Xml;

namespace AlnoLio
{
  public class BWConfigFrag
  {
    private BWXmlConfig _cfg;
    private string[] _rootPath;
    private XmlNode _rootNode;
    /// <summary>
    /// Node that relative lookups start from; it can differ from the root after setScope or after a
    /// direct assignment through ScopeNode.
    /// </summary>
    private XmlNode _scopeNode;

    public BWXmlConfig Config
    {
      get
      {
        return this._cfg;
      }
    }

    public XmlNode RootNode
    {
      get
      {
        return this._rootNode;
      }
    }

    public XmlNode ScopeNode
    {
      get
      {
        return this._scopeNode;
      }
      set
      {
        this._scopeNode = value;
      }
    }

    public BWConfigFrag(BWXmlConfig cfg, params string[] rootPath)
    {
      this._cfg = cfg;
      this._rootPath = rootPath;
      this._rootNode = XMLUtils.selectNode(this._cfg.DocElement, this._rootPath);
      this._scopeNode = this._rootNode;
    }

    public void setScope(string relExpr)
    {
      this._scopeNode = XMLUtils.bwNode(this.RootNode, relExpr);
    }

    public void resetScope()
    {
      this._scopeNode = this._rootNode;
    }

    /// <summary>
    /// Prepends the stored root path to relPath regardless of the current scope, e.g. root
    /// {"ui","main"} and relPath {"font"} give {"ui","main","font"}.
    /// </summary>
    public string[] getAbsPath(params string[] relPath)
    {
      string[] absPath = new string[this._rootPath.Length + relPath.Length];
      System.Array.Copy(this._rootPath, absPath, this._rootPath.Length);
      System.Array.Copy(relPath, 0, absPath, this._rootPath.Length, relPath.Length);
      return absPath;
    }

    public T getValue<T>(T def, params string[] relPath)
    {
      return this._cfg.getValue<T>(def, this._scopeNode, relPath);
    }

    public Font getFont(Font def, params string[] relPath)
    {
      // A missing or empty value returns def directly instead of passing an empty string to the
      // parser.
      string str = this.getValue<string>(string.Empty, relPath);
      if (!string.IsNullOrEmpty(str))
        return BWFontElement.Parse(str, def);
      return def;
    }

    public Color getColor(Color def, params string[] relPath)
    {
      string str = this.getValue<string>(string.Empty, relPath);
      if (!string.IsNullOrEmpty(str))
        return BWColorElement.Parse(str, def);
      return def;
    }

    public Brush getBrush(Brush def, int w, int h, params string[] relPath)
    {
      XmlNode n = XMLUtils.selectNode(this._scopeNode, relPath);
      return BWXmlRenderUtils.getBrush(n, def, w, h);
    }
  }
}
