using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Xml.Serialization;

namespace AlnoLio
{
	/// <summary>
	/// One entry of the tag table: the XML tag, the name shown to designers, the class that the tag
	/// deserializes to, and optional defaults for its control ("width"/"height" in pixels, "font" as
	/// the FontConverter writes it).
	/// </summary>
	public abstract class BWElemSpec
	{
		public string xmlname;
		public string displayname;
		public string type;
		[DefaultValue(0)] public int width;
		[DefaultValue(0)] public int height;
		public string font;

		/// <summary>
		/// The assembly whose table named the entry; AlnoLio for the base table.
		/// </summary>
		[XmlIgnore] public Assembly _asm;

		public Assembly getElemAssembly() { return _asm ?? typeof(BWElemSpec).Assembly; }

		public Type getElemType() { return getElemAssembly().GetType(type, false); }

		public Size getDefaultSize(Size def) { return width > 0 && height > 0 ? new Size(width, height) : def; }

		public Font getDefaultFont(Font def)
		{
			if (string.IsNullOrEmpty(font)) return def;
			try { return BWFontFactory.get((Font)new FontConverter().ConvertFromInvariantString(font)); }
			catch (Exception) { return def; }
		}
	}

	/// <summary>
	/// Description of BWCtrlSpec.
	/// </summary>
	[XmlType(TypeName="ctrltype")]
	public class BWCtrlSpec : BWElemSpec
	{
		/// <summary>
		/// Instantiates the class named by the inherited type field from the spec's assembly; the
		/// cast throws if that class is not a BWCtrl.
		/// </summary>
		public BWCtrl createCtrl()
		{
			return (BWCtrl)getElemAssembly().CreateInstance(type);
		}
	}
	
	[XmlType(TypeName="decotype")]
	public class BWDecoSpec : BWElemSpec
	{
		/// <summary>
		/// As with controls, the named class must derive from BWDeco or the cast throws.
		/// </summary>
		public BWDeco createDeco()
		{
			return (BWDeco)getElemAssembly().CreateInstance(type);
		}
	}
}
