using System.Xml.Serialization;

namespace AlnoLio
{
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
