/*
 * Strips every bw-namespace element named by one of the given tags out of an XML string and
 * returns the rest as unindented text without a declaration. A filter with no tags, or text that
 * does not start with '<', passes through unchanged.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Linq;

namespace AlnoLio
{
	public class BWDOMFilter
	{
		private XmlDocument _doc = new XmlDocument();
		private string[] _tags = new string[]{};
		
		public BWDOMFilter(params string[] tags)
		{
			this._tags = tags;
		}
		
		public static void test()
		{
			BWDOMFilter f = new BWDOMFilter("pos");
			string s = System.IO.File.ReadAllText(@"robot/10_response_0.bre");
			string filtered = f.applyTo(s);
			System.IO.File.WriteAllText(@"robot/10_response_0.brf", filtered);
		}
		
		public string applyTo(string xml)
		{
			if(_tags == null || _tags.Length == 0)
                return xml;
			if(!xml.StartsWith("<"))
				return xml;
			// One document is reused across calls; LoadXml replaces its content and throws on
			// malformed XML.
			_doc.LoadXml(xml);
            foreach(string tag in _tags)
			{
				string filterX = "//bw:"+tag;
				XmlNodeList nl = _doc.DocumentElement.SelectNodes(filterX, XMLUtils.BWNSManager);
				// The matches are copied to a list first, so removing nodes cannot disturb the
				// walk.
				foreach(XmlNode n in nl.Cast<XmlNode>().ToList())
				{
					n.ParentNode.RemoveChild(n);
				}
			}
			XmlWriterSettings xws = new XmlWriterSettings();
			xws.Indent = false;
			xws.OmitXmlDeclaration = true;
			StringBuilder sb = new StringBuilder();
            XmlWriter xw = XmlWriter.Create(sb, xws);
			_doc.WriteContentTo(xw);
			xw.Close();
			return sb.ToString();
		}
	}
}
