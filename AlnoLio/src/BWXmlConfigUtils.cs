/*
 * Static helpers that read typed values, object properties, URI query arguments, images, icons and
 * brushes out of an XML config. Every helper selects nodes from the config's document element
 * along a path of element names. Each falls back to a caller-supplied default, or skips an entry,
 * when a node or attribute is missing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Xml;

using CookComputing.XmlRpc;


namespace AlnoLio
{
    public class BWXmlConfigUtils
    {
        /// <summary>
        /// Uses the TypeConverter for T on the trimmed inner text. A missing node, or a type with
        /// no string conversion, returns def. Text the converter rejects throws instead of
        /// returning def.
        /// </summary>
        public static T getValue<T>(BWXmlConfig cfg, T def, params string[] path)
        {
            XmlNode n = XMLUtils.selectNode(cfg.DocElement, path);
            if (n != null)
            {
                System.ComponentModel.TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                if (tc.CanConvertFrom(typeof(string)))
                    return (T)tc.ConvertFrom(n.InnerText.Trim());
            }
            return def;
        }

        /// <summary>
        /// Each element under the path names a public instance property, through its "alias"
        /// attribute or else its local name, matched case-insensitively. The return value counts
        /// successful assignments. Conversion failures are logged and not counted, and so are
        /// unknown names and non-element nodes. Example: &lt;backcolor&gt;Red&lt;/backcolor&gt; on
        /// a Control goes through the Color converter and sets BackColor, so the count is 1.
        /// </summary>
        public static int applySubProps(BWXmlConfig cfg, object target, params string[] path)
        {
            if (target == null) return 0;
            if (cfg == null || !cfg.isValid()) return 0;
            int c = 0;
            foreach (XmlNode n in XMLUtils.selectNodes(cfg.DocElement, path))
            {
                if (n is XmlElement)
                {
                    XmlElement xe = n as XmlElement;
                    string pname = XMLUtils.getAttrVal(xe, "alias", xe.LocalName);
                    PropertyInfo pi = target.GetType().GetProperty(pname, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (pi != null)
                    {
                        string s = xe.InnerText.Trim();
                        try
                        {
                            Object o = null;
                            string type = XMLUtils.getAttrVal(xe, "type", null);
                            // Order of choice: enums parse case-insensitively. type="resource"
                            // tries the config's resources first. Image-typed properties go
                            // through the image cache. Everything else goes through the property
                            // type's converter. A failed resource lookup falls through to the
                            // later branches.
                            if (pi.PropertyType.IsEnum)
                            {
                                o = Enum.Parse(pi.PropertyType, s, true);	// ignore case-sensitivity
                            }
                            else if (!BWSysUtils.equalsIgnoreCase(type, "resource") || !cfg.tryGetResource(s, pi.PropertyType, ref o))
                            {
                                if (pi.PropertyType.IsAssignableFrom(typeof(Image)))
                                {
                                    // Empty text clears the image directly. o stays null, so this
                                    // assignment is not counted.
                                    if (String.IsNullOrEmpty(s))
                                        pi.SetValue(target, null, null);
                                    else
                                        o = BWImageCache.Local.get(s);
                                }
                                else
                                {
                                    System.ComponentModel.TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(pi.PropertyType);
                                    o = tc.ConvertFromString(s);
                                }
                            }
                            // A null conversion result leaves the property unchanged.
                            if (o != null)
                            {
                                ++c;
                                pi.SetValue(target, o, null);
                            }
                        }
                        catch (Exception ex)
                        {
                            BWLog.warning("Property assignment failed: " + s + " -> " + pi.Name, ex);
                        }
                    }
                }
            }
            return c;
        }

        public static void appendUriArgsNV(BWXmlConfig cfg, ref String result, params string[] path)
        {
            if (cfg == null || cfg.DocElement == null)
                return;
            foreach (XmlNode n in XMLUtils.selectNodes(cfg.DocElement, path))
            {
                string name = XMLUtils.getAttrVal(n, "name", null);
                string val = XMLUtils.getAttrVal(n, "value", null);
                if (val != null && name != null)
                {
                    result += String.Format("{0}{1}={2}", result.IndexOf('?') == -1 ? '?' : '&', name, val);
                }
            }
        }

        /// <summary>
        /// Config entries overwrite same-named entries in dict, and dict is changed in place. Every
        /// dict entry is then appended in its enumeration order using the same '?'/'&amp;' rule.
        /// dict must not be null.
        /// </summary>
        public static String createUriArgs(BWXmlConfig cfg, String iargs, Dictionary<String, String> dict, params String[] path)
        {
            String result = iargs;
            // update existing
            if (cfg != null && cfg.DocElement != null)
            {
                foreach (XmlNode n in XMLUtils.selectNodes(cfg.DocElement, path))
                {
                    string name = XMLUtils.getAttrVal(n, "name", null);
                    string val = XMLUtils.getAttrVal(n, "value", null);
                    if (val != null && name != null)
                    {
                        if (dict.ContainsKey(name))
                            dict[name] = val;
                        else dict.Add(name, val);
                    }
                }
            }
            foreach (String key in dict.Keys)
            {
                result += String.Format("{0}{1}={2}", result.IndexOf('?') == -1 ? '?' : '&', key, dict[key]);
            }
            return result;
        }

        /// <summary>
        /// The image is resolved by the render utilities from the node or the default, even when
        /// the node is null.
        /// </summary>
        public static Image getImage(BWXmlConfig cfg, Image def, params string[] path)
        {
            XmlNode n = XMLUtils.selectNode(cfg.DocElement, path);
            return BWXmlRenderUtils.getImage(n, def);
        }

        public static Icon getIcon(BWXmlConfig cfg, Icon def, params string[] path)
        {
            XmlNode n = XMLUtils.selectNode(cfg.DocElement, path);
            return BWXmlRenderUtils.getIcon(n, def);
        }

        /// <summary>
        /// A new brush is created on each call, so the caller owns and disposes it.
        /// </summary>
        public static Brush getBrush(BWXmlConfig cfg, Brush def, int w, int h, params string[] path)
        {
            XmlNode n = XMLUtils.selectNode(cfg.DocElement, path);
            if (n == null)
                return def;
            // A non-empty "color" child wins and gives a solid brush from an HTML color string. An
            // empty value falls through to "brush".
            XmlNode cn = XMLUtils.selectNode(n, "color");
            if (cn != null)
            {
                string c = XMLUtils.getNodeValue(cn, null);
                if (!String.IsNullOrEmpty(c))
                    return new SolidBrush(ColorTranslator.FromHtml(c));
            }

            // The gradient runs from (0,0) to the configured width and height, defaulting to w and
            // h, between c0 and c1, each defaulting to Gray.
            cn = XMLUtils.selectNode(n, "brush");
            if (cn != null)
                return new LinearGradientBrush(
                    new Point(0, 0), new Point(XMLUtils.getNumValue(XMLUtils.selectNode(cn, "width"), w),
                    XMLUtils.getNumValue(XMLUtils.selectNode(cn, "height"), h)),
                    ColorTranslator.FromHtml(XMLUtils.getNodeValue(XMLUtils.selectNode(cn, "c0"), "Gray")),
                    ColorTranslator.FromHtml(XMLUtils.getNodeValue(XMLUtils.selectNode(cn, "c1"), "Gray")));
            return def;
        }

    }//eoc
}
