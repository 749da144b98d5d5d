using System;
using System.Drawing;
using System.Reflection;
using System.Xml.Serialization;

namespace AlnoLio
{
	public abstract class BWElemSpec
	{
		public string xmlname;
		public string displayname;
		public string type;

		public Assembly getElemAssembly() { throw new NotImplementedException(); }
		public Type getElemType() { throw new NotImplementedException(); }
		public Size getDefaultSize(Size def) { throw new NotImplementedException(); }
		public Font getDefaultFont(Font def) { throw new NotImplementedException(); }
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
