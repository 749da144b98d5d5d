/*
 * Caches images in a WinForms ImageList keyed by string and loads missing ones through a BWData
 * loader. A key defaults to the image's source path. The system/imagecache setting can turn off
 * cache lookups; images are then loaded again on every request but are still stored. The XML
 * variants read an imgref attribute or img child elements with src and key attributes, and they
 * report the key used so callers can refer to the list entry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;

namespace AlnoLio
{
  public class BWImageMap
  {
    public static Image UnknownImage = Resources.unknown;
    public ImageList imgLst = new ImageList();
    /// <summary>
    /// Replaces the image stored under an existing key or adds a new one; a null key or image does
    /// nothing.
    /// </summary>
    void updateImage(Image img, string key)
    {
      if (key != null && img != null)
      {
        int i = imgLst.Images.IndexOfKey(key);
        if (i > -1)
          imgLst.Images[i] = img;
        else
          imgLst.Images.Add(key, img);
      }
    }
    public static bool UseCache = BWSubsys.Default.getValue<bool>(true, "system", "imagecache");
    public bool tryLoadImage(BWData dLoader, string src, string key, out Image img)
    {
      if (key == null) key = src;
      // With caching off, the loader is consulted on every call.
      img = UseCache ? imgLst.Images[key] : null;
      if (img == null)
      {
        img = dLoader.getImage(src);
        updateImage(img, key);
      }
      return img != null;
    }
    public bool tryLoadImage(out string outKey, XmlNode root, BWData dLoader)
    {
      Image dummy;
      return tryLoadImage(out outKey, out dummy, root, dLoader);
    }
    public bool tryLoadImage(out string outKey, out Image img, XmlNode root, BWData dLoader)
    {
      img = null;
      outKey = null;
      XmlNode imgTag = null;
      if (dLoader == null) return false;
      string key = XMLUtils.getAttrVal(root, "imgref", null);
      if (!String.IsNullOrEmpty(key))
      {
        // An imgref is looked up whatever UseCache says. If it is not in the list, the img child
        // is tried next.
        img = imgLst.Images[key];
        outKey = key;
        if (img != null) return true;
      }
      if (XMLUtils.trySelectNode(root, ref imgTag, "img"))
      {
        string src = XMLUtils.getAttrVal(imgTag, "src", null);
        key = XMLUtils.getAttrVal(imgTag, "key", null);
        if (String.IsNullOrEmpty(key)) key = src;
        img = (UseCache && !String.IsNullOrEmpty(key)) ? imgLst.Images[key] : null;
        if (img == null)
        {
          if (!String.IsNullOrEmpty(src))
          {
            // UnknownImage is passed to the loader along with src.
            img = dLoader.getImage(src, UnknownImage);
            updateImage(img, key);
          }
        }
        outKey = key;
      }
      return img != null;
    }

    /// <summary>
    /// Adds one key per img node in document order, even when no image loads for it. A null root or
    /// loader returns null.
    /// </summary>
    public List<string> loadImages(XmlNode root, BWData dLoader)
    {
      if (root == null) return null;
      if (dLoader == null) return null;
      List<string> keys = new List<string>();
      foreach (XmlNode imgNode in XMLUtils.selectNodes(root, "img"))
      {
        string src = XMLUtils.getAttrVal(imgNode, "src", null);
        string key = XMLUtils.getAttrVal(imgNode, "key", null);
        if (String.IsNullOrEmpty(key)) key = src;
        Image img = (UseCache && !String.IsNullOrEmpty(key)) ? imgLst.Images[key] : null;
        if (img == null)
        {
          if (!String.IsNullOrEmpty(src))
          {
            img = dLoader.getImage(src, UnknownImage);
            updateImage(img, key);
          }
        }
        keys.Add(key);
      }
      return keys;
    }
  }
}
