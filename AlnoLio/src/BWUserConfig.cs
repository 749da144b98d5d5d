/*
 * Keeps settings in an XML document and maps an array of element names to the text of nested
 * elements. Reads convert that text to the requested type, and writes create any missing elements
 * along the path. BWXmlConfigBase owns the document and the conversion logic, while
 * BWXmlUserConfig binds it to a file named after the config in the runtime resource directory and
 * loads it on construction. Loading ends by making sure a namespaced root element exists, so reads
 * and writes have a document element even when the file is absent or unreadable.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;

namespace AlnoLio
{
  public abstract class BWXmlConfigBase
  {
    protected XmlDocument _doc;

    public XmlElement DocElement
    {
      get
      {
        return this._doc.DocumentElement;
      }
    }

    protected BWXmlConfigBase()
    {
      this._doc = new XmlDocument();
    }

    /// <summary>
    /// Creates the root only when none exists, so calling this after a successful load leaves the
    /// loaded root untouched.
    /// </summary>
    protected void initDoc()
    {
      if (this._doc.DocumentElement != null)
        return;
      XmlElement element = this._doc.CreateElement("bw", "config", "http://www.configschema.example/2001/ehtml");
      this._doc.AppendChild(element);
    }

    public abstract bool load();

    public abstract bool save();

    public string getValue(string def, params string[] path)
    {
      XmlNode n = XMLUtils.selectNode(this._doc.DocumentElement, path);
      if (n != null)
        return n.InnerText.Trim();
      return def;
    }

    public T getValue<T>(T def, params string[] path)
    {
      XmlNode n = XMLUtils.selectNode(this._doc.DocumentElement, path);
      if (n != null)
      {
        string input = n.InnerText.Trim();
        // Blank text counts as unset, and a conversion that throws is swallowed; both return def,
        // e.g. "abc" read as int gives def.
        if (string.IsNullOrEmpty(input))
          return def;
        try
        {
          TypeConverter converter = TypeDescriptor.GetConverter(typeof (T));
          if (converter.CanConvertFrom(typeof (string)))
            return (T) converter.ConvertFrom(input);
        }
        catch (Exception)
        {
        }
      }
      return def;
    }

    public bool setValue(object val, params string[] path)
    {
      string str;
      // The value's own type converter produces the text; if it throws, nothing is written and
      // false is returned.
      try
      {
        TypeConverter converter = TypeDescriptor.GetConverter(val.GetType());
        str = converter.ConvertToString(val);
      }
      catch (Exception)
      {
        return false;
      }
      XmlNode xmlNode = XMLUtils.selectNode(this._doc.DocumentElement, path);
      if (xmlNode != null)
      {
        xmlNode.InnerText = str;
      }
      else
      {
        // When the full path is missing, each step reuses an existing bw child of that name or
        // appends a new one, e.g. setValue(5, "a", "b") creates a and b only where absent and sets
        // b's text to "5".
        xmlNode = this._doc.DocumentElement;
        foreach (string localName in path)
        {
          XmlNode childNode = xmlNode.SelectSingleNode("bw:" + localName, XMLUtils.BWNSManager);
          if (childNode == null)
          {
            childNode = this._doc.CreateElement("bw", localName, "http://www.configschema.example/2001/ehtml");
            xmlNode.AppendChild(childNode);
          }
          xmlNode = childNode;
        }
        xmlNode.InnerText = str;
      }
      return true;
    }
  }

  public class BWXmlUserConfig : BWXmlConfigBase
  {
    private string _pathName;

    public BWXmlUserConfig(string name)
    {
      string resourceDir = BWRuntime.ResourceDir;
      if (!Directory.Exists(resourceDir))
        Directory.CreateDirectory(resourceDir);
      this._pathName = Path.Combine(resourceDir, name + ".config");
      this.load();
    }

    public override bool load()
    {
      try
      {
        this._doc.Load(this._pathName);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
      finally
      {
        // Runs whether or not Load threw, so a missing file still leaves an empty root element to
        // write into.
        this.initDoc();
      }
    }

    public override bool save()
    {
      this._doc.Save(this._pathName);
      return true;
    }
  }
}
