using System.Windows.Forms;

namespace AlnoLio
{
	/// <summary>
	/// Plain TextBox subclass adding no members.
	/// </summary>
	public class BWEntryCtrl : TextBox
	{
	}
}
