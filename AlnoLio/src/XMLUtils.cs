/*
 * xpath turns a path array into local-name steps, which selectNode and selectNodes run relative to
 * a node, and the attribute and value readers fall back to a caller default when a node or
 * attribute is missing. findNode and its wrappers first pick an element from a node list by local
 * name and then walk the rest of the path from it. Numbers and booleans are parsed with TryParse
 * and parseBool, so bad text gives the default instead of an exception. The remaining helpers
 * build small fragments, map a root element name to a registered type, load and save documents,
 * and normalize or pretty-print XML text.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{
	// XML helpers; path steps match child elements by local name in any namespace ("*" = any element).
	public static class XMLUtils
	{
		/// <summary>
		/// Bound to prefix bw in BWNSManager; the path helpers never use it, since they match by
		/// local name.
		/// </summary>
		private const string BW_CONFIG_NS = "http://www.configschema.example/2001/ehtml";
		/// <summary>
		/// A shared, public static manager: a prefix that any caller adds is seen by every other
		/// user.
		/// </summary>
		public static XmlNamespaceManager BWNSManager = createNSManager();
		/// <summary>
		/// Maps prefix bw to BWXmlNamespace.EXTENDED_HTML for XmlSerializer output.
		/// </summary>
		public static XmlSerializerNamespaces BWSerNSS = new XmlSerializerNamespaces(new[] { new XmlQualifiedName("bw", BWXmlNamespace.EXTENDED_HTML) });

		private static XmlNamespaceManager createNSManager()
		{
			XmlNamespaceManager m = new XmlNamespaceManager(new NameTable());
			m.AddNamespace("bw", BW_CONFIG_NS);
			return m;
		}

		private static string xpath(string[] path)
		{
			// No steps means the context node itself, so selectNode(n) with no path returns n.
			if (path == null || path.Length == 0) return ".";
			return string.Join("/", path.Select(p => p == "*" ? "*" : "*[local-name()='" + p + "']"));
		}

		public static XmlNode selectNode(this XmlNode n, params string[] path)
		{
			// Returns the first match in document order, or null; a null start node gives null
			// instead of throwing.
			return n == null ? null : n.SelectSingleNode(xpath(path));
		}

		public static XmlNodeList selectNodes(this XmlNode n, params string[] path)
		{
			// A null node gives the empty child list of a new XmlDocument, so callers can always
			// enumerate the result.
			return (n ?? new XmlDocument()).SelectNodes(n == null ? "*" : xpath(path));
		}

		public static XmlNode bwNode(XmlNode root, string relExpr)
		{
			// Splits on slashes and drops empty pieces, so "/a//b/" walks a then b; a leading
			// slash does not make the path absolute.
			return selectNode(root, relExpr.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
		}

		public static bool trySelectNode(XmlNode root, ref XmlNode n, params string[] path)
		{
			XmlNode r = selectNode(root, path);
			// On a miss n keeps its value, so whatever the caller set beforehand acts as the
			// default.
			if (r == null) return false;
			n = r;
			return true;
		}

		public static XmlNode selectAttrNode(XmlNode root, string attr, string val, params string[] path)
		{
			foreach (XmlNode n in selectNodes(root, path))
				if (val == getAttrVal(n, attr)) return n;
			return null;
		}

		public static bool trySelectNodeVals(XmlNode n, out string[] vals, params string[] path)
		{
			// Texts are trimmed but empty ones still count, so a present, blank element makes the
			// result true.
			vals = selectNodes(n, path).Cast<XmlNode>().Select(x => x.InnerText.Trim()).ToArray();
			return vals.Length > 0;
		}

		public static bool trySelectNodeAttrs(XmlNode n, out string[] vals, params string[] names)
		{
			vals = names.Select(a => getAttrVal(n, a)).ToArray();
			// True when at least one attribute exists; each missing one stays null in its slot.
			return vals.Any(v => v != null);
		}

		// Each name is read from the attribute, or else from the child element of that name.
		public static bool tryGetNodeValues(XmlNode n, out string[] vals, params string[] names)
		{
			// A present attribute wins even when empty: for <x id=""><id>7</id></x>, "id" gives ""
			// and not "7".
			vals = names.Select(a => getAttrVal(n, a) ?? getNodeValue(selectNode(n, a))).ToArray();
			return vals.Any(v => v != null);
		}

		public static XmlNode findNode(XmlNodeList l, params string[] path)
		{
			// Only the first element in the list whose local name equals path[0] is tried; if the
			// rest of the path fails there, later siblings with the same name are not searched.
			if (l == null || path.Length == 0) return null;
			foreach (XmlNode n in l)
				if (n is XmlElement && n.LocalName == path[0])
					return selectNode(n, path.Skip(1).ToArray());
			return null;
		}

		// One result per name, in the order of the names; null where the list holds none.
		public static XmlNode[] findNodes(XmlNodeList l, params string[] names)
		{
			return names.Select(s => findNode(l, s)).ToArray();
		}

		public static bool tryFindNode(XmlNodeList l, ref XmlNode n, params string[] path)
		{
			// As with trySelectNode, n keeps its value when nothing is found.
			XmlNode r = findNode(l, path);
			if (r == null) return false;
			n = r;
			return true;
		}

		public static void traverseNode(XmlNode n, Func<XmlNode, bool> cb)
		{
			// Whether the walk stopped early is discarded.
			traverse(n, cb);
		}

		private static bool traverse(XmlNode n, Func<XmlNode, bool> cb)
		{
			// Depth-first, preorder: cb sees a node before its children, and the first true ends
			// the whole walk.
			if (cb(n)) return true;
			foreach (XmlNode c in n.ChildNodes)
				if (c is XmlElement && traverse(c, cb)) return true;
			return false;
		}

		public static string getAttrVal(XmlNode n, string a, string def = null)
		{
			// A node with no attribute collection, such as a text node, gets the default, just
			// like a missing attribute.
			XmlAttribute at = n != null && n.Attributes != null ? n.Attributes[a] : null;
			return at != null ? at.Value : def;
		}

		public static int getAttrNum(XmlNode n, string a, int def)
		{
			int i;
			// Missing or unparsable text gives def: "12px" or "" give def, while " -3 " parses to
			// -3.
			return int.TryParse(getAttrVal(n, a), out i) ? i : def;
		}

		public static bool getAttrBool(XmlNode n, string a, bool def)
		{
			return parseBool(getAttrVal(n, a), def);
		}

		public static T parseEnumAttr<T>(XmlNode n, string a, T def) where T : struct
		{
			return BWSysUtils.parseEnum<T>(getAttrVal(n, a), def);
		}

		public static string getNodeValue(XmlNode n, string def = null)
		{
			// The text of all descendants, trimmed at both ends; getInnerText keeps only the
			// node's own text.
			return n != null ? n.InnerText.Trim() : def;
		}

		public static int getNumValue(XmlNode n, int def)
		{
			int i;
			return int.TryParse(getNodeValue(n), out i) ? i : def;
		}

		public static bool getBoolValue(XmlNode n, bool def)
		{
			return parseBool(getNodeValue(n), def);
		}

		private static bool parseBool(string s, bool def)
		{
			bool b;
			if (bool.TryParse(s, out b)) return b;
			// After bool.TryParse's "true" and "false" in any case, only "1" and "0" are accepted;
			// "yes" or null give def.
			return s == "1" ? true : s == "0" ? false : def;
		}

		public static T parseEnumVal<T>(XmlNode n, T def = default(T)) where T : struct
		{
			// With no def, unparsable text gives default(T), the value zero of T.
			return BWSysUtils.parseEnum<T>(getNodeValue(n), def);
		}

		// Only the node's own text, not that of its child elements.
		public static string getInnerText(XmlNode n, string def)
		{
			if (n == null) return def;
			StringBuilder sb = new StringBuilder();
			foreach (XmlNode c in n.ChildNodes)
				if (c is XmlCharacterData && !(c is XmlComment)) sb.Append(c.Value);
			// Only the joined result is trimmed, so spacing between the pieces stays; a node with
			// no text gives the empty string, not def.
			return sb.ToString().Trim();
		}

		// Style of an item node: its own style element, else its styleref, else (checkDef) the template named after its tag.
		public static BWStyle getNodeStyle(XmlNode n, BWElement e, bool checkDef)
		{
			// selectNode of a null n gives null, so a null item falls through to the later
			// branches and ends with null.
			XmlNode sn = selectNode(n, "style");
			if (sn != null) return BWSysUtils.deserialize<BWStyle>(sn.OuterXml);
			BWCtrl c = e as BWCtrl;
			string sref = getAttrVal(n, "styleref");
			// Without a BWCtrl there is nothing to resolve a reference against, so only the inline
			// style element above can succeed.
			if (c == null) return null;
			if (!string.IsNullOrEmpty(sref)) return c.lookupStyle(sref);
			// With checkDef the tag name becomes the style name: an element <row> looks up the
			// style "row".
			return checkDef && n != null ? c.lookupStyle(n.LocalName) : null;
		}

		public static void assignProperty(XmlNodeList args, string name, object target)
		{
			XmlNode n = findNode(args, name);
			// The property name is matched ignoring case, so an argument named width sets Width.
			PropertyInfo pi = target == null ? null : target.GetType().GetProperty(name, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
			// A missing argument, an unknown property or a read-only property leaves target
			// unchanged.
			if (n == null || pi == null || !pi.CanWrite) return;
			TypeConverter tc = TypeDescriptor.GetConverter(pi.PropertyType);
			// The invariant culture is used, so "1.5" converts to 1.5 for a double property
			// whatever the current locale.
			pi.SetValue(target, tc.ConvertFromInvariantString(n.InnerText.Trim()), null);
		}

		public static XmlNode createXmlFrag(string value, string outer, string inner)
		{
			// A null value gives no fragment; an empty string still builds one with an empty inner
			// element.
			if (value == null) return null;
			XmlDocument d = new XmlDocument();
			XmlElement o = d.CreateElement(outer, BWXmlNamespace.EXTENDED_HTML);
			o.AppendChild(d.CreateElement(inner, BWXmlNamespace.EXTENDED_HTML)).InnerText = value;
			d.AppendChild(o);
			// Returns the outer element, which is the document element of a new document; to add
			// it to another document, a caller must import it first.
			return o;
		}

		// Type registered for the root element's name, or null.
		public static Type guessType(string xml)
		{
			// Malformed XML gives null instead of throwing; only XmlException is caught.
			try
			{
				using (XmlReader r = XmlReader.Create(new StringReader(xml)))
				{
					// MoveToContent skips the declaration, comments and whitespace, so LocalName
					// is the root element's name without its prefix.
					r.MoveToContent();
					BWElemSpec s = BWCtrlTypeRegistry.Instance.byXmlName(r.LocalName);
					return s != null ? s.getElemType() : null;
				}
			}
			catch (XmlException) { return null; }
		}

		public static XmlDocument loadFrom(XmlDocument d, Stream s)
		{
			// The stream is disposed even when parsing fails, so callers cannot use it afterwards.
			using (s) d.Load(s);
			return d;
		}

		public static void saveTo(XmlDocument d, Stream s)
		{
			// Unlike loadFrom, this leaves the stream open, and closing it is up to the caller.
			d.Save(s);
		}

		// Collapses whitespace runs to one space and trims.
		public static string normalizeXMLText(string s)
		{
			// Null becomes the empty string; "  a \n\t b " gives "a b".
			return s == null ? string.Empty : Regex.Replace(s, "\\s+", " ").Trim();
		}

		// Normalizes the layout whitespace of XML text, then turns written "\n" and "\t" into real line breaks and tabs.
		public static string renormalizeXMLText(string s)
		{
			// Normalizing first turns real line breaks into spaces, and replacing "\n " before
			// "\n" drops the single space left after the marker: written "a\n   b" becomes "a", a
			// line break, then "b".
			return normalizeXMLText(s).Replace("\\n ", "\n").Replace("\\n", "\n").Replace("\\t", "\t");
		}

		public static string prettyPrint(string xml)
		{
			try
			{
				XmlDocument d = new XmlDocument();
				// Input that cannot be parsed is returned unchanged by the catch below.
				d.LoadXml(xml);
				StringBuilder sb = new StringBuilder();
				// Indent adds line breaks and indentation, and OmitXmlDeclaration leaves out the
				// writer's XML declaration.
				using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
					d.Save(w);
				return sb.ToString();
			}
			catch (XmlException) { return xml; }
		}
	}
}
