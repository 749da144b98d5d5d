using System.Collections.Generic;

namespace NordeLor
{
	/// <summary>
	/// TemplateRef
	/// </summary>
	public class TemplateRef : BOXmlObject
	{
		protected TemplateInfo _tplInfo;

		/// <summary>
		/// Constructor
		/// </summary>
		public TemplateRef() : this((TemplateRef)null)
		{	
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="templateRef">TemplateRef</param>
		public TemplateRef(TemplateRef templateRef)
		{
			// A null source leaves the template info null. Otherwise the same TemplateInfo
			// instance is shared.
			if (templateRef != null)
			{
				SetTplInfo(templateRef.GetTplInfo());
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="templateInfo">template info</param>
		public TemplateRef(TemplateInfo templateInfo)
		{
			SetTplInfo(templateInfo);
		}

		/// <summary>
		/// Set tempate info
		/// </summary>
		/// <param name="templateInfo">template info</param>
		public void SetTplInfo(TemplateInfo templateInfo)
		{
			_tplInfo = templateInfo;
		}

		/// <summary>
		/// Get template info
		/// </summary>
		/// <returns>template info</returns>
		public TemplateInfo GetTplInfo()
		{
			return (_tplInfo);
		}

		#region BOXmlObject
		/// <summary>
		/// FromXml
		/// </summary>
		/// <param name="inp">XML input</param>
		public void FromXml(BOXmlInput inp)
		{	
			List<BOXmlObject> vecObj = inp.GetObjects();
			if (vecObj != null)
			{
				// If several TemplateInfo children are present, the last one wins. Other child
				// types are ignored.
				for (int i = 0; i < vecObj.Count; i++)
				{
					BOXmlObject o = vecObj[i];
					if (o is TemplateInfo)
						_tplInfo = (TemplateInfo)o;
				}
			}
		}

		/// <summary>
		/// ToXml
		/// </summary>
		/// <param name="outp">XML ouput</param>
		public void ToXml(BOXmlOutput outp)
		{
			// The template element is always written, even with no nested template info.
			outp.BeginElement("template");
			if (_tplInfo != null)
			{
				_tplInfo.ToXml(outp);
			}
			outp.EndElement();
		}
		#endregion
	}
}
